/*
 * Lists the album, artist or genre names of the stored audio files, chosen by the filter passed to
 * Load, and narrows them by a case-insensitive substring search. The full list is kept apart from
 * the shown collection, so an empty query restores it.
 */
using ObnoLin.Services.AudioFileService;
using ObnoLin.Services.AudioService;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObnoLin.ViewModels
{
    public class MusicCategoryViewModel : SearchableViewModel
    {

        private IAudioFileService audioFS;
        private AudioFilter currentFilter;


        public ObservableCollection<string> List { get; set; }

        /// <summary>
        /// Every name of the last load; searches filter from this list.
        /// </summary>
        private List<string> unsearched = new List<string>();

        public MusicCategoryViewModel(IAudioFileService audioFS)
        {
            this.audioFS = audioFS;
            List = new ObservableCollection<string>();
        }

        public void Load(AudioFilter filter)
        {
            currentFilter = filter;
            // A filter with no case here, such as None, keeps the names from the previous load in
            // unsearched.
            switch (filter)
            {
                case AudioFilter.Album:
                    unsearched = audioFS.GetAlbums();
                    break;
                case AudioFilter.Artist:
                    unsearched = audioFS.GetArtists();
                    break;
                case AudioFilter.Genre:
                    unsearched = audioFS.GetGenres();
                    break;
            }
            List = new ObservableCollection<string>(unsearched);
            RaisePropertyChanged("List");
        }

        protected override void Search(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                List = new ObservableCollection<string>(unsearched);
                RaisePropertyChanged("List");
                return;
            }
            // A non-empty query refills the existing collection in place; "jazz" keeps both "Acid
            // Jazz" and "JAZZ".
            List.Clear();
            foreach (var item in unsearched)
            {
                if (item.ToLower().Contains(query.ToLower()))
                {
                    List.Add(item);
                }
            }
        }
    }
}
