/*
 * The search answer: bonuses under items; a missing key leaves the list empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoLin.Models
{
	public class SearchResult
	{
		[JsonProperty(PropertyName = "items")]
		public List<Bonus> Items { get; set; } = new List<Bonus>();
	}
}
