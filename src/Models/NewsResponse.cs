using System.Collections.Generic;

namespace ObnoLin.Models
{
	/// <summary>
	/// One page of a news feed; EndCursor asks for the page after it.
	/// </summary>
	public class NewsResponse<T>
	{
		public bool HasNextPage { get; set; }

		public string EndCursor { get; set; }

		public List<T> Results { get; set; } = new List<T>();
	}
}
