/*
 * Displays an image fetched from a URL while the supplied view model reports busy, then fades the
 * image in once loading finishes; a tap hides dialogs on the main NavPage.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObnoLin.Pages;
using ObnoLin.ViewModels;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageDialog : ContentView
    {
        BaseViewModel vm;
        public ImageDialog(string url, BaseViewModel vm)
        {
            InitializeComponent();

            this.vm = vm;
            vm.IsBusy = true;

            image.PropertyChanged += Image_PropertyChanged;
            // Kept transparent until loading ends so the fade-in starts from invisible.
            image.Opacity = 0;
            image.Source = new UriImageSource()
            {
                Uri = new Uri(url)
            };
        }

        async void Image_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only when IsLoading turns false: clears busy, waits 500 ms, then fades in
            // over 250 ms.
            if (e.PropertyName == "IsLoading" && !image.IsLoading)
            {
                vm.IsBusy = false;
                await Task.Delay(500);
                image.FadeTo(1, 250);
            }
        }

        void Tapped(object sender, EventArgs e)
        {
            var page = Application.Current.MainPage as NavPage;
            if (page != null)
            {
                page.HideDialogs();
            }
            
        }
    }
}
