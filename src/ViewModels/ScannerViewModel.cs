/*
 * Drives code scanning. Validate checks a backside code with the API, and on success stores its
 * code, its serial and the campaign image URL in settings. Load then registers an item code using
 * those stored values rather than its backsideCode argument, so a saving Validate must come first.
 * Load acts on the first bonus whose media type is news or wallpaper; otherwise it opens the audio
 * bonus view with the product and both codes. IsBusy is set while the API calls run.
 */
using System;
using System.Threading.Tasks;
using ObnoLin.Controls;
using ObnoLin.Services;
using ObnoLin.Services.ApiService;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.NewsService;
using ObnoLin.Views;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ObnoLin.ViewModels
{
    public class ScannerViewModel : BaseViewModel
    {
        private readonly IApiService apiService;
        private readonly ISettingsService settingsService;

        public Action<string> NewsUnlocked;

        public ScannerViewModel(IApiService apiService, ISettingsService settingsService)
        {
            this.apiService = apiService;
            this.settingsService = settingsService;
        }

        public async Task<bool> Validate(QRCode backsideCode, bool saveIfSuccess = true)
        {
            // Only Code is checked for blanks; Data is sent as it is.
            if (string.IsNullOrWhiteSpace(backsideCode.Code)) return false;

            IsBusy = true;

            // Item1 is the success flag and Item2 the campaign image URL that is saved on success.
            var response = await this.apiService.Validate(backsideCode.Data, backsideCode.Code);

            if (response.Item1 && saveIfSuccess)
            {
                this.settingsService.LastValidCode = backsideCode.Code;
                this.settingsService.LastValidSerial = backsideCode.Data;
                this.settingsService.CurrentCampaignImageUrl = response.Item2;
            }

            IsBusy = false;

            return response.Item1;
        }

        public void ShowDialog(string message, Action action = null)
        {
            // Marshals the inherited dialog call onto the main thread, so this can be called from
            // any thread.
            Device.BeginInvokeOnMainThread(() => { base.ShowDialog(message, action); });
        }

        public async Task<bool> Load(QRCode backsideCode, QRCode itemCode)
        {
            this.BusyText = "";

            if (backsideCode == null || itemCode == null) return false;
            // Both codes must carry the expected types and the backside code must be non-empty,
            // even though the call below uses the stored settings.
            if (backsideCode.Type != CodeType.Backside || itemCode.Type != CodeType.Item || string.IsNullOrEmpty(backsideCode.Code)) return false;

            IsBusy = true;

            // The stored serial and code are empty strings if no successful Validate has saved
            // them.
            var result = await apiService.RegisterCode(this.settingsService.LastValidSerial, this.settingsService.LastValidCode, itemCode.Data);

            if (result != null)
            {
                this.settingsService.CurrentCampaignImageUrl = result.ImageUrl;
            }

            if (result == null)
            {
                IsBusy = false;
                return false;
            }

            // Only the first news or wallpaper bonus is handled because each branch returns.
            // Example: with bonuses [audio, wallpaper, news] the wallpaper is unlocked and the
            // news is skipped.
            foreach (var bonus in result.Bonuses)
            {
                if (bonus.MediaType == "news")
                {
                    await UnlockNews(bonus);
                    IsBusy = false;
                    return true;
                }

                if (bonus.MediaType == "wallpaper")
                {
                    await UnlockWallpaper(bonus);
                    IsBusy = false;
                    return true;
                }
            }

            if (result != null)
            {
                // Reached only when no bonus is news or wallpaper; the view receives the product
                // and both codes as one tuple.
                await NavigationService.Current.PushView(new AudioBonusView(),
                    new Tuple<Models.Product, QRCode, QRCode>(result, backsideCode, itemCode));
                IsBusy = false;
                return true;
            }

            return false;
        }

        private async Task UnlockNews(Models.Bonus b)
        {
            var feedName = b.Title;

            int feedId;
            // BonusId must parse as an int; otherwise nothing is unlocked and NewsUnlocked is not
            // raised, yet Load still returns true.
            if (int.TryParse(b.BonusId, out feedId))
            {
                // The news service is resolved from the container at call time rather than
                // injected through the constructor.
                var newsService = SimpleIoc.Default.GetInstance<INewsService>();
                newsService.UnlockNewsFeed(feedName, feedId);

                NewsUnlocked?.Invoke(feedName);
            }
        }

        private async Task UnlockWallpaper(Models.Bonus b)
        {
            ShowDialog(new WallpaperDialog(b.ImageUrl, this));
        }
    }
}
