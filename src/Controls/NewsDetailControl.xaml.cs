/*
 * Shows a feed entry: Load scrolls to the top, fills the date and title, turns the entry's HTML
 * into plain text with blank lines between paragraphs, and starts loading the big image while it
 * is hidden. The handler wired in the constructor fades the image in half a second after loading
 * ends.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ObnoLin.Models;
using HtmlAgilityPack;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Controls
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class NewsDetailControl : ContentView
  {
    public NewsDetailControl()
    {
      this.InitializeComponent();

      this.imgTitle.PropertyChanged += this.ImgTitle_PropertyChanged;
    }

    private async void ImgTitle_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsLoading" && !this.imgTitle.IsLoading)
      {
        await Task.Delay(500);

        this.imgTitle.FadeTo(1, 250);
      }
    }

    public void Load(FeedEntry entry)
    {
      this.scrollView.ScrollToAsync(0, 0, false);

      this.lblDate.Text = entry.DateString;
      this.lblTitle.Text = entry.Title;

      var result = string.Empty;

      var doc = new HtmlDocument();
      doc.LoadHtml(entry.FullText);

      // Links and their text are dropped. ToList takes a snapshot first, so removing nodes doesn't
      // change the sequence being walked.
      foreach (var item in doc.DocumentNode.Descendants("a").ToList())
      {
        item.Remove();
      }

      // Nodes come in document order, so a paragraph's two newlines land before its text.
      foreach (var node in doc.DocumentNode.Descendants())
      {
        if (node.Name == "#text")
        {
          result += this.ClearText(node.InnerText);
        }
        else if (node.Name == "p")
        {
          result += Environment.NewLine + Environment.NewLine;
        }
      }

      this.lblText.Text = result;

      // The image stays hidden until the loading handler fades it in.
      this.imgTitle.Opacity = 0;
      this.imgTitle.Source = new UriImageSource() { Uri = entry.ImageUriBig };
    }

    private string ClearText(string text)
    {
      text = HtmlEntity.DeEntitize(text);
      text = text.Replace('▶', ' ');

      if (string.IsNullOrEmpty(text))
      {
        return string.Empty;
      }

      // A text node that is only "bei", in any letter case, is dropped.
      if (text.ToLower() == "bei")
      {
        return string.Empty;
      }

      return text;
    }
  }
}
