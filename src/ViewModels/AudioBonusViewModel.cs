/*
 * Drives the bonus page for one scanned product. Load builds a ProductViewModel whose bonus rows
 * are marked by whether their audio is already on the device, stores the scan values that later
 * downloads and reports need, and hooks the shared media player's events. A row can be previewed
 * by streaming its prelisten URL or downloaded through the audio file service, whose progress,
 * failure and completion callbacks update the row, the remaining-count text and the busy flags.
 * Only one download runs at a time, guarded by IsDownloading, and previews are refused while it is
 * set. Player events keep each row's IsPlaying flag and the current preview's progress in step
 * with what the player is streaming.
 */
using System;
using ObnoLin.Controls;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Services.ApiService;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Services.AudioService;
using ObnoLin.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Plugin.MediaManager;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.MediaManager.Abstractions.Enums;
using System.Threading.Tasks;
using ObnoLin.Services;
using ObnoLin.Models;
using Xamarin.Forms;

namespace ObnoLin.ViewModels
{
    /**
     * Contains all the data used for the audio preview page / modal
     */
    public class AudioBonusViewModel : SearchableViewModel
    {
        /// <summary>
        /// Backing field of Product; the methods below read it both directly and through the
        /// property, which give the same object.
        /// </summary>
        private ProductViewModel product;

        /// <summary>
        /// Scan values captured in Load and passed unchanged to every download and every completion
        /// report; they stay null until Load has run.
        /// </summary>
        private string serial = null, code = null, itemData = null;
        private IAudioFileService audioFileService;
        private IAudioService audioService;
        private IApiService apiService;

        private bool searchVisible;
        private String remainingBonuses;
        private BonusViewModel currentPreview;
        private bool isDownloading;

        /// <summary>
        /// Bonus ids of audio files already stored on the device, read in Load and extended on each
        /// finished download, used to set IsDownloaded whenever the rows are rebuilt.
        /// </summary>
        private List<string> availableAudioIds = new List<string>();

        public bool SearchVisible
        {
            get { return searchVisible; }
            set { Set(ref searchVisible, value); }
        }

        public AudioBonusViewModel(IAudioFileService afsvc, IAudioService asvc, IApiService apisvc)
        {
            audioFileService = afsvc;
            audioService = asvc;
            apiService = apisvc;
        }

        /// <summary>
        /// Load data from the back- and the frontside qr codes
        /// </summary>
        public async Task Load(Product product, QRCode backside, QRCode item)
        {
            ProductViewModel prod = new ProductViewModel(product, this);

            // Search is offered only while downloads remain: with 2 of 3 used it is shown, with 3
            // of 3 it is hidden.
            if (prod.Product.BonusCount < prod.Product.BonusMaxCount)
            {
                SearchVisible = true;
            }
            else
            {
                SearchVisible = false;
            }

            // With a popup image, the busy indicator is raised and the image dialog is shown after
            // a half-second pause.
            if (!string.IsNullOrEmpty(product.PopupImageUrl))
            {
                IsBusy = true;
                await Task.Delay(500);
                ShowDialog(new ImageDialog(product.PopupImageUrl, this));
            }

            availableAudioIds = audioFileService.GetAudioFileList().Select(s => s.BonusId).ToList();

            // Each bonus of the product becomes a row that points back to this view model and is
            // flagged as downloaded when its id is in the local list.
            prod.Bonuses = new ObservableCollection<BonusViewModel>(prod.Product.Bonuses.Select(s => new BonusViewModel()
            {
                Bonus = s,
                ABVM = this,
                IsDownloaded = availableAudioIds.Contains(s.BonusId)
            }));

            // Product is assigned before UpdateRemainingBonusesText, which reads the backing
            // field.
            Product = prod;
            serial = backside.Data;
            code = backside.Code;
            itemData = item.Data;
            UpdateRemainingBonusesText();

            // Media events are subscribed only after Product is assigned, because the handlers
            // read Product.Bonuses. The view model is shared, so the handlers of an earlier Load
            // are taken off first.
            UpdatePlayingState();
            CrossMediaManager.Current.MediaFileChanged -= MediaManager_MediaFileChanged;
            CrossMediaManager.Current.StatusChanged -= MediaManager_StatusChanged;
            CrossMediaManager.Current.PlayingChanged -= MediaManager_PlayingChanged;
            CrossMediaManager.Current.MediaFileChanged += MediaManager_MediaFileChanged;
            CrossMediaManager.Current.StatusChanged += MediaManager_StatusChanged;
            CrossMediaManager.Current.PlayingChanged += MediaManager_PlayingChanged;
        }

        ~AudioBonusViewModel()
        {
            CrossMediaManager.Current.MediaFileChanged -= MediaManager_MediaFileChanged;
            CrossMediaManager.Current.StatusChanged -= MediaManager_StatusChanged;
            CrossMediaManager.Current.PlayingChanged -= MediaManager_PlayingChanged;
        }

        /// <summary>
        /// Update the pages back-button bottom text to show correct data
        /// </summary>
        public void UpdateRemainingBonusesText()
        {
            // Shows used/maximum, e.g. 3 used of 5 gives "3/5"; before any Load the
            // null-conditional leaves both numbers empty, giving "/".
            RemainingBonuses = $"{product?.Product.BonusCount}/{product?.Product.BonusMaxCount}";
        }

        protected override void Search(string query)
        {
            // The whole rebuild is queued on the main thread, so this method returns before the
            // list changes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsBusy = true;
                // An empty query restores the product's own bonuses; any other text asks the API,
                // and a null result leaves the current list as it is.
                if (string.IsNullOrEmpty(query))
                {
                    Product.Bonuses = new ObservableCollection<BonusViewModel>(Product.Product.Bonuses.Select(s => new BonusViewModel()
                    {
                        Bonus = s,
                        ABVM = this,
                        IsDownloaded = availableAudioIds.Contains(s.BonusId)
                    }));
                }
                else
                {
                    var results = await apiService.SearchBonuses(query);
                    if (results != null)
                    {
                        Product.Bonuses = new ObservableCollection<BonusViewModel>(results.Items.Select(s => new BonusViewModel()
                        {
                            Bonus = s,
                            ABVM = this,
                            IsDownloaded = availableAudioIds.Contains(s.BonusId)
                        }));
                    }
                }
                IsBusy = false;
            });
            
        }

        public void DownloadBonus(BonusViewModel bonus)
        {
            // A second download is ignored while one runs; otherwise playback is stopped first and
            // the row's own downloading flag is checked as well.
            if (!IsDownloading)
            {
                CrossMediaManager.Current.Stop();
                if (!(bonus.IsDownloading))
                {
                    IsDownloading = true;
                    IsBusy = true;
                    // The service reports back through the three callbacks below and receives the
                    // serial, code and item data stored by Load.
                    audioFileService.DownloadAudioFile(
                        bonus.Bonus,
                        serial, code, itemData,
                        DownloadProgressChanged,
                        DownloadFailed,
                        DownloadCompleted);
                }
            }
        }

        public async void PlayPreview(BonusViewModel bonusViewModel)
        {
            try
            {
                // Nothing plays without a prelisten URL or while a download runs.
                if (string.IsNullOrEmpty(bonusViewModel.Bonus.PrelistenUrl) || IsDownloading)
                {
                    return;
                }
                //Already playing this audio as preview -> toggle
                if (CrossMediaManager.Current.MediaQueue.Current?.Url == bonusViewModel.Bonus.PrelistenUrl)
                {
                    await audioService.PlayPause();

                    return;
                }
                // A different bonus stops the current audio first; its URL must then answer a HEAD
                // request before it is played as a preview. Any exception ends the call without a
                // message.
                await audioService.Stop();

                if (!await CheckUrl(bonusViewModel.Bonus.PrelistenUrl))
                {
                    return;
                }
                await audioService.PlayAsPreview(bonusViewModel.Bonus.PrelistenUrl);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns false for an empty URL without sending a request; otherwise the result of the
        /// platform stream service's HEAD request decides.
        /// </summary>
        private async Task<bool> CheckUrl(string url)
        {
            var result = false;
            if (!string.IsNullOrEmpty(url))
            {
                result = await DependencyService.Get<IDownloadStream>().HeadRequest(url);
            }

            return result;
        }

        /// <summary>
        /// Check if someone is playing audio and make sure that the bonus preview is toggled accordingly
        /// </summary>
        public void UpdatePlayingState()
        {
            // Playing and buffering both count as playing. In this branch flags are only set to
            // true, on rows whose prelisten URL equals the player's current URL; all rows are
            // cleared together once the player leaves those states.
            if (CrossMediaManager.Current.Status == MediaPlayerStatus.Playing || CrossMediaManager.Current.Status == MediaPlayerStatus.Buffering)
            {
                var source = CrossMediaManager.Current.MediaQueue.Current?.Url;
                for (var i = 0; i < Product.Bonuses.Count; i++)
                {
                    if (product.Bonuses[i].Bonus.PrelistenUrl == source)
                    {
                        product.Bonuses[i].IsPlaying = true;
                    }
                }
            }
            else
            {
                for (var i = 0; i < Product.Bonuses.Count; i++)
                {
                    product.Bonuses[i].IsPlaying = false;
                }
            }
        }

        /// <summary>
        /// Called when the download failed
        /// </summary>
        private async void DownloadFailed(Bonus bonus, DownloadError error)
        {
            // Both busy flags drop at once, so the page accepts a new download.
            IsBusy = false;
            IsDownloading = false;
            // Queued behind the progress reports, which run on the main thread, so the bar is
            // reset after the last of them.
            Device.BeginInvokeOnMainThread(() =>
            {
                var b = Product.Bonuses.Where(w => w.Bonus.BonusId == bonus.BonusId).FirstOrDefault();
                if (b != null)
                {
                    b.IsDownloading = false;
                    b.DownloadProgress = 0;
                }
            });
            // Status 0 shows the body sent with the error, 403 and 423 each have a fixed text, and
            // any other code or a missing error shows a general message.
            if (error != null)
            {
                switch ((int)error.StatusCode)
                {
                    case 0:
                        ShowDialog(error.Body, null, "OK");
                        break;
                    case 403:
                        ShowDialog("Sie haben die maximale Anzahl an Downloads erreicht.", null, "OK");
                        break;
                    case 423:
                        ShowDialog("Sie haben alle 3 Downloads für diesen Song aufgebraucht.", null, "OK");
                        break;
                    default:
                        ShowDialog("Beim herunterladen ist ein Fehler aufgetreten.", null, "OK");
                        break;
                }
            }
            else
            {
                ShowDialog("Beim herunterladen ist ein Fehler aufgetreten.", null, "OK");
            }
            // The failed attempt is reported to the API with false as the success flag, after the
            // dialog has been requested.
            await apiService.SendComplete(serial, code, bonus.BonusId, false, itemData);
        }

        /// <summary>
        /// Called when a file was successfully downloaded
        /// </summary>
        private async void DownloadCompleted(Bonus bonus, int bonusesLeft)
        {
            IsBusy = false;
            // The count is derived from what the service says is left: with a maximum of 5 and 2
            // left, BonusCount becomes 3 and the text reads "3/5".
            product.Product.BonusCount = product.Product.BonusMaxCount - bonusesLeft;
            UpdateRemainingBonusesText();
            // Recording the id keeps the row marked as downloaded when a search rebuilds the list.
            availableAudioIds.Add(bonus.BonusId);

            var b = Product.Bonuses.Where(w => w.Bonus.BonusId == bonus.BonusId).FirstOrDefault();
            if (b != null)
            {
                b.IsDownloaded = true;
                b.DownloadProgress = 0;
            }

            // The stored file is named by bonus id plus ".mp3"; the same name is used to play it
            // below.
            var filename = bonus.BonusId + ".mp3";
            var path = DependencyService.Get<IPathService>().GetAudioFilePath(filename);

            // Success is reported before the dialog opens.
            await apiService.SendComplete(serial, code, bonus.BonusId, true, itemData);

            // The completion source lets the method wait until the user closes the success dialog
            // before any navigation happens.
            var tcs = new TaskCompletionSource<bool>();
            var dialog = new DownloadSuccessfulDialog(path);
            dialog.DialogClosed += () =>
            {
                tcs.TrySetResult(true);
            };
            ShowDialog(dialog);

            await tcs.Task;

            // Once every bonus is used, the app switches to the music library, marks the first
            // bottom bar button, plays the new file as a one-track playlist and opens the full
            // player.
            if (product.Product.BonusCount >= product.Product.BonusMaxCount)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.Current.SetView(new MusicLibraryView());
                    if (NavigationService.Current.GetBottomAppBar() is BotNavBar bar)
                    {
                        bar.SetActiveButton(0);
                    }

                    var info = new AudioFileInfo { FileName = filename };
                    await audioService.PlayFromPlaylist(info, new List<AudioFileInfo> { info });
                    await NavigationService.Current.PushModalAsync(new MaxiPlayerModal());
                });
            }
        }

        private void DownloadProgressChanged(Bonus bonus, double progress, bool isDone)
        {
            // Each progress report clears the busy flag set by DownloadBonus; rows not in the
            // current list, e.g. filtered away by a search, get no updates.
            IsBusy = false;
            BonusViewModel bonusvm = Product.Bonuses.Where(w => w.Bonus.BonusId == bonus.BonusId).FirstOrDefault();
            if (bonusvm == null)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                bonusvm.IsDownloading = true;
                // The service reports percent, scaled here to 0..1, so 45 becomes 0.45. A done
                // report clears both the row's and the page's download flag, which lets the next
                // download start.
                bonusvm.DownloadProgress = progress * 0.01;
                if (isDone)
                {
                    bonusvm.IsDownloading = false;
                    IsDownloading = false;
                }
            });

        }

        public ProductViewModel Product
        {
            get { return product; }
            set { Set(ref product, value); }
        }
        public String RemainingBonuses
        {
            get { return remainingBonuses; }
            set { Set(ref remainingBonuses, value); }
        }

        public BonusViewModel CurrentPreview
        {
            get { return currentPreview; }
            set { Set(ref currentPreview, value); }
        }

        /// <summary>
        /// Set while a download runs; DownloadBonus and PlayPreview both refuse to act while it is
        /// true.
        /// </summary>
        public bool IsDownloading
        {
            get { return isDownloading; }
            set { Set(ref isDownloading, value); }
        }

        private void MediaManager_MediaFileChanged(object sender, Plugin.MediaManager.Abstractions.EventArguments.MediaFileChangedEventArgs e)
        {
            UpdatePlayingState();
            // Once the player holds something other than a preview, no row is treated as the
            // current preview.
            if (!audioService.IsPreview)
            {
                CurrentPreview = null;
            }
        }

        private void MediaManager_StatusChanged(object sender, Plugin.MediaManager.Abstractions.EventArguments.StatusChangedEventArgs e)
        {
            UpdatePlayingState();
        }

        private void MediaManager_PlayingChanged(object sender, Plugin.MediaManager.Abstractions.EventArguments.PlayingChangedEventArgs e)
        {
            // Only previews drive row progress; the current preview row is looked up again by URL
            // whenever the player's URL differs from its prelisten URL.
            if (audioService.IsPreview)
            {
                var path = CrossMediaManager.Current.MediaQueue.Current?.Url;
                if (CurrentPreview?.Bonus.PrelistenUrl != path)
                {
                    CurrentPreview = Product.Bonuses.Where(w => w.Bonus.PrelistenUrl == path).FirstOrDefault();
                }

                if (CurrentPreview != null)
                {
                    // IOS Bug. Progress is from 0 to 1
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        CurrentPreview.AudioProgress = e.Progress;
                    }
                    else
                    {
                        // On other platforms the value arrives as percent and is scaled, so 50
                        // becomes 0.5.
                        CurrentPreview.AudioProgress = e.Progress * 0.01;
                    }
                }
            }
        }
    }
}
