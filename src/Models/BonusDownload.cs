/*
 * Maps a JSON object with remaining bonus and download counts and a download URL onto properties.
 */
using Newtonsoft.Json;

namespace ObnoLin.Models
{
	public class BonusDownload
	{
		[JsonProperty(PropertyName = "bonusesLeft")]
		public int BonusesLeft { get; set; }

		[JsonProperty(PropertyName = "downloadsLeft")]
		public int DownloadsLeft { get; set; }

		[JsonProperty(PropertyName = "downloadUrl")]
		public string DownloadUrl { get; set; }
	}
}
