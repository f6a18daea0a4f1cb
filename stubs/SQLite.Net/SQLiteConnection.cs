// Stand-in for SQLite.Net-PCL, which is not served: the platform that ISQLiteService returns and
// the connection the app opens with it, handing all work on to the served sqlite-net-pcl.
namespace SQLite.Net.Interop
{
    /// <summary>The platform's SQLite; the served library finds the native one itself.</summary>
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(Interop.ISQLitePlatform platform, string databasePath)
            : base(databasePath)
        {
        }
    }
}
