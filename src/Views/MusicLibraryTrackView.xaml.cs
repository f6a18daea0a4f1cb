/*
 * Shows a track list and remembers which screen opened it, so that going back returns there.
 * OnAppearing reads the navigation parameter, loads a filtered or unfiltered list through the view
 * model, and sets the two flags that HandleBackPress reads to pick its target. Tapping a track
 * hands it to the view model to play.
 */
using System;

using Xamarin.Forms;

using ObnoLin.Controls;
using ObnoLin.Views.MusicLibrary;
using ObnoLin.Services;
using ObnoLin.ViewModels;
using Xamarin.Forms.Xaml;
using ObnoLin.Services.AudioFileService;

namespace ObnoLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MusicLibraryTrackView : NavContentView
    {
        /// <summary>
        /// At most one flag is true at a time. Both stay false after an unfiltered load, so going
        /// back leads to MusicLibraryView.
        /// </summary>
        bool backToCategory = false;
        bool backToAlbum = false;

        public MusicLibraryTrackView()
        {
            InitializeComponent();
        }

        public override void OnAppearing(object param = null)
        {
            base.OnAppearing(param);

            if (param != null)
            {
                Tuple<AudioFilter, string> categoryParam;
                // A two-item tuple of filter and string marks a visit from the category view.
                if ((categoryParam = param as Tuple<AudioFilter, string>) != null)
                {
                    (BindingContext as MusicLibraryTrackViewModel).Load(categoryParam.Item1, categoryParam.Item2);
                    backToCategory = true;
                    backToAlbum = false;
                    return;
                }
                Tuple<AudioFilter, string, Type> albumParam;
                // A three-item tuple marks a visit from the album view, and its Type item is not
                // read. Any other non-null parameter loads nothing and leaves both flags as they
                // were.
                if ((albumParam = param as Tuple<AudioFilter, string, Type>) != null)
                {
                    (BindingContext as MusicLibraryTrackViewModel).Load(albumParam.Item1, albumParam.Item2);
                    backToAlbum = true;
                    backToCategory = false;
                    return;
                }
            }
            else
            {
                (BindingContext as MusicLibraryTrackViewModel).Load();
            }
            
        }

        void BackArrow_Tapped(System.Object sender, System.EventArgs e)
        {
            HandleBackPress();
        }

        public override bool HandleBackPress()
        {
            // The filter comes from the locator's track view model, not from BindingContext. Every
            // branch returns true, so the press always counts as handled.
            if (backToCategory)
                NavigationService.Current.PushView(typeof(MusicCategoryView), App.ViewModelLocator.MusicLibraryTrackViewModel.Filter, true);
            else if(backToAlbum)
                NavigationService.Current.PushView(typeof(MusicAlbumView), App.ViewModelLocator.MusicLibraryTrackViewModel.Filter, true);
            else
                NavigationService.Current.PushView(typeof(MusicLibraryView), null, true);
            return true;
        }

        void TrackList_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            (BindingContext as MusicLibraryTrackViewModel).PlayTrack(e.Item as AudioFileInfoViewModel);
        }

        public override void DidAppear()
        {
            if (NavigationService.Current.GetBottomAppBar() is BotNavBar bar)
            {
                // Button 0 is marked active only when the bottom bar is a BotNavBar.
                bar.SetActiveButton(0);

            }
        }
    }
}
