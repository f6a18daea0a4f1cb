/*
 * Shows the artist, title and first cover picture from a downloaded file's ID3v2 tag, then closes
 * itself after two seconds or on a tap, whichever comes first. Both close paths share isClosed, so
 * DialogClosed fires once and the later path does nothing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObnoLin.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadSuccessfulDialog
    {
        /// <summary>
        /// Set by whichever close path runs first.
        /// </summary>
        bool isClosed;
        public event Action DialogClosed;
        public DownloadSuccessfulDialog(string path)
        {
            InitializeComponent();

            var tap = new TapGestureRecognizer();
            tap.Tapped += Tap_Tapped;
            GestureRecognizers.Add(tap);

            // Any failure while reading the tag is swallowed, leaving the labels and cover as the
            // XAML sets them.
            try
            {
                var mediaFile = TagLib.File.Create(path);
                var tag = mediaFile.GetTag(TagLib.TagTypes.Id3v2);

                if (tag != null)
                {
                    artist.Text = tag.FirstPerformer;
                    title.Text = tag.Title;
                    if (tag.Pictures.Length > 0)
                    {
                        // The factory makes a new MemoryStream over the picture bytes each time
                        // the image source reads it.
                        cover.Source = ImageSource.FromStream(() => new MemoryStream(tag.Pictures[0].Data.Data));
                    }
                }

            }
            catch (Exception)
            {
            }

            DelayedClose();
        }

        public async void DelayedClose()
        {
            await Task.Delay(2000);
            if (!isClosed)
            {
                isClosed = true;
                // Dialogs are hidden only when the main page is a NavPage, but DialogClosed is
                // raised either way.
                if (Application.Current.MainPage is NavPage nav)
                    nav.HideDialogs();
                DialogClosed?.Invoke();
            }
        }

        void Tap_Tapped(object sender, EventArgs e)
        {
            if (!isClosed)
            {
                isClosed = true;
                if (Application.Current.MainPage is NavPage nav)
                    nav.HideDialogs();
                DialogClosed?.Invoke();
            }
        }
    }
}
