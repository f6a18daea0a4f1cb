using System;
using HtmlAgilityPack;
using ObnoLin.ViewModels;

namespace ObnoLin.Models
{
	/// <summary>
	/// A news item as the feed list and the detail show it: Text is plain text for the list,
	/// FullText the HTML for the detail.
	/// </summary>
	public class FeedEntry
	{
		public FeedEntry(NewsItem item)
		{
			Title = item.Headline;
			DateString = item.Date.ToString("dd.MM.yyyy");
			FullText = item.Text ?? string.Empty;

			var doc = new HtmlDocument();
			doc.LoadHtml(FullText);
			Text = HtmlEntity.DeEntitize(doc.DocumentNode.InnerText).Trim();

			ImageUri = new Uri(item.Images[0].ThumbnailUrl ?? item.Images[0].Url);
			ImageUriBig = new Uri(item.Images[0].Url);
		}

		public string Title { get; }

		public string DateString { get; }

		public string Text { get; }

		public string FullText { get; }

		public Uri ImageUri { get; }

		public Uri ImageUriBig { get; }
	}
}
