/*
 * Checks the news list on the start screen, served by the run's server, and the detail page of one
 * entry. Items counts the screen lines that hold both a colon with a space and the year fragment,
 * taking each such line as one news entry.
 */
using System.Linq;
using Xunit;

namespace ObnoLin.Tests
{
    public class NewsTests
    {
        static int Items(AppRun run) => run.Screen.Split('\n').Count(l => l.Contains(": ") && l.Contains(".2026"));

        [Fact]
        public void News_pages_by_twenty_and_shows_an_items_detail_cleaned()
        {
            using (var run = new AppRun())
            {
                run.See("Mehr laden...");
                // The first page gives 17 counted entries. Loading more brings the count to 22,
                // after which the load button is expected to go.
                Assert.Equal(17, Items(run));
                run.Do("tap Mehr laden...");
                Assert.True(run.Phone.RunUntil(() => Items(run) == 22, System.TimeSpan.FromSeconds(10)), run.Screen);
                Assert.DoesNotContain("Mehr laden...", run.Screen);

                run.Do("tap Kai Winter: Weihnachtssingle");
                run.See("23.11.2026");
                // The double space shows that removing the link word hier left the spaces around
                // it in place.
                Assert.Contains("Kai Winter meldet sich zurück & feiert.\n\nMehr dazu  im Artikel.", run.Screen);
                Assert.DoesNotContain("hier", run.Screen);
                run.Do("tap ico_pfeil_zurueck");
                run.See("] Kai Winter: Weihnachtssingle");
                run.Do("tap Kai Winter: Weihnachtssingle");
                run.See("Mehr dazu  im Artikel.");
                run.Do("back");
                run.Gone("Mehr dazu  im Artikel.");
                Assert.False(run.Phone.Ended);
            }
        }

        [Fact]
        public void Without_network_the_news_say_so()
        {
            using (var run = new AppRun())
            {
                run.See("Mehr laden...");
                run.Phone.Online = false;
                run.Do("tap Mehr laden...");
                run.See("Keine Internetverbinding. Überprüfe Deine Internetverbindung und versuche es erneut.");
                // The failed load keeps the 17 entries already shown.
                Assert.Equal(17, Items(run));
            }
        }
    }
}
