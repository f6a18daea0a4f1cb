/*
 * Bottom navigation bar that gathers the AppBarButton children of its grid and, on a tap, marks
 * that button active and the others inactive before pushing the matching view. A tap on an already
 * active button does nothing. The music tab shows only when the audio file service reports music.
 * Otherwise its column collapses to zero width, and the bar listens for FilesChanged to check
 * again.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObnoLin.Services;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Views;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BotNavBar : ContentView
    {

        IAudioFileService audioFileService;

        /// <summary>
        /// Filled once in the constructor in grid child order, which the int overload of
        /// SetActiveButton indexes into.
        /// </summary>
        List<AppBarButton> buttonsInBar = new List<AppBarButton>();

        public BotNavBar()
        {

            InitializeComponent();

            foreach (var item in rootGrid.Children)
            {
                var bt = item as AppBarButton;
                if (bt != null)
                {
                    buttonsInBar.Add(bt);
                }
            }

            audioFileService = SimpleIoc.Default.GetInstance<IAudioFileService>();

            UpdateTabs();
            
        }

        void UpdateTabs()
        {
            // Marshalled to the main thread because it changes layout and also runs as the
            // FilesChanged handler.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (audioFileService.IsMusicAvailable())
                {
                    firstColumn.Width = new GridLength(1, GridUnitType.Star);
                    firstButton.IsVisible = true;
                    // Once music is found the bar stops listening, so the tab stays visible even
                    // if files later disappear.
                    audioFileService.FilesChanged -= UpdateTabs;
                }
                else
                {
                    firstColumn.Width = new GridLength(0, GridUnitType.Absolute);
                    firstButton.IsVisible = false;
                    // Runs on every check that finds no music, so the handler is taken off before
                    // it is added again and stays subscribed once.
                    audioFileService.FilesChanged -= UpdateTabs;
                    audioFileService.FilesChanged += UpdateTabs;
                }
            });
        }

        async void Feeds_Clicked(object sender, EventArgs e)
        {
            if (IsButtonActive(sender as AppBarButton))
                return;

            SetActiveButton(sender as AppBarButton);

            await NavigationService.Current.PushView(typeof(FeedsView), null, true);
        }

        async void Music_Clicked(object sender, EventArgs e)
        {
            if (!audioFileService.IsMusicAvailable())
                return;
            
            if (IsButtonActive(sender as AppBarButton)) return;

            SetActiveButton(sender as AppBarButton);

            await NavigationService.Current.PushView(new MusicLibraryView(), null);
        }

        async void Scan_Clicked(object sender, EventArgs e)
        {
            if (IsButtonActive(sender as AppBarButton))
                return;

            SetActiveButton(sender as AppBarButton);

            await NavigationService.Current.PushView(new ScannerView(), null);
        }

        async void Settings_Clicked(object sender, EventArgs e)
        {

            if (IsButtonActive(sender as AppBarButton))
                return;

            SetActiveButton(sender as AppBarButton);

            await NavigationService.Current.PushView(typeof(SettingsView), null, false);
        }

        /// <summary>
        /// A sender that is not an AppBarButton counts as inactive, and SetActiveButton(null) then
        /// clears every button.
        /// </summary>
        bool IsButtonActive(AppBarButton btn)
        {
            if (btn == null)
                return false;

            return btn.Active;
        }

        public void SetActiveButton(int index)
        {

            // An out-of-range index leaves all buttons unchanged; with four buttons, -1 or 4
            // returns early, while 2 activates only the third.
            if (index < 0 || index > buttonsInBar.Count - 1)
                return;

            for (int i = 0; i < buttonsInBar.Count; i++)
                buttonsInBar[i].Active = i == index;

        }

        void SetActiveButton(AppBarButton btn)
        {

            foreach (var b in buttonsInBar)
                b.Active = b == btn;

        }
    }
}
