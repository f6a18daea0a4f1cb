/*
 * Lists the albums of the stored audio files and filters them by name. Load reads the album list
 * once into a master copy, shows it at once and raises a second change notice after every album's
 * image has loaded. Search either shows the master copy again or refills the shown collection with
 * the albums whose name contains the query, ignoring case.
 */
using ObnoLin.Services.AudioFileService;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObnoLin.ViewModels
{
    public class MusicAlbumViewModel : SearchableViewModel
    {
        private IAudioFileService audioFS;
        /// <summary>
        /// List is a plain property, so every replacement is followed by a manual change notice.
        /// </summary>
        public ObservableCollection<AlbumInfo> List { get; set; }

        private List<AlbumInfo> unsearched = new List<AlbumInfo>();

        public MusicAlbumViewModel(IAudioFileService audioFS)
        {
            this.audioFS = audioFS;
            List = new ObservableCollection<AlbumInfo>();
            RaisePropertyChanged("List");
        }

        public async void Load()
        {
            unsearched = audioFS.GetAlbumInfos();
            List<Task> imageTasks = new List<Task>();
            // Image loads start for all albums before the list is shown, so the page appears
            // without waiting for them.
            for (int i = 0; i < unsearched.Count; i++)
            {
                imageTasks.Add(unsearched[i].UpdateImageSource());
            }
            List = new ObservableCollection<AlbumInfo>(unsearched);
            RaisePropertyChanged("List");
            await Task.WhenAll(imageTasks);
            RaisePropertyChanged("List");
        }

        protected override void Search(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                List = new ObservableCollection<AlbumInfo>(unsearched);
                RaisePropertyChanged("List");
                return;
            }
            // The shown collection is emptied and refilled in place, so its own change events
            // update the view; "rock" matches an album named "Rock Classics".
            List.Clear();
            foreach (AlbumInfo album in unsearched)
            {
                if (album.Name.ToLower().Contains(query.ToLower()))
                {
                    List.Add(album);
                }
            }
        }
    }
}
