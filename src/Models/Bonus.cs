using Newtonsoft.Json;

namespace ObnoLin.Models
{
	/// <summary>
	/// MediaType is "music", "news" (BonusId is then the feed id) or "wallpaper".
	/// </summary>
	public class Bonus
	{
		[JsonProperty(PropertyName = "bonusId")]
		public string BonusId { get; set; }

		[JsonProperty(PropertyName = "title")]
		public string Title { get; set; }

		[JsonProperty(PropertyName = "artist")]
		public string Artist { get; set; }

		[JsonProperty(PropertyName = "imageUrl")]
		public string ImageUrl { get; set; }

		[JsonProperty(PropertyName = "prelistenUrl")]
		public string PrelistenUrl { get; set; }

		[JsonProperty(PropertyName = "mediaType")]
		public string MediaType { get; set; }
	}
}
