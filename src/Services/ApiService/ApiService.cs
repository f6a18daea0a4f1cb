/*
 * Wraps the server's HTTP endpoints. Each method builds a query URL from a Constants base plus
 * serial number and code, sends a GET through the injected IWebService, and parses the response
 * body into a model with Json.NET. Parse failures come back as null or false rather than as
 * exceptions. DownloadAudioFile builds on GetBonusDownload and turns its download info into a file
 * download task aimed at a local path.
 */
using ObnoLin.Common;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Models;
using ObnoLin.Services.WebService;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObnoLin.Services.ApiService
{
    public class ApiService : IApiService
    {
        /// <summary>
        /// Every request goes through this object's GetAsync, and DownloadAudioFile also uses it to
        /// create the file download task.
        /// </summary>
        IWebService webService;

        public ApiService(IWebService webService)
        {
            this.webService = webService;
        }

        /// <summary>
        /// Parses the body whatever the status code. Only when parsing throws does it pass the
        /// status and body to errorAction and return null, so a body that parses to null returns
        /// null without a report.
        /// </summary>
        public async Task<BonusDownload> GetBonusDownload(string serialNumber, string code, string bonusId, string itemCode, Action<DownloadError> errorAction = null)
        {
            var url = $"{Constants.BonusUrl}{serialNumber}?code={code}&itemCode={itemCode}&orderCode={bonusId}";
            var response = await webService.GetAsync(url);

            try
            {
                return JsonConvert.DeserializeObject<BonusDownload>(response.Body);
            }
            catch (Exception)
            {
                errorAction?.Invoke(new DownloadError { StatusCode = response.StatusCode, Body = response.Body });

                return null;
            }
        }

        /// <summary>
        /// Returns null when the bonus lookup failed (errorAction may already have fired) or when
        /// building the task throws. When DownloadsLeft is 0 it returns a result with only
        /// ErrorMessage set and Download null, so callers check Download to tell the cases apart.
        /// </summary>
        public async Task<DownloadAudioFileResult> DownloadAudioFile(string serialNumber, string code, string bonusId, string itemCode, Action<DownloadError> errorAction = null)
        {
            var bonusDownload = await GetBonusDownload(serialNumber, code, bonusId, itemCode, errorAction);

            if (bonusDownload == null)
                return null;

            if(bonusDownload.DownloadsLeft == 0)
                return new DownloadAudioFileResult { ErrorMessage = "Sie haben alle 3 Downloads für diesen Song aufgebraucht." };

            try
            {
                // The local file is named after the bonus id, e.g. bonus 42 becomes 42.mp3, stored
                // at the path IPathService gives for that name.
                var filename = $"{bonusId}.mp3";
                var path = DependencyService.Get<IPathService>().GetAudioFilePath(filename);
                return new DownloadAudioFileResult
                {
                    Download = webService.CreateFileDownloadTask(bonusDownload.DownloadUrl, path),
                    FileName = filename, BonusesLeft = bonusDownload.BonusesLeft,
                    DownloadsLeft = bonusDownload.DownloadsLeft
                };
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Returns null on a non-success status or when the body can't be parsed as a Product.
        /// </summary>
        public async Task<Product> RegisterCode(string serialNumber, string code, string itemCode)
        {
            var url = $"{Constants.QrUrl}{serialNumber}?code={code}&itemCode={itemCode}";
            var response = await webService.GetAsync(url);
            if (!response.IsSuccessStatusCode)
                return null;

            try
            {
                return JsonConvert.DeserializeObject<Product>(response.Body);
            }
            catch { }

            return null;
        }

        public async Task<bool> SendComplete(string serialNumber, string code, string orderCode, bool success, string itemCode)
        {
            // The bool is written in its default string form, True or False.
            var url = $"{Constants.Complete }{serialNumber}?code={code}&orderCode={orderCode}&itemCode={itemCode}&success={success}";
            var response = await webService.GetAsync(url);

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Item1 is whether the server accepted the code. Item2 is the product image URL, set only
        /// on success with a parsable body. A null response yields (false, null).
        /// </summary>
        public async Task<Tuple<bool, string>> Validate(string serialNumber, string code)
        {
            var url = $"{Constants.QrValidateUrl}{serialNumber}?code={code}";
            var response = await webService.GetAsync(url);

            if(response != null)
            {
                string img = null;
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        img = JsonConvert.DeserializeObject<Product>(response.Body).ImageUrl;
                    }
                    catch {}
                }

                return new Tuple<bool, string>(response.IsSuccessStatusCode, img);
            }

            return new Tuple<bool, string>(false, null);
        }

        public async Task<SearchResult> SearchBonuses(string search)
        {
            // The search term is URL-encoded so spaces or ampersands can't break the query; null
            // is returned if the body doesn't parse.
            var response = await webService.GetAsync($"{Constants.SearchUrl}{WebUtility.UrlEncode(search)}");

            try
            {
                return JsonConvert.DeserializeObject<SearchResult>(response.Body);
            }
            catch { }

            return null;
        }
    }
}
