/*
 * Lists the news genres a user may read and loads a genre's feed one page at a time. Unlocking
 * records a genre name with a feed id in the settings service. Loading looks the name up in that
 * record first and falls back to the Genre enum, so the enum's genres can be loaded without
 * unlocking. Each page is one GraphQL POST to the news API. Any failure, including an unknown
 * genre, an unsuccessful response or an unexpected response shape, returns null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObnoLin.Common;
using ObnoLin.Models;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.WebService;

namespace ObnoLin.Services.NewsService
{
    /// <summary>
    /// Each value is the feed id that LoadNewsFeed sends when its name is not in the unlocked
    /// dictionary. All is 0.
    /// </summary>
    public enum Genre
    {
        All = 0,
        Schlager = 1390,
        Rock = 1333,
        Pop = 1316,
        SingerSongwriter = 1381,
        Klassik = 1403,
        Jazz = 1415,
        Urban = 1359
    }

    public interface INewsService
    {
        List<string> GetUnlockedGenres();

        Task<NewsResponse<T>> LoadNewsFeed<T>(string genre, int count, string lastId);

        void UnlockNewsFeed(string genreName, int id);
    }

    /// <summary>
    /// "Pop" is free and always first; the feeds a door unlocked follow in the order they were
    /// unlocked. Feeds are read from the news API with a GraphQL query, a page at a time.
    /// </summary>
    public class NewsService : INewsService
    {
        const string FreeGenre = "Pop";

        /// <summary>
        /// Takes the variables feed, first and after, and asks for paging info and each news node.
        /// </summary>
        const string NewsQuery =
            "query News($feed: Int!, $first: Int!, $after: String) { news(feed: $feed, first: $first, after: $after) { " +
            "pageInfo { hasNextPage endCursor } nodes { id idRaw headline date text artists { name } images { imageUrl thumbnailUrl } } } }";

        readonly IWebService webService;
        readonly ISettingsService settingsService;

        public NewsService(IWebService webService, ISettingsService settingsService)
        {
            this.webService = webService;
            this.settingsService = settingsService;
        }

        /// <summary>
        /// With no unlocked feeds the result is just ["Pop"]. An unlocked "Pop" is filtered out, so
        /// it never appears twice.
        /// </summary>
        public List<string> GetUnlockedGenres()
        {
            var genres = new List<string> { FreeGenre };
            var unlocked = settingsService.UnlockedFeeds;
            if (unlocked != null)
            {
                genres.AddRange(unlocked.Keys.Where(g => g != FreeGenre));
            }
            return genres;
        }

        /// <summary>
        /// Unlocking a name again replaces its earlier id.
        /// </summary>
        public void UnlockNewsFeed(string genreName, int id)
        {
            var feeds = settingsService.UnlockedFeeds ?? new Dictionary<string, int>();
            feeds[genreName] = id;
            // The dictionary is stored only when it is assigned back.
            settingsService.UnlockedFeeds = feeds;
        }

        public async Task<NewsResponse<T>> LoadNewsFeed<T>(string genre, int count, string lastId)
        {
            int feed;
            var unlocked = settingsService.UnlockedFeeds;
            // An unlocked id takes priority over the enum value for the same name.
            if (unlocked == null || !unlocked.TryGetValue(genre, out feed))
            {
                Genre known;
                // Enum.TryParse is case-sensitive here. "Rock" gives 1333, "rock" or "Metal"
                // returns null, and a numeric string such as "42" is accepted as feed 42.
                if (!Enum.TryParse(genre, out known))
                    return null;
                feed = (int)known;
            }

            // A null lastId is serialized as after: null, which asks for the first page. The
            // returned EndCursor is passed back as lastId for the next page.
            var request = JsonConvert.SerializeObject(new
            {
                query = NewsQuery,
                variables = new { feed, first = count, after = lastId }
            });

            try
            {
                var response = await webService.PostAsync(Constants.NewsAPI, new StringContent(request, Encoding.UTF8, "application/json"));
                if (response == null || !response.IsSuccessStatusCode)
                    return null;

                // A response without data.news throws, and the catch below turns that into null.
                var news = JObject.Parse(response.Body)["data"]["news"];
                return new NewsResponse<T>
                {
                    HasNextPage = (bool)news["pageInfo"]["hasNextPage"],
                    EndCursor = (string)news["pageInfo"]["endCursor"],
                    Results = news["nodes"].ToObject<List<T>>()
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
