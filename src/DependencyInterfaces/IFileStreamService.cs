/*
 * Declares platform file writing: opening write streams and saving picture bytes, with a success
 * flag.
 */
using System.IO;

namespace ObnoLin.DependencyInterfaces
{
    public interface IFileStreamService
    {
        Stream GetWriteStream(string path, int buffersize);
        Stream GetWriteStream(string path);
        bool SavePicture(string filename, byte[] data);
    }
}
