/*
 * Shows the stored tracks, either all of them or those of one album, artist or genre, and filters
 * them by title or artist. Load wraps each file in an AudioFileInfoViewModel and keeps that full
 * list apart from the shown Tracks. Search narrows Tracks, and PlayTrack hands the player the
 * tracks currently shown as its playlist.
 */
using ObnoLin.Services;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Services.AudioService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObnoLin.ViewModels
{
    public class MusicLibraryTrackViewModel : SearchableViewModel
    {
        private IAudioFileService afsvc;
        private IAudioService asvc;
        private bool searchResultsVisible;
        /// <summary>
        /// Every track of the current load; searches filter from this list and an empty query
        /// restores it.
        /// </summary>
        private List<AudioFileInfoViewModel> unfiltered = new List<AudioFileInfoViewModel>();
        private ObservableCollection<AudioFileInfoViewModel> tracks = new ObservableCollection<AudioFileInfoViewModel>();

        public bool SearchResultsVisible
        {
            get { return searchResultsVisible; }
            set { Set(ref searchResultsVisible, value); }
        }


        public AudioFilter Filter { get; private set; }

        public MusicLibraryTrackViewModel(IAudioFileService afsvc, IAudioService asvc)
        {
            this.afsvc = afsvc;
            this.asvc = asvc;
        }

        public void Load(AudioFilter filter, string selected)
        {
            this.Filter = filter;
            switch (filter)
            {
                // AudioFilter.None goes through the parameterless Load, which also resets the
                // search flag.
                case AudioFilter.None:
                    Load();
                    break;
                case AudioFilter.Album:
                    Init(afsvc.GetFilesByAlbum(selected));
                    break;
                case AudioFilter.Artist:
                    Init(afsvc.GetFilesByArtist(selected));
                    break;
                case AudioFilter.Genre:
                    Init(afsvc.GetFilesByGenre(selected));
                    break;
            }
        }

        /// <summary>
        /// Loading all tracks clears the search state and sets the filter back to None.
        /// </summary>
        public void Load()
        {
            IsBusy = true;
            SearchResultsVisible = false;
            Filter = AudioFilter.None;
            Init(afsvc.GetAudioFileList());
            IsBusy = false;
        }

        private void Init(IEnumerable<AudioFileInfo> files)
        {
            unfiltered = new List<AudioFileInfoViewModel>(files.Select(s => new AudioFileInfoViewModel()
            {
                AudioFileInfo = s
            }));
            Tracks = new ObservableCollection<AudioFileInfoViewModel>(unfiltered);
        }

        public void PlayTrack(AudioFileInfoViewModel afivm)
        {
            // The playlist is whatever Tracks holds now, so after a search only the matching
            // tracks are queued, starting from the chosen one.
            asvc.PlayFromPlaylist(afivm.AudioFileInfo, Tracks.Select(s => s.AudioFileInfo).ToList());
        }

        protected override void Search(string query)
        {
            // A whitespace-only query still sets SearchResultsVisible but trims to empty, so "  "
            // shows every track with the flag true.
            SearchResultsVisible = !string.IsNullOrEmpty(query);
            var inputString = query?.ToLower().Trim();
            if (string.IsNullOrEmpty(inputString))
            {
                Tracks = new ObservableCollection<AudioFileInfoViewModel>(unfiltered);
                return;
            }
            Tracks.Clear();
            foreach (var item in unfiltered)
            {
                // A track matches when the trimmed, lowercased query occurs in its title or
                // artist, e.g. "beat" matches the artist "The Beatles".
                if (item.Title.ToLower().Contains(inputString) || item.Artist.ToLower().Contains(inputString))
                {
                    Tracks.Add(item);
                }
            }
        }

        public ObservableCollection<AudioFileInfoViewModel> Tracks
        {
            get { return tracks; }
            set { Set(ref tracks, value); }
        }
        
    }

    /// <summary>
    /// Wraps one stored file for binding; Title and Artist read straight through to it, so
    /// AudioFileInfo must be set before they are read.
    /// </summary>
    public class AudioFileInfoViewModel : BaseViewModel
    {
        private AudioFileInfo audioFileInfo;

        public string Title { get { return audioFileInfo.Title; } }
        public string Artist { get { return audioFileInfo.Artist; } }

        public AudioFileInfo AudioFileInfo
        {
            get { return audioFileInfo; }
            set { Set(ref audioFileInfo, value); }
        }
    }
}
