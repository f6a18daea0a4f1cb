/*
 * Contract for the server calls: code registration and validation, bonus download lookup and file
 * download setup, completion reports and bonus search. ApiService implements it, and the optional
 * errorAction callbacks receive status and body when a bonus response can't be parsed.
 */
using ObnoLin.Common;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Models;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.WebService;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ObnoLin.Services.ApiService
{
    public interface IApiService
    {
        Task<Product> RegisterCode(string serialNumber, string code, string itemCode);
        Task<BonusDownload> GetBonusDownload(string serialNumber, string code, string bonusId, string itemCode, Action<DownloadError> errorAction = null);
        Task<DownloadAudioFileResult> DownloadAudioFile(string serialNumber, string code, string bonusId, string itemCode, Action<DownloadError> errorAction = null);
        Task<bool> SendComplete(string serialNumber, string code, string orderCode, bool success, string itemCode);
        Task<Tuple<bool, string>> Validate(string serialNumber, string code);
        Task<SearchResult> SearchBonuses(string search);
    }
}
