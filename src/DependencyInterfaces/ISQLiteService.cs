/*
 * Declares the platform hook that supplies the SQLite.Net platform implementation.
 */
using SQLite.Net.Interop;

namespace ObnoLin.DependencyInterfaces
{
    public interface ISQLiteService
    {
        ISQLitePlatform GetSQLitePlatform();
    }
}
