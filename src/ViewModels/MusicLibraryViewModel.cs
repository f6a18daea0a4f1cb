/*
 * Backs the music library start page: four commands open the track list, the album view or a
 * category list of genres or artists. Text typed into its search is handed to the track list's
 * view model through the app's locator.
 */
using ObnoLin.Services;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Services.AudioService;
using ObnoLin.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ObnoLin.ViewModels
{
    public class MusicLibraryViewModel : SearchableViewModel
    {
        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set { Set(ref searchText, value); }
        }
        

        /// <summary>
        /// Library view can be filtered by song, album, artist or genre. Those are the respective commands.
        /// </summary>

        public RelayCommand SongCommand { get; set; }
        public RelayCommand AlbumCommand { get; set; }
        public RelayCommand GenreCommand { get; set; }
        public RelayCommand ArtistCommand { get; set; }

        public MusicLibraryViewModel()
        {
            SongCommand = new RelayCommand(() =>
            {
                Filter(AudioFilter.None);
            }, false);

            AlbumCommand = new RelayCommand(() =>
            {
                Filter(AudioFilter.Album);
            }, false);

            GenreCommand = new RelayCommand(() =>
            {
                Filter(AudioFilter.Genre);
            }, false);

            ArtistCommand = new RelayCommand(() =>
            {
                Filter(AudioFilter.Artist);
            }, false);
        }

        /// <summary>
        /// None opens the track view with no argument, Album opens the album view with a null
        /// argument, and every other filter, here Genre or Artist, opens the category view with the
        /// filter passed as argument.
        /// </summary>
        private async void Filter(AudioFilter filter)
        {
            if (filter == AudioFilter.None)
            {
                await NavigationService.Current.PushView(typeof(MusicLibraryTrackView));
            }else if(filter == AudioFilter.Album)
            {
                await NavigationService.Current.PushView(typeof(Views.MusicLibrary.MusicAlbumView), null);
            }
            else
            {
                await NavigationService.Current.PushView(typeof(MusicCategoryView), filter);
            }
        }

        protected override void Search(string query)
        {
            // The query goes to the shared track view model's search command, so the filtering
            // happens there and not on this page.
            App.ViewModelLocator.MusicLibraryTrackViewModel.SearchCommand.Execute(query);
        }
    }
}
