/*
 * Downloads one URL to a file path and reports progress through events. On Android, StartDownload
 * asks the platform IDownloadStream service for a stream and its length; on other platforms it
 * sends an HttpClient GET that completes once the headers arrive. Both paths copy through
 * ProcessContentStream in 8192-byte chunks into a write stream from IFileStreamService.
 * ProgressChanged fires after each chunk and once more at end of stream, then DownloadCompleted
 * fires. Any exception inside StartDownload is caught and reported only as DownloadFailed, and
 * Dispose releases the client StartDownload created.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ObnoLin.DependencyInterfaces;
using Xamarin.Forms;

namespace ObnoLin.Services.WebService
{
    public class HttpClientDownloadWithProgress : IDownloadWithProgress, IDisposable
    {
        private readonly string _downloadUrl;
        private readonly string _destinationFilePath;
        private HttpClient _httpClient;

        public event ProgressChangedHandler ProgressChanged;
        public event DownloadCompletedHandler DownloadCompleted;
        public event Action DownloadFailed;

        public HttpClientDownloadWithProgress(string downloadUrl, string destinationFilePath)
        {
            _downloadUrl = downloadUrl;
            _destinationFilePath = destinationFilePath;
        }

        public async Task StartDownload()
        {
            // The 30-second timeout applies only to the non-Android GET; the Android path does not
            // use this client.
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    DownloadStream dlStream =
                        await DependencyService.Get<IDownloadStream>().GetDownloadStream(_downloadUrl);
                    // Disposes the platform stream once the copy ends, whether it finishes or
                    // throws.
                    using (dlStream.Stream)
                        await DownloadFileFromDownloadStream(dlStream);
                }
                else
                {
                    // ResponseHeadersRead lets the body be read as a stream instead of being
                    // buffered whole, so progress can be reported during the copy.
                    var response = await _httpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead);
                    await DownloadFileFromHttpResponseMessage(response);
                }
            }
            catch (Exception)
            {
                DownloadFailed?.Invoke();
            }
        }

        private async Task DownloadFileFromDownloadStream(DownloadStream dlStream)
        {
            long? totalBytes = dlStream.Length;

            // Only an exact zero length counts as failure; in that case nothing is written and
            // DownloadCompleted is not raised.
            if (totalBytes == 0)
            {
                DownloadFailed?.Invoke();
                return;
            }

            await ProcessContentStream(totalBytes, dlStream.Stream);

            DownloadCompleted?.Invoke();
        }
        
        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            // A non-success status throws here, and StartDownload turns that into DownloadFailed.
            response.EnsureSuccessStatusCode();

            // ContentLength is null when the server sends no Content-Length header, and the
            // progress percentage is then null too.
            var totalBytes = response.Content.Headers.ContentLength;

            using (var contentStream = await response.Content.ReadAsStreamAsync())
            {
                await ProcessContentStream(totalBytes, contentStream);
            }

            DownloadCompleted?.Invoke();
        }

        private async Task ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            var totalBytesRead = 0L;
            var buffer = new byte[8192];
            var isMoreToRead = true;

            using (var fileStream = DependencyService.Get<IFileStreamService>().GetWriteStream(_destinationFilePath, 8192))
            {
                do
                {
                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                    // A zero-byte read marks end of stream; the extra progress event repeats the
                    // last total, so listeners hear about an empty body as well.
                    if (bytesRead == 0)
                    {
                        isMoreToRead = false;
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead);

                    totalBytesRead += bytesRead;

                    TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
                while (isMoreToRead);
            }
        }

        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            // Skips the percentage work when nothing is subscribed.
            if (ProgressChanged == null)
                return;

            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
