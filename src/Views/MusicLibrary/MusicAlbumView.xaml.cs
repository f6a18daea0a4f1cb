/*
 * Code-behind for an album screen. On appearing it asks the shared album view model to load, back
 * navigation from either the arrow or the override pushes the library view, and tapping an album
 * pushes the track view with an album filter.
 */
using ObnoLin.Services;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Utility;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Views.MusicLibrary {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class MusicAlbumView : Controls.NavContentView {
    public MusicAlbumView() {
      InitializeComponent();

    }

    public override void DidAppear() {
      App.ViewModelLocator.MusicAlbumViewModel.Load();
    }

    void BackArrow_Tapped(object sender, System.EventArgs e) {
      HandleBackPress();
    }

    /// <summary>
    /// Pushes the library view as a new view rather than popping, then returns true.
    /// </summary>
    public override bool HandleBackPress() {
      NavigationService.Current.PushView(typeof(MusicLibraryView));
      return true;
    }

    async void TrackList_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e) {
      var album = (AlbumInfo)e.Item;
      // deselect the item ourselves because the behavior is not working
      (sender as ListView).SelectedItem = null;

      // The tuple carries the filter kind, the album name and this view's type.
      await NavigationService.Current.PushView(typeof(MusicLibraryTrackView), 
                                               new Tuple<AudioFilter, string, Type>(AudioFilter.Album, album.Name, this.GetType()));
    }
  }
}
