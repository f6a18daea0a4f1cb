/*
 * Declares the HTTP layer: POST and GET with optional headers and cancellation, both returning the
 * app's HttpResponse, plus a factory for progress-reporting file downloads. NewsService treats a
 * null response or an unsuccessful status as failure.
 */
using ObnoLin.DependencyInterfaces;
using ObnoLin.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ObnoLin.Services.WebService
{
    public interface IWebService
    {
        Task<HttpResponse> PostAsync(string url, HttpContent postContent, Dictionary<string, string> headers = null, CancellationToken? ct = null);
        Task<HttpResponse> GetAsync(string url, Dictionary<string, string> headers = null, CancellationToken? ct = null);
        IDownloadWithProgress CreateFileDownloadTask(string url, string filePath);
    }

    /// <summary>
    /// The total size and the percentage are nullable, so handlers must accept missing values.
    /// </summary>
    public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);
}
