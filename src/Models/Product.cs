using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoLin.Models
{
	/// <summary>
	/// A door of the calendar with its bonuses; BonusCount of BonusMaxCount songs are downloaded.
	/// </summary>
	public class Product
	{
		[JsonProperty(PropertyName = "title")]
		public string Title { get; set; }

		[JsonProperty(PropertyName = "imageUrl")]
		public string ImageUrl { get; set; }

		[JsonProperty(PropertyName = "hasImage")]
		public bool HasImage { get; set; }

		[JsonProperty(PropertyName = "popupImageUrl")]
		public string PopupImageUrl { get; set; }

		[JsonProperty(PropertyName = "bonusCount")]
		public int BonusCount { get; set; }

		[JsonProperty(PropertyName = "bonusMaxCount")]
		public int BonusMaxCount { get; set; }

		[JsonProperty(PropertyName = "bonuses")]
		public List<Bonus> Bonuses { get; set; } = new List<Bonus>();
	}
}
