/*
 * Checks a song door's page on the phone: previews, the server's search, downloads and their
 * limits. AtDoor scans the backside KAL-1001 with the code 4711 and then the given door. T01
 * allows two downloads and T02 allows one, as the counters 0/2 and 0/1 show. One test builds its
 * own AudioBonusViewModel over BrokenDownloads to make a transfer fail, reusing the settings and
 * audio services registered in SimpleIoc.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using ObnoLin.Models;
using ObnoLin.Services.ApiService;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Services.AudioService;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.WebService;
using ObnoLin.ViewModels;
using ObnoLin.Views;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Xunit;

namespace ObnoLin.Tests
{
    public class SongTests
    {
        static AppRun AtDoor(string door)
        {
            var run = new AppRun();
            run.Do("tap SCANNEN");
            run.Scan("qr/KAL-1001");
            run.Do("type 4711");
            run.Scan("item/" + door);
            run.See("Türchen");
            return run;
        }

        [Fact]
        public void A_preview_plays_and_pauses_and_stops_when_the_page_is_left()
        {
            using (var run = AtDoor("T01"))
            {
                // The command taps the play icon on that song's row. The preview plays from the
                // song id's preview file, here 102-preview.mp3, rather than the full song.
                run.Do("tap ico_playbutton Kerzenschein");
                // RunUntil keeps the phone running until the player reports Playing or five
                // seconds pass.
                Assert.True(run.Phone.RunUntil(() => CrossMediaManager.Current.Status == MediaPlayerStatus.Playing, System.TimeSpan.FromSeconds(5)));
                Assert.EndsWith("files/102-preview.mp3", CrossMediaManager.Current.MediaQueue.Current.Url);
                run.See("ico_pause_list_1");
                run.Do("tap ico_pause_list_1");
                Assert.Equal(MediaPlayerStatus.Paused, CrossMediaManager.Current.Status);
                // Leaving the page must stop the preview, not just leave it paused.
                run.Do("back");
                run.See("(camera)");
                Assert.Equal(MediaPlayerStatus.Stopped, CrossMediaManager.Current.Status);
            }
        }

        [Fact]
        public void Search_lists_what_the_server_found_and_empty_brings_back_the_door()
        {
            using (var run = AtDoor("T01"))
            {
                // Typed text searches on the server and hides the door's own list. Typing an empty
                // text brings that list back.
                run.Do("type stern");
                run.See("Sternenstaub");
                Assert.DoesNotContain("Kerzenschein", run.Screen);
                run.Do("type ");
                run.See("Kerzenschein");
            }
        }

        [Fact]
        public void A_download_is_saved_read_into_the_library_and_counted()
        {
            using (var run = AtDoor("T01"))
            {
                run.Do("tap ico_download_button_music Schneeflockenwalzer");
                run.See("war erfolgreich");
                Assert.Contains("Schneeflockenwalzer", run.Screen);
                // The counter goes from 0/2 to 1/2, and the file is saved under Songs as the song
                // id with .mp3.
                run.See("1/2");
                Assert.True(File.Exists(Path.Combine(run.DataFolder, "Songs", "101.mp3")));
                Assert.Contains("ico_check", run.Screen);
                run.Do("tap NEWS");
                run.See("MUSIK");

                // After a restart the library section is shown, so the downloaded song was kept in
                // the app's data.
                run.Restart();
                run.See("MEINE TITEL");
            }
        }

        [Fact]
        public void After_the_last_allowed_download_the_song_plays_in_the_full_player()
        {
            using (var run = AtDoor("T02"))
            {
                run.See("0/1");
                run.Do("tap ico_download_button_music Sternenstaub");
                // With the last allowed download done, the full player opens with the song
                // playing, shown as title - artist. Up to 15 seconds are allowed for this.
                run.See("Sternenstaub - Mira Stern", 15);
                Assert.Equal(MediaPlayerStatus.Playing, CrossMediaManager.Current.Status);
                run.Do("back");
                run.See("MEINE TITEL");
                Assert.DoesNotContain("(dim)", run.Line("] MUSIK"));
            }
        }

        /// <summary>Grants every download, whose transfer then breaks off after a first progress report.</summary>
        class BrokenDownloads : IWebService, IDownloadWithProgress
        {
            /// <summary>
            /// Started counts StartDownload calls, so the retry can be observed.
            /// </summary>
            public int Started;
            public event ProgressChangedHandler ProgressChanged;
            public event Services.WebService.DownloadCompletedHandler DownloadCompleted;
            public event System.Action DownloadFailed;

            public Task<HttpResponse> GetAsync(string url, Dictionary<string, string> headers = null, CancellationToken? ct = null) =>
                Task.FromResult(new HttpResponse(HttpStatusCode.OK, true, "{\"bonusesLeft\":1,\"downloadsLeft\":3,\"downloadUrl\":\"" + url + "\"}"));

            public Task<HttpResponse> PostAsync(string url, HttpContent postContent, Dictionary<string, string> headers = null, CancellationToken? ct = null) => GetAsync(url);

            public IDownloadWithProgress CreateFileDownloadTask(string url, string filePath) => this;

            /// <summary>
            /// With no await inside, both events are raised during the call, before the returned
            /// task completes.
            /// </summary>
            public async Task StartDownload()
            {
                Started++;
                ProgressChanged?.Invoke(1000, 400, 40);
                DownloadFailed?.Invoke();
            }

            public void Dispose() { }
        }

        [Fact]
        public void A_download_that_breaks_off_is_reset_and_can_be_tried_again()
        {
            using (var run = AtDoor("T01"))
            {
                run.See("Türchen 1: Winterhits");
                var web = new BrokenDownloads();
                var api = new ApiService(web);
                // This view model shares the app's settings and audio service but downloads
                // through BrokenDownloads. It loads the product that the app's page already shows.
                var songs = new AudioBonusViewModel(new AudioFileService(api, SimpleIoc.Default.GetInstance<ISettingsService>()), SimpleIoc.Default.GetInstance<IAudioService>(), api);
                var load = songs.Load(App.ViewModelLocator.AudioBonusViewModel.Product.Product, new QRCode("KAL-1001", "4711"), new QRCode(AppRun.BaseUrl + "item/T01"));
                Assert.True(run.Phone.RunUntil(() => load.IsCompleted, System.TimeSpan.FromSeconds(5)));
                var song = songs.Product.Bonuses[0];

                songs.DownloadBonus(song);
                run.See("Beim herunterladen ist ein Fehler aufgetreten.");
                // The failure must reset the song even though progress was reported, so the next
                // attempt starts from scratch.
                Assert.False(song.IsDownloading);
                Assert.Equal(0, song.DownloadProgress);

                songs.DownloadBonus(song);
                // A second start shows that the failed download does not block a retry.
                Assert.True(run.Phone.RunUntil(() => web.Started == 2, System.TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public void No_more_downloads_than_the_door_allows()
        {
            using (var run = AtDoor("T01"))
            {
                run.Do("tap ico_download_button_music Schneeflockenwalzer");
                run.See("war erfolgreich");
                // Gone waits for the message to disappear so the counter can be read.
                run.Gone("war erfolgreich");
                Assert.Contains("1/2", run.Screen);
                run.Do("type Nordwind");
                run.See("Nordwind");
                run.Do("tap ico_download_button_music Nordwind");
                run.See("Nordwind - Die Nordlichter", 15);
                run.Do("back");
                run.Do("tap SCANNEN");
                run.Scan("item/T01");
                // Back on the door, both downloads are used up. The counter reads 2/2, the search
                // is gone, and a further download is refused with the limit message.
                run.See("2/2");
                Assert.DoesNotContain("Suche", run.Screen);
                run.Do("tap ico_download_button_music Frost und Feuer");
                run.See("Sie haben die maximale Anzahl an Downloads erreicht.", 15);
            }
        }
    }
}
