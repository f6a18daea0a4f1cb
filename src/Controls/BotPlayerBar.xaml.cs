/*
 * Keeps a mini player bar in step with the app-wide media manager: play state, playback progress
 * and the current track title, hiding itself when there is no title to show. The constructor syncs
 * from the manager's current state, resolves the audio service, and then subscribes four event
 * handlers. Attach and Detach add and remove those same handlers as the host page comes and goes.
 * Every handler does nothing while the audio service reports a preview, except the file-change
 * handler, which hides the bar. Taps open the full player or toggle playback through the audio
 * service.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalaSoft.MvvmLight.Ioc;
using ObnoLin.Services.AudioService;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using TagLib;

namespace ObnoLin.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BotPlayerBar : ContentView
	{
        /// <summary>
        /// Its IsPreview flag is checked first in every media handler, so preview playback never
        /// updates this bar.
        /// </summary>
        private IAudioService asvc;
		
		public BotPlayerBar()
		{
			InitializeComponent();
            // Load reads only the media manager, so it can run before asvc is set; the
            // subscriptions come after asvc so no handler can see it null.
            Load();

            asvc = SimpleIoc.Default.GetInstance<IAudioService>();

            // The media manager is shared by the whole app, so these subscriptions hold this bar
            // alive until Detach takes them off.
            CrossMediaManager.Current.StatusChanged += Media_StatusChanged;
            CrossMediaManager.Current.MediaFileChanged += Media_MediaFileChanged;
            CrossMediaManager.Current.PlayingChanged += Media_PlayingChanged;
            CrossMediaManager.Current.MediaQueue.QueueMediaChanged += MediaQueue_QueueMediaChanged;
        }

        /// <summary>
        /// Removing a handler that is not subscribed does nothing, so running Detach again here is
        /// harmless.
        /// </summary>
        ~BotPlayerBar()
        {
            Detach();
        }

        /// <summary>
        /// Called when the page that holds the bar disappears, so a discarded page's bar is not
        /// kept alive by the media manager; Attach subscribes again when it reappears.
        /// </summary>
        public void Detach()
        {
            CrossMediaManager.Current.StatusChanged -= Media_StatusChanged;
            CrossMediaManager.Current.MediaFileChanged -= Media_MediaFileChanged;
            CrossMediaManager.Current.PlayingChanged -= Media_PlayingChanged;
            CrossMediaManager.Current.MediaQueue.QueueMediaChanged -= MediaQueue_QueueMediaChanged;
        }

        /// <summary>
        /// Subscribes once, however often it is called, and syncs the bar with what played meanwhile.
        /// </summary>
        public void Attach()
        {
            // Removing first keeps each handler at a single subscription; plain += would add a
            // duplicate on each call and every event would run twice.
            Detach();
            CrossMediaManager.Current.StatusChanged += Media_StatusChanged;
            CrossMediaManager.Current.MediaFileChanged += Media_MediaFileChanged;
            CrossMediaManager.Current.PlayingChanged += Media_PlayingChanged;
            CrossMediaManager.Current.MediaQueue.QueueMediaChanged += MediaQueue_QueueMediaChanged;
            Load();
        }

        /// <summary>
        /// Resets progress to 0, and hides the bar when the queue has no current item, no metadata
        /// or an empty title.
        /// </summary>
        public void Load()
        {
	        playbackBtn.IsPlaying = CrossMediaManager.Current.Status == MediaPlayerStatus.Playing;
            progressBar.Progress = 0;

            var currentTrackTitle = CrossMediaManager.Current.MediaQueue.Current?.Metadata?.Title;

            if (string.IsNullOrEmpty(currentTrackTitle))
            {
	            IsVisible = false;
	            return;
            }

            IsVisible = true;

	        lblTrackName.Text = currentTrackTitle;
        }

        /// <summary>
        /// Unlike Load, this shows the bar even when the title is null, leaving the label empty.
        /// </summary>
        void UpdateBar()
        {
	        var currentTrackTitle = CrossMediaManager.Current.MediaQueue.Current?.Metadata?.Title;

	        IsVisible = true;

            lblTrackName.Text = currentTrackTitle;
        }

        private void Media_StatusChanged(object sender, StatusChangedEventArgs e)
        {
	        if (asvc.IsPreview)
		        return;

	        playbackBtn.IsPlaying = CrossMediaManager.Current.Status == MediaPlayerStatus.Playing;

	        // Only a hidden bar is refreshed here; a visible bar keeps the title set by the file
	        // and queue handlers.
	        if (IsVisible)
		        return;

	        UpdateBar();
        }

        private void Media_PlayingChanged(object sender, PlayingChangedEventArgs e)
        {
            if (asvc.IsPreview)
	            return;

            // ProgressBar takes 0 to 1, so the non-iOS value is treated as a percentage: 45
            // becomes 0.45.
            if (Device.RuntimePlatform == Device.iOS)
                progressBar.Progress = e.Progress;
            else
                progressBar.Progress = e.Progress * 0.01;
        }

        private void Media_MediaFileChanged(object sender, MediaFileChangedEventArgs e)
        {
	        if (!asvc.IsPreview)
	        {
				UpdateBar();
		        return;
	        }

	        // During a preview the new file is not this bar's track, so the bar is hidden.
	        IsVisible = false;
        }

        private async void MediaQueue_QueueMediaChanged(object sender, QueueMediaChangedEventArgs e)
        {
	        if (asvc.IsPreview)
		        return;

	        if (e.File == null)
	        {
		        IsVisible = false;
		        return;
	        }

	        // On iOS the metadata may not have been read yet, so the extracted copy replaces
	        // e.File before the title is taken.
	        if (!e.File.MetadataExtracted && Device.RuntimePlatform == Device.iOS)
		        e.File = await CrossMediaManager.Current.MediaExtractor.ExtractMediaInfo(e.File);

	        var title = e.File?.Metadata?.Title;

	        // Falls back to the file's ID3v2 title; any read error is swallowed and the bar still
	        // shows, possibly with an empty label.
	        if (string.IsNullOrEmpty(title))
	        {
		        try
		        {
			        var taglib = TagLib.File.Create(e.File.Url);
			        var tag = taglib.GetTag(TagTypes.Id3v2);

			        if (tag != null)
				        title = tag.Title;
		        }
		        catch (Exception)
		        {
		        }
	        }

	        IsVisible = true;
	        lblTrackName.Text = title;
        }

		private async void OpenMaxiPlayer_Tapped(object sender, EventArgs e)
		{
            await Navigation.PushModalAsync(new Views.MaxiPlayerModal());
		}

        private async void PlaybackButton_Tapped(object sender, EventArgs e)
        {
            // The button's IsPlaying state is not set here; it follows when Media_StatusChanged
            // sees the new status.
            await asvc.PlayPause();
        }
	}
}
