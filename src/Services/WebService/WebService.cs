/*
 * Wraps HttpClient so that requests come back as HttpResponse objects instead of throwing.
 * GetAsync and PostAsync each build a fresh client with the given default headers and send the
 * request. Exceptions from sending, timeouts and cancellation included, become
 * HttpResponse.FromException; otherwise ParseResponse packs the status, the success flag and the
 * body string. CreateFileDownloadTask returns an HttpClientDownloadWithProgress for streamed file
 * downloads.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ObnoLin.Models;

namespace ObnoLin.Services.WebService
{
    public class WebService : IWebService
    {
        public WebService()
        {
        }

        public async Task<HttpResponse> GetAsync(string url, Dictionary<string, string> headers = null, CancellationToken? ct = null)
        {
            // An empty or null URL yields null rather than an error response, so callers must
            // check for null.
            if (string.IsNullOrEmpty(url)) return null;

            // The using declaration disposes the client when the method returns, after
            // ParseResponse has read the body.
            using var client = CreateClient(headers);

            HttpResponseMessage response;
            try
            {
                response = await client.GetAsync(url, ct ?? CancellationToken.None);
            }
            catch (Exception e)
            {
                return HttpResponse.FromException(e);
            }

            // Non-success statuses do not throw; they come back with the success flag false and
            // the body as text.
            return await ParseResponse(response);
        }

        public async Task<HttpResponse> PostAsync(string url, HttpContent postContent, Dictionary<string, string> headers = null, CancellationToken? ct = null)
        {
            if (string.IsNullOrEmpty(url)) return null;

            using var client = CreateClient(headers);
            // Overrides the 30-second default from CreateClient, so a POST gets only 10 seconds.
            client.Timeout = TimeSpan.FromSeconds(10);

            HttpResponseMessage response;
            try
            {
                response = await client.PostAsync(url, postContent, ct ?? CancellationToken.None);
            }
            catch (Exception e)
            {
                return HttpResponse.FromException(e);
            }

            return await ParseResponse(response);
        }

        public IDownloadWithProgress CreateFileDownloadTask(string url, string filePath)
        {
            return new HttpClientDownloadWithProgress(url, filePath);
        }

        /// <summary>
        /// Creates a new client per request, disposed when the request is done, so headers never
        /// carry over between calls. Adding a duplicate or invalid header name throws here.
        /// </summary>
        private HttpClient CreateClient(Dictionary<string, string> headers)
        {
            var result = new HttpClient();
            result.Timeout = TimeSpan.FromSeconds(30);
            if (headers != null)
            {
                foreach (var key in headers.Keys)
                {
                    result.DefaultRequestHeaders.Add(key, headers[key]);
                }
            }
            return result;
        }

        private async Task<HttpResponse> ParseResponse(HttpResponseMessage response)
        {
            if (response == null)
            {
                // A null message is reported as NotFound, with a fixed body and the success flag
                // false.
                return new HttpResponse(System.Net.HttpStatusCode.NotFound, false, "no response");
            }

            // Exceptions thrown while reading the body are not caught here and reach the caller.
            var content = await response.Content.ReadAsStringAsync();
            var result = new HttpResponse(response.StatusCode, response.IsSuccessStatusCode, content);

            return result;
        }
    }
}
