/*
 * Music library view that loads the shared track view model and marks the first bottom bar button
 * each time it appears, and plays tapped list items through that same view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObnoLin.Controls;
using ObnoLin.Models;
using ObnoLin.Services;
using ObnoLin.ViewModels;
using ObnoLin.Utility;


namespace ObnoLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MusicLibraryView : NavContentView
    {
        public MusicLibraryView()
        {
            InitializeComponent();
         
        }

        public override void DidAppear()
        {
            App.ViewModelLocator.MusicLibraryTrackViewModel.Load();
            // The type pattern skips highlighting when there is no bottom bar or it is not a
            // BotNavBar.
            if (NavigationService.Current.GetBottomAppBar() is BotNavBar appBar)
            { 
                appBar.SetActiveButton(0);
            }
           
        }

        void TrackList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tapped item of another type reaches PlayTrack as null.
            App.ViewModelLocator.MusicLibraryTrackViewModel.PlayTrack(e.Item as AudioFileInfoViewModel);
        }
    }
}
