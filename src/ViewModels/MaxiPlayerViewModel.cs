/*
 * Drives the full-screen player by copying the media manager's status, current file, position and
 * queue into bindable properties, and passes button commands on to the audio service. The
 * constructor subscribes to four media manager events and the finalizer removes them. Every
 * handler ignores events while the audio service reports preview mode, and otherwise moves its
 * updates to the main thread. Load takes the initial snapshot and supplies the modal, which
 * SeekBarValue then updates directly. Track text and cover come either from the file's ID3v2 tag
 * via TagLib or from metadata the media manager has already extracted.
 */
using System;
using System.IO;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Services.AudioService;
using ObnoLin.Utility;
using ObnoLin.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Xamarin.Forms;

namespace ObnoLin.ViewModels
{
    public class MaxiPlayerViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from SimpleIoc in the constructor; it receives all playback commands and
        /// reports preview and mode state.
        /// </summary>
        private IAudioService asvc;
        private MaxiPlayerModal view;
        /// <summary>
        /// Holds the queue's current file while repeat-one mode is active; every repeat-mode update
        /// resets it to null first.
        /// </summary>
        private IMediaFile repeatOneFile;

        private ImageSource shuffleImageSource;
        private ImageSource repeatImageSource;
        private ImageSource coverImageSource;
        private bool isPlaying;
        private string trackName;
        private string artistName;
        private string titleText;
        private string currentTime;
        private string endTime;
        private int seekBarValue;
        /// <summary>
        /// Starts at 1 so the slider never gets a zero-width range before a duration is known.
        /// </summary>
        private int seekBarMaximum = 1;

        public MaxiPlayerViewModel()
        {
            asvc = SimpleIoc.Default.GetInstance<IAudioService>();
            PreviousTrackCommand = new RelayCommand(GotoPreviousTrack);
            NextTrackCommand = new RelayCommand(GotoNextTrack);
            ToggleShuffleModeCommand = new RelayCommand(ToggleShuffleMode);
            ToggleRepeatModeCommand = new RelayCommand(ToggleRepeatMode);
            // These subscriptions are on the shared CrossMediaManager.Current instance and are
            // removed in the finalizer.
            CrossMediaManager.Current.StatusChanged += Media_StatusChanged;
            CrossMediaManager.Current.MediaFileChanged += Media_MediaFileChanged;
            CrossMediaManager.Current.PlayingChanged += Media_PlayingChanged;
            CrossMediaManager.Current.MediaQueue.QueueMediaChanged += MediaQueue_QueueMediaChanged;
        }

        ~MaxiPlayerViewModel()
        {
            CrossMediaManager.Current.StatusChanged -= Media_StatusChanged;
            CrossMediaManager.Current.MediaFileChanged -= Media_MediaFileChanged;
            CrossMediaManager.Current.PlayingChanged -= Media_PlayingChanged;
            CrossMediaManager.Current.MediaQueue.QueueMediaChanged -= MediaQueue_QueueMediaChanged;
        }

        public void Load(MaxiPlayerModal view)
        {
            this.view = view;
            // The events only report later changes, so the current state is read once here when
            // the modal opens.
            SetID3Info(CrossMediaManager.Current.MediaQueue.Current);
            UpdateSeekBar();
            IsPlaying = CrossMediaManager.Current.Status == MediaPlayerStatus.Playing;
            UpdateShuffleModeControls(CrossMediaManager.Current.MediaQueue.IsShuffled);
            UpdateRepeatModeControls(CrossMediaManager.Current.MediaQueue.Repeat);
        }

        private void Media_PlayingChanged(object sender, PlayingChangedEventArgs e)
        {
            // Playback in preview mode must not change the full-screen player's display.
            if (!asvc.IsPreview)
            {
                Device.BeginInvokeOnMainThread(() => {
                    UpdateSeekBarPosition();
                });
            }
        }

        private void Media_MediaFileChanged(object sender, MediaFileChangedEventArgs e)
        {
            if (!asvc.IsPreview)
            {
                Device.BeginInvokeOnMainThread(() => {
                    UpdateSeekBar();
                    SetID3Info(e.File);
                });
            }
        }

        private void Media_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!asvc.IsPreview)
            {
                Device.BeginInvokeOnMainThread(() => {
                    IsPlaying = e.Status == MediaPlayerStatus.Playing;
                    UpdateSeekBar();
                });
            }
        }

        private void MediaQueue_QueueMediaChanged(object sender, QueueMediaChangedEventArgs e)
        {
            if (!asvc.IsPreview)
            {
                Device.BeginInvokeOnMainThread(() => {
                    UpdateSeekBar();
                    SetID3Info(CrossMediaManager.Current.MediaQueue.Current);
                });
            }
        }

        private void UpdateSeekBar()
        {
            // Example: a duration of 3 min 5.4 s gives a maximum of 185400, TotalMinutes 3.09
            // truncated to 3 and Seconds 5, so EndTime is "03:05". Math.Max clamps negative parts
            // to zero for the text only.
            var duration = CrossMediaManager.Current.AudioPlayer.Duration;
            SeekBarMaximum = (int)duration.TotalMilliseconds;
            int minutes = (int)(Math.Max(0.0, duration.TotalMinutes));
            int seconds = Math.Max(0, duration.Seconds);
            EndTime = string.Format("{0}:{1}", minutes.ToString("00"), seconds.ToString("00"));
            UpdateSeekBarPosition();
        }

        private void UpdateSeekBarPosition()
        {
            var position = CrossMediaManager.Current.Position;
            // Uses the same minutes and seconds formatting as EndTime; the SeekBarValue setter
            // also pushes the value into the modal.
            int seconds = Math.Max(0, position.Seconds);
            int minutes = (int)(Math.Max(0.0, position.TotalMinutes));
            CurrentTime = string.Format("{0}:{1}", minutes.ToString("00"), seconds.ToString("00"));
            SeekBarValue = (int)position.TotalMilliseconds;
        }

        internal async void Seek(int value)
        {
            // After the seek completes, the position is read again so the time text and slider
            // show the player's reported position.
            await CrossMediaManager.Current.Seek(TimeSpan.FromMilliseconds(value));
            UpdateSeekBarPosition();
        }

        /// <summary>
        /// Uses one of two sources. Without extracted metadata, the ID3v2 tag is read from
        /// media.Url with TagLib. Otherwise the media manager's metadata is used, with its album
        /// art converted through a platform service. A null media leaves every displayed value
        /// unchanged.
        /// </summary>
        private async void SetID3Info(IMediaFile media)
        {
            if (media != null)
            {
                if (!media.MetadataExtracted)
                {
                    // Not yet known -> get from file
                    try
                    {
                        // Any exception from opening the file or applying the tag is swallowed by
                        // the empty catch below, so values not yet set keep what they showed
                        // before.
                        TagLib.File file = TagLib.File.Create(media.Url);
                        TagLib.Tag fileTag = file.GetTag(TagLib.TagTypes.Id3v2);
                        file.Dispose();

                        if (fileTag != null)
                        {
                            ArtistName = fileTag.FirstPerformer;
                            TrackName = fileTag.Title;
                            // Formatted as "Title - Artist"; a null part interpolates as empty,
                            // e.g. " - Artist".
                            TitleText = $"{TrackName} - {ArtistName}";
                            if (fileTag.Pictures.Length > 0)
                            {
                                var albumArt = fileTag.Pictures[0];
                                // The factory builds a new MemoryStream over the same byte array
                                // on each call, so the image can be loaded more than once.
                                CoverImageSource = ImageSource.FromStream(() => { return new MemoryStream(albumArt.Data.Data); });
                            }
                            else
                            {
                                CoverImageSource = null;
                            }
                        }
                    }
                    catch (Exception) 
                    {
                    }
                }
                else
                {
                    ArtistName = media.Metadata.Artist;
                    TrackName = media.Metadata.Title;
                    TitleText = $"{TrackName} - {ArtistName}";
                    // The native bitmap is turned into bytes through DependencyService; a null
                    // result clears the cover.
                    var img = await DependencyService.Get<INativeBitmapToByteArray>().Convert(media.Metadata.AlbumArt);
                    if (img != null)
                    {
                        CoverImageSource = ImageSource.FromStream(() => { return new MemoryStream(img); });
                    }
                    else
                    {
                        CoverImageSource = null;
                    }
                }
            }
        }

        public void ToggleShuffleMode()
        {
            // The service returns the new shuffle state, and that state picks the icon.
            UpdateShuffleModeControls(asvc.ToggleShuffleMode());
        }

        public void GotoPreviousTrack()
        {
            asvc.PreviousTrack();
        }

        public void TogglePlayback()
        {
            asvc.PlayPause();
        }

        public void GotoNextTrack()
        {
            asvc.NextTrack();
        }

        public void ToggleRepeatMode()
        {
            UpdateRepeatModeControls(asvc.ToggleRepeatMode());
        }

        private void UpdateRepeatModeControls(RepeatType rt)
        {
            // Reset first so repeatOneFile is non-null only in the RepeatOne case; any other
            // RepeatType value leaves the icon unchanged.
            repeatOneFile = null;
            switch (rt)
            {
                case RepeatType.None:
                    RepeatImageSource = ImageResourceExtension.LoadImage("ico_repetition.png");
                    break;
                case RepeatType.RepeatAll:
                    RepeatImageSource = ImageResourceExtension.LoadImage("ico_repetition_aktiv.png");
                    break;
                case RepeatType.RepeatOne:
                    repeatOneFile = CrossMediaManager.Current.MediaQueue.Current;
                    RepeatImageSource = ImageResourceExtension.LoadImage("ico_repetition_aktiv1.png");
                    break;
            }
        }

        private void UpdateShuffleModeControls(bool isShuffled)
        {
            if (isShuffled)
            {
                ShuffleImageSource = ImageResourceExtension.LoadImage("ico_shuffle_aktiv.png");
            }
            else
            {
                ShuffleImageSource = ImageResourceExtension.LoadImage("ico_shuffle.png");
            }
        }

        public RelayCommand PreviousTrackCommand { get; set; }
        public RelayCommand NextTrackCommand { get; set; }
        public RelayCommand ToggleShuffleModeCommand { get; set; }
        public RelayCommand ToggleRepeatModeCommand { get; set; }

        public ImageSource ShuffleImageSource
        {
            get { return shuffleImageSource; }
            set { Set(ref shuffleImageSource, value); }
        }

        public ImageSource RepeatImageSource
        {
            get { return repeatImageSource; }
            set { Set(ref repeatImageSource, value); }
        }

        public ImageSource CoverImageSource
        {
            get { return coverImageSource; }
            set { Set(ref coverImageSource, value); }
        }

        public bool IsPlaying
        {
            get { return isPlaying; }
            set { Set(ref isPlaying, value); }
        }

        public string TrackName
        {
            get { return trackName; }
            set { Set(ref trackName, value); }
        }

        public string ArtistName
        {
            get { return artistName; }
            set { Set(ref artistName, value); }
        }

        public string TitleText
        {
            get { return titleText; }
            set { Set(ref titleText, value); }
        }

        public string CurrentTime
        {
            get { return currentTime; }
            set { Set(ref currentTime, value); }
        }

        public string EndTime
        {
            get { return endTime; }
            set { Set(ref endTime, value); }
        }

        public int SeekBarMaximum
        {
            get {
                // The getter turns anything below 1 into 1 and the setter maps 0 to 1, so the
                // slider maximum is always at least 1.
                if (seekBarMaximum < 1)
                {
                    return 1;
                }
                return seekBarMaximum;
            }
            set { Set(ref seekBarMaximum, value == 0 ? 1 : value); }
        }

        public int SeekBarValue
        {
            get { return seekBarValue; }
            set
            {
                // Also writes straight into the modal's slider; view is null until Load runs, so
                // earlier updates only change the property.
                Set(ref seekBarValue, value);
                view?.SetSeekBarValue(value);
            }
        }
    }
}
