using System.Collections.Generic;
using System.Threading.Tasks;
using ObnoLin.Models;
using ObnoLin.Services.WebService;

namespace ObnoLin.Services.NewsService
{
    /// <summary>
    /// The numbers are ids used for the news feed and must stay as they are; All is 0.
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

        /// <summary>
        /// lastId pages the feed: items are loaded after that id, count at a time.
        /// </summary>
        Task<NewsResponse<T>> LoadNewsFeed<T>(string genre, int count, string lastId);

        /// <summary>
        /// Records that genreName is unlocked under the numeric id.
        /// </summary>
        void UnlockNewsFeed(string genreName, int id);
    }
}
