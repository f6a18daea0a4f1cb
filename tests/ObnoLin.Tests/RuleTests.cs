/*
 * Checks app rules without the phone or a server: how QRCode reads scanned text, how ApiService
 * answers refused or exhausted requests, which codes ScannerViewModel turns away, and how
 * NewsService orders genres and builds its feed request. FixedWeb answers each request with one
 * set status and body and records what was sent, so a test can check both the result and the
 * request. MemorySettings keeps the settings in plain properties for NewsService.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObnoLin.Models;
using ObnoLin.Services.ApiService;
using ObnoLin.Services.NewsService;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.WebService;
using ObnoLin.ViewModels;
using ObnoLin.Views;
using Xunit;

namespace ObnoLin.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// The link path decides the type. qr gives Backside and item gives Item, while any other
        /// path gives Unknown but still keeps the last segment as data. Text that is no link gives
        /// no data at all.
        /// </summary>
        [Theory]
        [InlineData("https://app.example/qr/KAL-1", CodeType.Backside, "KAL-1")]
        [InlineData("https://app.example/item/T01", CodeType.Item, "T01")]
        [InlineData("https://app.example/other/T01", CodeType.Unknown, "T01")]
        [InlineData("no link", CodeType.Unknown, null)]
        public void A_qr_code_reads_both_link_forms_and_nothing_else(string text, CodeType type, string data)
        {
            var code = new QRCode(text);
            Assert.Equal(type, code.Type);
            Assert.Equal(data, code.Data);
        }

        /// <summary>Answers every request with one status and body, and counts the calls.</summary>
        class FixedWeb : IWebService
        {
            readonly HttpStatusCode status;
            readonly string body;
            /// <summary>
            /// Calls counts every GetAsync, including those made through PostAsync. LastPost keeps
            /// the last posted body so a test can inspect the request.
            /// </summary>
            public int Calls;
            public string LastPost;

            public FixedWeb(HttpStatusCode status, string body)
            {
                this.status = status;
                this.body = body;
            }

            public Task<HttpResponse> GetAsync(string url, Dictionary<string, string> headers = null, CancellationToken? ct = null)
            {
                Calls++;
                // Success is any status below 300, e.g. 200 counts as a success and 403 does not.
                return Task.FromResult(new HttpResponse(status, (int)status < 300, body));
            }

            public async Task<HttpResponse> PostAsync(string url, HttpContent postContent, Dictionary<string, string> headers = null, CancellationToken? ct = null)
            {
                LastPost = await postContent.ReadAsStringAsync();
                // Reading the content first keeps the body for LastPost. The answer then comes
                // from GetAsync, so each post counts as one call.
                return await GetAsync(url);
            }

            public IDownloadWithProgress CreateFileDownloadTask(string url, string filePath) => null;
        }

        [Fact]
        public void The_api_gives_null_or_false_when_the_server_refuses()
        {
            var api = new ApiService(new FixedWeb(HttpStatusCode.Forbidden, "forbidden"));
            Assert.Null(api.RegisterCode("KAL-1", "1", "T01").Result);
            Assert.False(api.Validate("KAL-1", "1").Result.Item1);
            Assert.False(api.SendComplete("KAL-1", "1", "101", true, "T01").Result);
            DownloadError error = null;
            // The callback is what sets error. If it were never called, error would stay null and
            // reading StatusCode would fail the test.
            Assert.Null(api.DownloadAudioFile("KAL-1", "1", "101", "T01", e => error = e).Result);
            Assert.Equal(HttpStatusCode.Forbidden, error.StatusCode);
        }

        [Fact]
        public void No_downloads_left_is_a_message_not_a_download()
        {
            // A 200 answer with downloadsLeft 0 still yields a result, but that result carries no
            // download and holds a message instead.
            var api = new ApiService(new FixedWeb(HttpStatusCode.OK, "{\"bonusesLeft\":1,\"downloadsLeft\":0,\"downloadUrl\":\"x\"}"));
            var result = api.DownloadAudioFile("KAL-1", "1", "101", "T01").Result;
            Assert.Null(result.Download);
            Assert.Equal("Sie haben alle 3 Downloads für diesen Song aufgebraucht.", result.ErrorMessage);
        }

        [Fact]
        public void Swapped_or_codeless_scans_are_refused_before_any_call()
        {
            var web = new FixedWeb(HttpStatusCode.OK, "{}");
            var scanner = new ScannerViewModel(new ApiService(web), null);
            // The two-string form builds a backside code from a serial and a code.
            var back = new QRCode("KAL-1", "4711");
            var door = new QRCode("https://app.example/item/T01");
            Assert.False(scanner.Load(door, back).Result);
            Assert.False(scanner.Load(new QRCode("KAL-1", ""), door).Result);
            Assert.False(scanner.Validate(new QRCode("KAL-1", " ")).Result);
            // No call was made, so all three refusals come from checks on the codes alone: door
            // and backside swapped, an empty code, and a blank code.
            Assert.Equal(0, web.Calls);
        }

        /// <summary>Settings kept in memory, as the phone's properties would keep them.</summary>
        class MemorySettings : ISettingsService
        {
            public List<Services.AudioFileService.AudioFileInfo> AudioFiles { get; set; }
            public string UnlockedNewsGenreHash { get; set; }
            public string CurrentCampaignImageUrl { get; set; }
            public string LastValidSerial { get; set; }
            public string LastValidCode { get; set; }
            public Dictionary<string, int> UnlockedFeeds { get; set; }
        }

        [Fact]
        public void Feeds_are_pop_first_then_in_unlock_order_and_load_by_their_id()
        {
            var web = new FixedWeb(HttpStatusCode.OK, "{\"data\":{\"news\":{\"pageInfo\":{\"hasNextPage\":true,\"endCursor\":\"r-2\"},\"nodes\":[{\"id\":\"r-1\",\"headline\":\"H\"}]}}}");
            var news = new NewsService(web, new MemorySettings());
            // Pop comes first even though it was never unlocked. The other genres follow in unlock
            // order, each with the feed id given here.
            news.UnlockNewsFeed("Rock", 1333);
            news.UnlockNewsFeed("Jazz", 99);
            Assert.Equal(new[] { "Pop", "Rock", "Jazz" }, news.GetUnlockedGenres());

            var page = news.LoadNewsFeed<NewsItem>("Jazz", 20, "r-0").Result;
            // The posted query carries the feed id stored for Jazz and the cursor passed in, and
            // the page mirrors the fixed body.
            Assert.Contains("\"feed\":99", web.LastPost);
            Assert.Contains("\"after\":\"r-0\"", web.LastPost);
            Assert.True(page.HasNextPage);
            Assert.Equal("r-2", page.EndCursor);
            Assert.Equal("H", Assert.Single(page.Results).Headline);

            Assert.NotNull(news.LoadNewsFeed<NewsItem>("Klassik", 20, "").Result);
            // Klassik was never unlocked, yet it is loaded with feed 1403. A genre with no id and
            // a server error both give null.
            Assert.Contains("\"feed\":1403", web.LastPost);
            Assert.Null(news.LoadNewsFeed<NewsItem>("Unknown", 20, "").Result);
            Assert.Null(new NewsService(new FixedWeb(HttpStatusCode.InternalServerError, "oops"), new MemorySettings()).LoadNewsFeed<NewsItem>("Pop", 20, "").Result);
        }
    }
}
