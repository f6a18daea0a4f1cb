/*
 * Holds the binding state of a product and its bonus rows for the bonus page. ProductViewModel
 * pairs the product model with a notifying collection of BonusViewModel rows. Each row carries its
 * bonus, a link back to the page's view model and the download, playback and progress values that
 * AudioBonusViewModel writes.
 */
using ObnoLin.DependencyInterfaces;
using ObnoLin.Models;
using ObnoLin.Services;
using ObnoLin.Services.ApiService;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Services.AudioService;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace ObnoLin.ViewModels
{
    public class ProductViewModel : BaseViewModel
    {

        private ObservableCollection<BonusViewModel> bonuses;


        public Product Product
        {
            get;
            set;
        }

        public ObservableCollection<BonusViewModel> Bonuses
        {
            get { return bonuses; }
            set { Set(ref bonuses, value); }
        }

        public ProductViewModel(Product prod, AudioBonusViewModel abvm)
        {
            Product = prod;
            // Starts empty; AudioBonusViewModel replaces the collection with the product's rows
            // after construction.
            Bonuses = new ObservableCollection<BonusViewModel>();
        }
    }

    public class BonusViewModel : BaseViewModel
    {
        private double downloadProgress;
        private bool isDownloading;
        private bool isDownloaded;
        private bool isPlaying;
        private double audioProgress;


        public Bonus Bonus
        {
            get;
            set;
        }

        public AudioBonusViewModel ABVM
        {
            get;
            set;
        }

        /// <summary>
        /// Download share from 0 to 1, written from the service's percent values and reset to 0
        /// when a download ends.
        /// </summary>
        public double DownloadProgress
        {
            get { return downloadProgress; }
            set { Set(ref downloadProgress, value); }
        }

        public bool IsDownloading
        {
            get { return isDownloading; }
            set { Set(ref isDownloading, value); }
        }

        public bool IsDownloaded
        {
            get { return isDownloaded; }
            set { Set(ref isDownloaded, value); }
        }

        /// <summary>
        /// Set when the player's current URL equals this row's prelisten URL while it is playing or
        /// buffering.
        /// </summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
            set { Set(ref isPlaying, value); }
        }
        /// <summary>
        /// Preview playback position from 0 to 1, written only for the row being previewed.
        /// </summary>
        public double AudioProgress
        {
            get { return audioProgress; }
            set { Set(ref audioProgress, value); }
        }
    }
}
