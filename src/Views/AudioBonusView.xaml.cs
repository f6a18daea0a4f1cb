/*
 * Code-behind for a page listing a product's audio bonuses. When shown with a Product and two
 * QRCodes, it loads its AudioBonusViewModel and then sizes the header, image and search bar from
 * the loaded state. Taps pass the tapped item's BonusViewModel to the view model, and back or
 * close navigates to ScannerView.
 */
using System;
using ObnoLin.Models;
using ObnoLin.Services.AudioService;
using ObnoLin.Services;
using ObnoLin.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioBonusView : Controls.NavContentView
    {
        public AudioBonusView()
        {
            InitializeComponent();
        }

		public override async void OnAppearing(object param)
		{
            // If the parameter is not this exact tuple type, nothing is loaded and the view keeps
            // its previous state.
            var t = param as Tuple<Product, QRCode, QRCode>;

		    if (t != null)
		    {
                var vm = BindingContext as AudioBonusViewModel;

                // Awaited first because the steps below read Product and SearchVisible as set by
                // Load.
                await vm.Load( t.Item1, t.Item2, t.Item3 );

                if (!string.IsNullOrEmpty(vm.Product?.Product?.ImageUrl))
                {
                    headerImage.Source = ImageSource.FromUri(new Uri(vm.Product.Product.ImageUrl));
                }
                headerImage.IsVisible = vm.Product?.Product?.HasImage ?? false;

                searchBar.IsVisible = vm.SearchVisible;
                searchBar.SearchCompletedCommand = vm.SearchCompleted;

                // The header is 50 units taller when the search bar is shown.
                if (vm.SearchVisible)
                {
                    headerGrid.HeightRequest = 210;
                }
                else
                {
                    headerGrid.HeightRequest = 160;
                }
                
            }
        }

		public override void OnDisappearing()
		{
            var audioService = SimpleIoc.Default.GetInstance<IAudioService>();
		    // Only preview playback is stopped on leaving, so other playback keeps running.
		    if (audioService.IsPreview)
		    {
		        audioService.Stop();
            }
        }

        void Download_Tapped(object sender, EventArgs e)
        {
            (BindingContext as AudioBonusViewModel).DownloadBonus((sender as Grid)?.BindingContext as BonusViewModel);
        }

        void PlayPreview_Tapped(object sender, EventArgs e)
        {
            (BindingContext as AudioBonusViewModel).PlayPreview(( sender as Controls.PlaybackButton )?.BindingContext as BonusViewModel);
        }

		public override bool HandleBackPress()
        {
            NavigationService.Current.PushView(typeof(ScannerView), null, true);

		    // Returning true marks the back press as handled.
		    return true;
        }

		void CloseOverlay_Clicked(object sender, EventArgs e)
        {
            HandleBackPress();            
        }

		void DialogTest_Clicked(object sender, EventArgs e)
		{
		}
	}
}
