/*
 * Pairs a download stream with its length, and declares platform calls that open a URL's stream or
 * send it a HEAD request.
 */
using System.IO;
using System.Threading.Tasks;

namespace ObnoLin.DependencyInterfaces
{
    public struct DownloadStream
    {
        public Stream Stream;
        public long Length;
    }

    public interface IDownloadStream
    {
        Task<DownloadStream> GetDownloadStream(string url);

        Task<bool> HeadRequest(string url);
    }
}
