/*
 * Declares stored settings: the audio file list, news unlock state, the campaign image address,
 * the last valid serial and code, and a map from genre name to news feed id.
 */
using System.Collections.Generic;
using ObnoLin.Services.AudioFileService;

namespace ObnoLin.Services.SettingsService
{
    public interface ISettingsService
    {
        List<AudioFileInfo> AudioFiles { get; set; }

        string UnlockedNewsGenreHash { get; set; }
        string CurrentCampaignImageUrl { get; set; }

        string LastValidSerial { get; set; }
        string LastValidCode { get; set; }
        
        Dictionary<string, int> UnlockedFeeds { get; set; }
    }
}
