/*
 * Checks the music library screens on the phone. WithSongs fetches three song files from the run's
 * server, writes each where the app keeps audio files, records it in the audio file database, and
 * then restarts the app so the library is read on a fresh start. Each test drives the screen with
 * text commands such as tap, type and back, and checks the screen text through See, Gone, Line and
 * Screen. Disposing the run stops the server and fails the test if the phone recorded crashes.
 */
using System.IO;
using System.Net.Http;
using ObnoLin.Services.AudioFileService;
using Xunit;

namespace ObnoLin.Tests
{
    public class LibraryTests
    {
        /// <summary>Three songs from the server, added as the app adds a download, then the next start.</summary>
        static AppRun WithSongs()
        {
            // The run comes first because its constructor points XDG_DATA_HOME at a new folder and
            // starts the server. That way the files and records below land in this run's data, and
            // the downloads get an answer.
            var run = new AppRun();
            var songs = new[]
            {
                new AudioFileInfo { BonusId = "101", Title = "Schneeflockenwalzer", Artist = "Die Nordlichter", Album = "Winterzeit", Genre = "Pop" },
                new AudioFileInfo { BonusId = "102", Title = "Kerzenschein", Artist = "Lena Sommer", Album = "Winterzeit", Genre = "Pop" },
                new AudioFileInfo { BonusId = "106", Title = "Nordwind", Artist = "Die Nordlichter", Album = "Himmelwärts", Genre = "Folk" },
            };
            using (var http = new HttpClient())
            {
                foreach (var song in songs)
                {
                    // One name serves as both the server path and the local file, e.g. id 101
                    // gives 101.mp3 and files/101.mp3.
                    song.FileName = song.BonusId + ".mp3";
                    var bytes = http.GetByteArrayAsync(AppRun.BaseUrl + "files/" + song.FileName).Result;
                    File.WriteAllBytes(new Headless.PathService().GetAudioFilePath(song.FileName), bytes);
                    // Waiting on each add makes sure all three records are stored before the
                    // restart reads them.
                    AudioFileDatabase.Add(song).Wait();
                }
            }
            // Restart first runs the phone until idle, then starts the app again on the same data,
            // so the library reads the added songs on its next start.
            run.Restart();
            run.See("MEINE TITEL");
            return run;
        }

        [Fact]
        public void Library_lists_songs_artists_albums_and_genres_and_goes_back()
        {
            using (var run = WithSongs())
            {
                Assert.DoesNotContain("(dim)", run.Line("] MUSIK"));
                run.Do("tap MEINE TITEL");
                run.See("Kerzenschein");
                Assert.Contains("Nordwind", run.Screen);
                // The filter ignores case here: kerzen matches only Kerzenschein, so Nordwind must
                // leave the list.
                run.Do("type kerzen");
                run.Gone("Nordwind");
                run.Do("back");
                run.See("INTERPRETEN");

                run.Do("tap INTERPRETEN");
                run.See("Lena Sommer");
                run.Do("tap Die Nordlichter");
                run.See("Nordwind");
                // The artist page lists only that artist's songs, so the song by the other artist
                // is absent.
                Assert.DoesNotContain("Kerzenschein", run.Screen);
                run.Do("back");
                run.See("Lena Sommer");
                run.Do("back");
                run.See("GENRES");

                run.Do("tap GENRES");
                run.See("Folk");
                // fo matches Folk but not Pop, so Pop must leave the genre list.
                run.Do("type fo");
                run.Gone("Pop");
                run.Do("tap ico_pfeil_zurueck");
                run.See("ALBEN");

                run.Do("tap ALBEN");
                run.See("Himmelwärts");
                // Every album in the view model's list must carry a stream image once the albums
                // page has loaded.
                Assert.All(App.ViewModelLocator.MusicAlbumViewModel.List, album => Assert.IsType<Xamarin.Forms.StreamImageSource>(album.Image));
                run.Do("tap Winterzeit");
                run.See("Kerzenschein");
                Assert.DoesNotContain("Nordwind", run.Screen);
                run.Do("back");
                run.See("Himmelwärts");
                run.Do("back");
                run.See("MEINE TITEL");
            }
        }

        [Fact]
        public void The_librarys_search_shows_the_matching_songs()
        {
            using (var run = WithSongs())
            {
                // The search matches artists as well as titles and ignores case. NORD finds
                // Nordwind, and it finds Schneeflockenwalzer through its artist Die Nordlichter,
                // while Kerzenschein matches neither way.
                run.Do("type NORD");
                run.See("Nordwind");
                Assert.Contains("Schneeflockenwalzer", run.Screen);
                Assert.DoesNotContain("Kerzenschein", run.Screen);
            }
        }

        [Fact]
        public void A_tapped_song_plays_the_list_in_the_mini_and_full_player()
        {
            using (var run = WithSongs())
            {
                run.Do("tap MEINE TITEL");
                run.Do("tap Kerzenschein");
                run.See("ico_pause_list_1");
                Assert.Contains("Kerzenschein", run.Line("ico_pfeil_miniplayer_up").Replace("(ico_pfeil_miniplayer_up)", "") + run.Screen);
                run.Do("tap ico_pfeil_miniplayer_up");
                run.See("Kerzenschein - Lena Sommer");
                Assert.Contains("00:02", run.Screen);
                run.Do("tap ico_next_track");
                run.See("Nordwind - Die Nordlichter");
                run.Do("tap ico_prev_track");
                run.See("Kerzenschein - Lena Sommer");
                // The repeat button cycles through three states. The closing parenthesis here and
                // the parentheses below make each See match only the exact icon name, since the
                // screen text ico_repetition_aktiv1 would otherwise also match
                // ico_repetition_aktiv.
                run.Do("tap ico_repetition");
                run.See("ico_repetition_aktiv)");
                run.Do("tap ico_repetition_aktiv");
                run.See("ico_repetition_aktiv1");
                run.Do("tap ico_repetition_aktiv1");
                run.See("(ico_repetition)");
                run.Do("tap ico_shuffle");
                run.See("ico_shuffle_aktiv");
                run.Do("tap ico_pause_maxiplayer");
                run.See("ico_playbutton_maxiplayer");
                run.Do("tap ico_pfeil_miniplayer_up");
                run.See("EINSTELLUNGEN");
            }
        }
    }
}
