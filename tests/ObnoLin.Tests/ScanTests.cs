/*
 * Checks the scanning flow on the phone, end to end against the run's server. Scan waits for the
 * camera view and then reads a link built from the run's base address. WithBack scans the backside
 * KAL-1001 and enters the code 4711, which leaves the scanner waiting for a door. The tests then
 * scan doors or backsides and check the dialogs, the serial kept in the application properties, a
 * saved picture and the handlers on the media manager.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ObnoLin.Tests
{
    public class ScanTests
    {
        static AppRun WithBack()
        {
            var run = new AppRun();
            run.Do("tap SCANNEN");
            // With the base address added, qr/KAL-1001 becomes a full backside link for serial
            // KAL-1001.
            run.Scan("qr/KAL-1001");
            run.See("DEIN CODE");
            run.Do("type 4711");
            run.See("Scanne dein Türchen oder die Rückseite eines anderen Kalenders");
            return run;
        }

        [Fact]
        public void The_back_with_its_code_is_stored_and_asks_for_a_door()
        {
            using (var run = WithBack())
            {
                // Once the code is accepted, the backside's serial is kept under LastValidSerial
                // in the application's properties.
                Assert.Equal("KAL-1001", Xamarin.Forms.Application.Current.Properties["LastValidSerial"]);
                run.Scan("qr/KAL-1001");
                run.See("Du hast die Rückseite bereits gescannt und kannst jetzt Türchen scannen.");
                run.Do("tap OK");
                App.ViewModelLocator.ScannerViewModel.ShowDialog("Hinweis vom Scanner");
                run.See("Hinweis vom Scanner");
            }
        }

        [Fact]
        public void A_wrong_code_is_refused_and_the_back_must_be_scanned_again()
        {
            using (var run = new AppRun())
            {
                run.Do("tap SCANNEN");
                run.Scan("qr/KAL-1001");
                run.Do("type 9999");
                run.See("Der QR code und der Rubbelcode passen nicht zueinander, versuche es erneut.");
                run.Do("tap OK");
                run.Scan("item/T01");
                run.See("Scanne zuerst die Rückseite deines Kalenders bevor du eine Tür scannst.");
                // A refused code leaves no stored serial, and the door scan above gets the
                // backside hint.
                Assert.False(Xamarin.Forms.Application.Current.Properties.ContainsKey("LastValidSerial"));
            }
        }

        [Fact]
        public void A_news_door_unlocks_its_feed_and_ok_opens_it()
        {
            using (var run = WithBack())
            {
                run.Scan("item/T03");
                run.See("Du hast den News-Feed \"Rock\" freigeschaltet");
                run.Do("tap OK");
                run.See("Eisenherz rocken den Advent");
                // Switching to Pop shows that genre's own feed, without the Rock entry.
                run.Do("tap POP");
                run.See("Kai Winter: Weihnachtssingle");
                Assert.DoesNotContain("Eisenherz", run.Screen);
                Assert.DoesNotContain("(dim)", run.Line("] NEWS"));
            }
        }

        [Fact]
        public void A_wallpaper_door_saves_the_picture()
        {
            using (var run = WithBack())
            {
                run.Scan("item/T04");
                run.See("Du hast ein Wallpaper freigeschaltet!");
                run.Do("tap Herunterladen");
                run.See("Dein Wallpaper wurde gepeichert!");
                // The picture is saved into Pictures under the run's data folder.
                Assert.True(File.Exists(Path.Combine(run.DataFolder, "Pictures", "wallpaper-winter.png")));
            }
        }

        [Fact]
        public void A_song_door_opens_the_song_page_and_an_unknown_door_fails()
        {
            using (var run = WithBack())
            {
                run.Scan("item/T99");
                run.See("Ein Fehler ist aufgetreten, versuche es erneut");
                run.Do("tap OK");
                run.Scan("item/T01");
                run.See("Türchen 1: Winterhits");
                // 0/2 is the door's download count before any download.
                Assert.Contains("0/2", run.Screen);
                Assert.Contains("Schneeflockenwalzer", run.Screen);
                run.Do("tap ico_x");
                run.See("(camera)");
                run.Scan("item/T01");
                run.See("Türchen 1: Winterhits");
                // Reads the private MediaFileChanged delegate of the current media manager. After
                // the song page was opened twice, exactly one handler may belong to an
                // AudioBonusViewModel.
                var handlers = (System.Delegate)typeof(Plugin.MediaManager.MediaManager)
                    .GetField("MediaFileChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .GetValue(Plugin.MediaManager.CrossMediaManager.Current);
                Assert.Single(handlers.GetInvocationList(), h => h.Target is ViewModels.AudioBonusViewModel);
            }
        }

        [Fact]
        public void Text_that_is_no_calendar_link_is_ignored()
        {
            using (var run = new AppRun())
            {
                run.Do("tap SCANNEN");
                run.Scan("something/else");
                // Running until idle lets any reaction to the scan finish before the test checks
                // that the camera stays and no code dialog opened.
                run.Phone.RunUntilIdle();
                Assert.Contains("(camera)", run.Screen);
                Assert.DoesNotContain("DEIN CODE", run.Screen);
            }
        }
    }
}
