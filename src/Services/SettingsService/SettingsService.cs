/*
 * Persists app settings in the Xamarin.Forms Application.Current.Properties dictionary, each value
 * under its own fixed key. A read checks for the key and falls back to null for the two
 * JSON-backed collections or string.Empty for the strings. A write stores the value and starts
 * SavePropertiesAsync without awaiting it. The list and dictionary round-trip through Newtonsoft
 * JSON strings, so each get returns a freshly deserialized copy, and changing that copy stores
 * nothing until it is assigned back.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ObnoLin.Services.SettingsService
{
    public class SettingsService : ISettingsService
    {
        public SettingsService()
        {
        }

        public List<AudioFileService.AudioFileInfo> AudioFiles
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("AudioFiles"))
                {
                    // The stored value is the JSON string written by the setter, so this builds a
                    // new list on every read.
                    return JsonConvert.DeserializeObject<List<AudioFileService.AudioFileInfo>>(Application.Current.Properties["AudioFiles"].ToString());
                }

                return null;
            }
            set
            {
                // Assigning null serializes to the JSON text "null", which the getter turns back
                // into null.
                Application.Current.Properties["AudioFiles"] = JsonConvert.SerializeObject(value);
                // The save task is not awaited, so the setter returns before the write to storage
                // ends; the in-memory value is visible at once.
                Application.Current.SavePropertiesAsync();
            }
        }

        public string UnlockedNewsGenreHash
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("UnlockedNewsGenreHash"))
                {
                    // The cast expects the stored value to be a string, as the setter writes it.
                    return (string)Application.Current.Properties["UnlockedNewsGenreHash"];
                }

                return string.Empty;
            }
            set
            {
                Application.Current.Properties["UnlockedNewsGenreHash"] = value;
                Application.Current.SavePropertiesAsync();
            }
        }

        public string CurrentCampaignImageUrl
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("CurrentCampaignImageUrl"))
                {
                    return (string)Application.Current.Properties["CurrentCampaignImageUrl"];
                }

                return string.Empty;
            }
            set
            {
                Application.Current.Properties["CurrentCampaignImageUrl"] = value;
                Application.Current.SavePropertiesAsync();
            }
        }

        public string LastValidSerial
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("LastValidSerial"))
                {
                    return (string)Application.Current.Properties["LastValidSerial"];
                }

                return string.Empty;
            }
            set
            {
                Application.Current.Properties["LastValidSerial"] = value;
                Application.Current.SavePropertiesAsync();
            }
        }

        public string LastValidCode
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("LastValidCode"))
                {
                    return (string)Application.Current.Properties["LastValidCode"];
                }

                return string.Empty;
            }
            set
            {
                Application.Current.Properties["LastValidCode"] = value;
                Application.Current.SavePropertiesAsync();
            }
        }

        public Dictionary<string, int> UnlockedFeeds
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("UnlockedFeeds"))
                {
                    // Maps string keys to int values; the getter returns null when the key was
                    // never written, so callers must check before use.
                    return JsonConvert.DeserializeObject<Dictionary<string, int>>(Application.Current.Properties["UnlockedFeeds"].ToString());
                }

                return null;
            }
            set
            {
                Application.Current.Properties["UnlockedFeeds"] = JsonConvert.SerializeObject(value);
                Application.Current.SavePropertiesAsync();
            }
        }
    }
}
