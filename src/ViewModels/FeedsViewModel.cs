/*
 * Loads a paged news feed for one genre at a time into Entries for binding. LoadGenre, Load and
 * LoadMoreCommand all go through LoadInternal. It checks connectivity, returns early while a load
 * is running, and then either continues the current genre from the saved cursor or clears the list
 * for a new genre. Each request asks the news service for 20 items and keeps HasNextPage and
 * EndCursor for the next call. NewsItem, NewsImage and NewsArtist are the JSON shapes
 * Newtonsoft.Json maps the service results onto.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ObnoLin.Models;
using ObnoLin.Services.NewsService;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.WebService;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

namespace ObnoLin.ViewModels
{
    public class NewsItem
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string ID { get; set; }

        [Newtonsoft.Json.JsonProperty("idRaw")]
        public int RawId { get; set; }

        [Newtonsoft.Json.JsonProperty("headline")]
        public string Headline { get; set; }

        [Newtonsoft.Json.JsonProperty("date")]
        public DateTime Date { get; set; }

        [Newtonsoft.Json.JsonProperty("text")]
        public string Text { get; set; }

        [Newtonsoft.Json.JsonProperty("artists")]
        public NewsArtist[] Artists { get; set; }

        [Newtonsoft.Json.JsonProperty("images")]
        public NewsImage[] Images { get; set; }
    }

    public class NewsImage
    {
        [Newtonsoft.Json.JsonProperty("imageUrl")]
        public string Url { get; set; }

        [Newtonsoft.Json.JsonProperty("thumbnailUrl")]
        public string ThumbnailUrl { get; set; }
    }

    public class NewsArtist
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
    }

    public class FeedsViewModel : BaseViewModel
    {
        private Uri headerImageUri;
        private bool headerImageVisible;
        private IWebService webService;
        private INewsService newsService;
        private ISettingsService settingsService;
        private string currentGenre;
        /// <summary>
        /// EndCursor of the last loaded page; it is reused only when the same genre is loaded again
        /// while Entries is not empty.
        /// </summary>
        private string pageCursor;
        private bool canLoadMore;

        private const int newsCount = 20;

        public Uri HeaderImageUri
        {
            get { return headerImageUri; }
            set
            {
                HeaderImageVisible = value != null;
                Set(ref headerImageUri, value);
            }
        }

        public bool HeaderImageVisible
        {
            get { return headerImageVisible; }
            set { Set(ref headerImageVisible, value); }
        }

        /// <summary>
        /// Read-only for bindings; LoadInternal is the only place that changes it.
        /// </summary>
        public string CurrentGenre { get { return currentGenre; } }

        public bool CanLoadMore
        {
            get { return canLoadMore; }
            set { Set(ref canLoadMore, value); }
        }

        public RelayCommand LoadMoreCommand { get; set; }

        public ObservableCollection<FeedEntry> Entries { get; set; } = new ObservableCollection<FeedEntry>();

        public FeedsViewModel(IWebService webService, INewsService newsService, ISettingsService settingsService)
        {
            this.webService = webService;
            this.newsService = newsService;
            this.settingsService = settingsService;
            LoadMoreCommand = new RelayCommand(LoadMore);
        }

        public async Task LoadGenre(string genre)
        {
            await LoadInternal(genre, $"Loading {genre}...");
        }

        public async Task Load()
        {
            // Starts with the first entry of the unlocked genres.
            await LoadGenre(newsService.GetUnlockedGenres()[0]);
        }

        /// <summary>
        /// Declared async void so it fits the Action signature RelayCommand expects.
        /// </summary>
        private async void LoadMore()
        {
            await LoadInternal(currentGenre, "Loading more...");
        }

        public void UpdateHeaderImage()
        {
            if (!string.IsNullOrEmpty(settingsService.CurrentCampaignImageUrl))
            {
                // The Uri is replaced only when the URL differs, so an unchanged header image is
                // not reassigned; the HeaderImageUri setter also updates HeaderImageVisible.
                if (HeaderImageUri == null || HeaderImageUri.AbsoluteUri != settingsService.CurrentCampaignImageUrl)
                {
                    HeaderImageUri = new Uri(settingsService.CurrentCampaignImageUrl);
                }
            }
        }

        private async Task LoadInternal(string genre, string busyText)
        {
            CheckNetwork();
            if (NoInternet)
            {
                ShowNoInternetDialog();
                return;
            }

            // A second call while a load is in flight returns with no effect, so repeated
            // load-more taps do not request the same page twice.
            if (IsBusy) {
                return;
            }

            UpdateHeaderImage();
            BusyText = busyText;
            IsBusy = true;
            // Disabled during the request so load-more cannot start again; it is re-enabled only
            // from the response's HasNextPage.
            CanLoadMore = false;
            string cursor = string.Empty;
            // Example: the first load of genre A with an empty Entries sends an empty cursor.
            // After that page stores pageCursor, LoadMore for A sends that cursor and appends.
            // Switching to B clears Entries and sends an empty cursor again.
            if (genre == currentGenre && Entries.Count > 0)
            {
                cursor = pageCursor;
            }

            if (genre != currentGenre)
            {
                Entries.Clear();
            }
            currentGenre = genre;
            var newsResponse = await newsService.LoadNewsFeed<NewsItem>(genre, newsCount, cursor);
            // On a null response, CanLoadMore stays false and pageCursor keeps its previous value.
            if (newsResponse != null) 
            {
                CanLoadMore = newsResponse.HasNextPage; 
                pageCursor = newsResponse.EndCursor;
                foreach (var n in newsResponse.Results)
                {
                    // Items without images are skipped, so a page can add fewer than 20 entries;
                    // Images must not be null here, or Length throws.
                    if (n.Images.Length > 0)
                    {
                        Entries.Add(new FeedEntry(n));
                    }
                }
            }

            // Clearing IsBusy lets the next LoadInternal call past the busy guard.
            IsBusy = false;
        }
    }
}
