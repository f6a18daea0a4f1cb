/*
 * Shows a wallpaper image and lets the user save it to the device. The constructor marks the view
 * model busy and starts loading the image while it stays invisible. When the image reports that
 * loading has finished, the busy flag is cleared and the image fades in. Tapping download fetches
 * the same address again, saves the bytes through the platform file service and reports the result
 * in a dialog.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Pages;
using ObnoLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WallpaperDialog : ContentView
    {
        readonly BaseViewModel vm;
        readonly string imageUrl;

        public WallpaperDialog(string url, BaseViewModel vm)
        {
            InitializeComponent();
            this.vm = vm;
            imageUrl = url;
            vm.IsBusy = true;
            image.PropertyChanged += Image_PropertyChanged;
            // Kept invisible so the image only appears through the fade in Image_PropertyChanged.
            image.Opacity = 0;
            image.Source = new UriImageSource() { Uri = new Uri(url) };
        }

        async void Image_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLoading")
            {
                // Reacts only when loading has finished, which is when IsLoading changes to false.
                if (!image.IsLoading)
                {
                    vm.IsBusy = false;
                    // Waits half a second after the busy indicator is cleared, then fades in over
                    // 250 ms.
                    await Task.Delay(500);
                    image.FadeTo(1, 250);
                }
            }
        }

        void Download_Tapped(object sender, EventArgs e)
        {
            // LoadImage catches its own exceptions and shows an error dialog itself.
            LoadImage();
        }

        async Task LoadImage()
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(imageUrl))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // The file name is the text after the last slash, so "img/wall.jpg" gives
                        // "wall.jpg".
                        var fileName = imageUrl.Substring(imageUrl.LastIndexOf('/') + 1);
                        //Read the contents of the downloaded file from the response 
                        var content = await response.Content.ReadAsByteArrayAsync();
                        var resultSave = DependencyService.Get<IFileStreamService>().SavePicture(fileName, content);
                        var navPage = Application.Current.MainPage as NavPage;
                        string msg = resultSave ? "Dein Wallpaper wurde gepeichert!" : "Beim speichern ist ein Fehler aufgetreten!";
                        // The dialog's callback closes all dialogs. A response that does not
                        // succeed shows no dialog.
                        navPage?.ShowDialogView(new SimpleDialog(msg, () =>
                        {
                            navPage.HideDialogs();
                        }));
                    }
                }
            }
            catch (Exception)
            {
                (Application.Current.MainPage as NavPage)?.ShowDialogView(new SimpleDialog("Beim speichern ist ein Fehler aufgetreten!", null));
            }
        }
    }
}
