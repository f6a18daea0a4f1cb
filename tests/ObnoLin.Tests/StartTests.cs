/*
 * xUnit tests that drive the whole app through an AppRun harness: See checks for text on the
 * screen, Do taps labels, presses back or types, Scan feeds a scanned link, and Line picks out one
 * screen line, such as a bottom-bar entry. Each test starts its own run in a using block so the
 * run is disposed afterwards, and the Phone object records which links were handed on and whether
 * the app ended.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ObnoLin.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_without_songs_shows_the_news_and_a_bar_without_music()
        {
            using (var run = new AppRun())
            {
                // The news view is recognised by its "Mehr laden..." entry, and only then is the
                // bar checked.
                run.See("Mehr laden...");
                Assert.Contains("POP", run.Screen);
                Assert.DoesNotContain("MUSIK", run.Screen);
                // A bar line without "(dim)" marks the active tab, so NEWS must be active after a
                // plain start.
                Assert.DoesNotContain("(dim)", run.Line("] NEWS"));
            }
        }

        [Fact]
        public void Start_with_a_qr_link_opens_the_scanner_on_it()
        {
            // The link passed to AppRun is the start link, so the app opens the scanner instead of
            // the news.
            using (var run = new AppRun(AppRun.BaseUrl + "qr/KAL-1001"))
            {
                run.See("DEIN CODE");
                Assert.Contains("Scanne die Rückseite deines Kalenders", run.Screen);
            }
        }

        [Fact]
        public void Bottom_bar_switches_views_and_highlights_the_active_one()
        {
            using (var run = new AppRun())
            {
                run.See("Mehr laden...");
                run.Do("tap SCANNEN");
                run.See("Scanne die Rückseite deines Kalenders");
                // After the switch, NEWS is dimmed and only SCANNEN is undimmed.
                Assert.Contains("(dim)", run.Line("] NEWS"));
                Assert.DoesNotContain("(dim)", run.Line("] SCANNEN"));
                run.Do("tap EINSTELLUNGEN");
                run.See("IMPRESSUM");
                Assert.DoesNotContain("(dim)", run.Line("] EINSTELLUNGEN"));
                run.Do("tap NEWS");
                run.See("Mehr laden...");
                Assert.Contains("(dim)", run.Line("] EINSTELLUNGEN"));
            }
        }

        [Fact]
        public void Settings_open_about_and_imprint_whose_links_reach_the_phone()
        {
            using (var run = new AppRun())
            {
                run.Do("tap EINSTELLUNGEN");
                run.Do("tap ÜBER OBNOLIN");
                run.See("Herzensangelegenheit");
                run.Do("back");
                run.See("IMPRESSUM");
                run.Do("tap IMPRESSUM");
                run.See("Publisher:");
                run.Do("tap +49(0) 30 12 34 56 78");
                run.Do("tap info@contact.example");
                // The URIs are checked in tap order, and the phone number is normalised, with
                // spaces and "(0)" removed: "+49(0) 30 12 34 56 78" becomes "tel:+493012345678".
                Assert.Equal(new[] { "tel:+493012345678", "mailto:info@contact.example" }, run.Phone.OpenedUris.Select(u => u.OriginalString));
                run.Do("tap ico_pfeil_zurueck");
                run.See("ÜBER OBNOLIN");
            }
        }

        [Fact]
        public void Back_key_closes_a_dialog_first_then_does_the_views_back()
        {
            using (var run = new AppRun())
            {
                run.Do("tap SCANNEN");
                run.Scan("item/T01");
                run.See("Scanne zuerst die Rückseite");
                // With the dialog open, back only closes it and the app keeps running.
                run.Do("back");
                Assert.DoesNotContain("Scanne zuerst die Rückseite", run.Screen);
                Assert.False(run.Phone.Ended);
                run.Do("tap EINSTELLUNGEN");
                run.Do("tap IMPRESSUM");
                run.Do("back");
                run.See("ÜBER OBNOLIN");
                // Back from the imprint returned to the settings, so this back at the top level
                // ends the app.
                run.Do("back");
                Assert.True(run.Phone.Ended);
            }
        }

        [Fact]
        public void What_the_scanner_stored_is_there_at_the_next_start()
        {
            using (var run = new AppRun())
            {
                run.Do("tap SCANNEN");
                run.Scan("qr/KAL-1001");
                // The calendar back is scanned and code 4711 is typed before the door scan, so T03
                // gets unlocked.
                run.Do("type 4711");
                run.See("Scanne dein Türchen");
                run.Scan("item/T03");
                run.See("freigeschaltet");

                // After the restart, the data stored by the scanner is still there: the bar shows
                // ROCK, the scanner also accepts another calendar, and the stored campaign image
                // points at T03.
                run.Restart();
                run.See("Mehr laden...");
                Assert.Contains("ROCK", run.Screen);
                run.Do("tap SCANNEN");
                run.See("Scanne dein Türchen oder die Rückseite eines anderen Kalenders");
                Assert.EndsWith("images/T03.png", (string)Xamarin.Forms.Application.Current.Properties["CurrentCampaignImageUrl"]);
            }
        }
    }
}
