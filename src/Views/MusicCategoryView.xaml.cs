/*
 * Code-behind for a category list page that takes an AudioFilter when shown, sets the header label
 * to match it and has the MusicCategoryViewModel load that category. Back navigation always pushes
 * MusicLibraryView. Tapping an entry opens MusicLibraryTrackView with the current filter and the
 * tapped string.
 */
using ObnoLin.Services;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Services.AudioService;
using ObnoLin.Utility;
using ObnoLin.ViewModels;
using GalaSoft.MvvmLight.Command;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace ObnoLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MusicCategoryView : Controls.NavContentView
    {
        /// <summary>
        /// Set only by OnAppearing and read by TrackList_ItemTapped to tell the track view which
        /// category the tapped value belongs to.
        /// </summary>
        AudioFilter filter;

        public MusicCategoryView()
        {
            InitializeComponent();
        }

        public override void OnAppearing(object param = null)
        {
            // With no parameter the header, filter and loaded list stay as they were.
            if(param == null)
            {
                base.OnAppearing(param);
                return;
            }

            filter = (AudioFilter)param;

            switch (filter)
            {
                case AudioFilter.None:
                    lblHeader.Text = "MEINE TITEL";
                    break;

                case AudioFilter.Album:
                    lblHeader.Text = "ALBEN";
                    break;

                case AudioFilter.Artist:
                    lblHeader.Text = "INTERPRETEN";
                    break;

                case AudioFilter.Genre:
                    lblHeader.Text = "GENRES";
                    break;
            }

            App.ViewModelLocator.MusicCategoryViewModel.Load(filter);
            base.OnAppearing(param);
        }
        private void BackArrow_Tapped(object sender, EventArgs e)
        {
            HandleBackPress();
        }

        public override bool HandleBackPress()
        {
            // Returning true marks the back press as handled.
            NavigationService.Current.PushView(typeof(MusicLibraryView), null,true);
           
            return true;
        }

        private async void TrackList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            string value = (string)e.Item;
            (sender as ListView).SelectedItem = null;

            await NavigationService.Current.PushView(typeof(MusicLibraryTrackView), new Tuple<AudioFilter, string>(filter, value),true);
        }
    }
}
