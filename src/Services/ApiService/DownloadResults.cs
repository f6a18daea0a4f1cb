/*
 * Results of audio downloads: DownloadError carries a failed response's status and body to
 * callers, and DownloadAudioFileResult holds either a download task with remaining counts or an
 * error message.
 */
using ObnoLin.Models;
using ObnoLin.Services.WebService;
using System.Net;

namespace ObnoLin.Services.ApiService
{
    public class DownloadError
    {
        public HttpStatusCode StatusCode;
        public string Body;
    }

    public class DownloadAudioFileResult
    {
        public IDownloadWithProgress Download { get; set; }
        public string FileName { get; set; }
        public int BonusesLeft { get; set; }
        public int DownloadsLeft { get; set; }
        public string ErrorMessage { get; set; }
    }
}
