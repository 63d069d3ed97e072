/*
 * Drives the game through Launch on fresh data directories. It checks settings toggles, language
 * choice, external links, cross promotion and screen scaling against the printed screen and its ">
 * ..." log lines. A second Launch on the same directory shows what was saved. The culture test
 * changes CurrentUICulture and restores it in finally.
 */
using System.Globalization;
using System.Reflection;
using Xunit;

namespace FruitLink.Tests
{
    /// <summary>Settings and languages, links and cross promotion, screen fit, through the start.</summary>
    public class SettingsTests
    {
        [Fact]
        public void TogglesAndLanguageAreKeptAndTheTextsFollowTheLanguage()
        {
            string data = Launch.NewData();
            using (Launch launch = new Launch(data))
            {
                // Music and sound are turned off before the language changes; the second launch
                // shows both are still off.
                launch.Run("click settings", "click music off", "click sound off");
                Assert.Contains("language Russian (flag Russian)", launch.Run("click language russian"));
                // The privacy page shows its loading text in Russian.
                Assert.Contains("Privacy: загрузка...", launch.Run("click close", "click privacy"));
                Assert.Contains("subject: Hot Pie : Рождественские три в ряд | text: Hot Pie : Рождественские", launch.Run("click close", "click share"));
                // French is chosen last, so it is the language the second launch must read back.
                Assert.Contains("language French (flag French)", launch.Run("click settings", "click language french"));
            }
            using (Launch launch = new Launch(data))
            {
                string screen = launch.Run("show");
                // With music off, the map theme still starts, but at volume 0.
                Assert.Contains("music started: map theme 2 (volume 0)", screen);
                Assert.Contains("subject: Hot Pie : Match 3 de Noël", launch.Run("click share"));
                Assert.Contains("Settings: music off, sound off, language French (flag French)", launch.Run("click settings"));
            }
        }

        [Fact]
        public void AnUnknownLanguageFallsBackToEnglishAndAFirstLaunchTakesTheSystemLanguage()
        {
            // Saved so the finally block can restore this thread's UI culture for the tests that
            // follow.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                // On first launch with fresh data, the language comes from the UI culture. German
                // texts are shown while the flag stays English.
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                using (Launch launch = new Launch(Launch.NewData()))
                {
                    Assert.Contains("subject: Hot Pie : Weihnachts-Match-3", launch.Run("click share"));
                    Assert.Contains("language German (flag English)", launch.Run("click settings"));
                    // An unknown language name falls back to English.
                    Assert.Contains("language English (flag English)", launch.Run("click language klingon"));
                    Assert.Contains("language Chinese (flag English)", launch.Run("click language chinese"));
                }
                // A Japanese system culture on first launch gives English.
                CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
                using (Launch launch = new Launch(Launch.NewData()))
                {
                    Assert.Contains("language English (flag English)", launch.Run("click settings"));
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void LinksOpenTheirPagesRateIsRememberedAndShareOpensTheSheet()
        {
            string data = Launch.NewData();
            using (Launch launch = new Launch(data))
            {
                // Rate, more games and policy each log the page they open.
                Assert.Contains("> opened https://play.google.com/store/apps/details?id=com.example.puzzlegame", launch.Run("click rate"));
                Assert.Contains("> opened https://play.google.com/store/apps/developer?id=Example+Studio", launch.Run("click more games"));
                Assert.Contains("> opened http://studio.example/privacy_policy", launch.Run("click settings", "click policy"));
                Assert.Contains("> share sheet: Select sharing app | subject: Hot Pie : Christmas Match 3 | text: Hot Pie : Christmas Match 3 is a new showstopper",
                    launch.Run("click close", "click share"));
            }
            using (Launch launch = new Launch(data))
            {
                // IsRated is static and non-public. Reading it from a fresh Launch shows that the
                // earlier rate click was saved.
                PropertyInfo rated = launch.Type("Selmezo.App.MyApp").GetProperty("IsRated", BindingFlags.Static | BindingFlags.NonPublic);
                Assert.True((bool)rated.GetValue(null));
            }
        }

        [Fact]
        public void CrossPromoShowsAfterASecondUntilPressedAndNeverComesBack()
        {
            string data = Launch.NewData();
            using (Launch launch = new Launch(data))
            {
                // The promo must be absent at 0.9 seconds and present by 1.1 seconds.
                Assert.DoesNotContain("[cross promo]", launch.Run("wait 0.9"));
                Assert.Contains("[cross promo]", launch.Run("wait 0.2"));
                string pressed = launch.Run("click cross promo");
                // Pressing it logs an analytics event naming the app and opens its page.
                Assert.Contains("> analytics: CrossPromo {app=aztec}", pressed);
                Assert.Contains("> opened https://play.google.com/store/apps/details?id=com.example.crosspromo.game", pressed);
                // Once closed, it does not come back in this launch.
                Assert.DoesNotContain("[cross promo]", launch.Run("click cross promo window", "click back", "wait 2"));
            }
            using (Launch launch = new Launch(data))
            {
                // A new launch on the same data never shows it again.
                Assert.DoesNotContain("[cross promo]", launch.Run("wait 2"));
            }
        }

        [Fact]
        public void ScreensScaleByTheAspectRatioWithinTheirBounds()
        {
            using (Launch launch = new Launch(Launch.NewData()))
            {
                // The expected values match 1920/1080 divided by height/width, held between 0.70
                // and 1.20. For 1080x2340 that is 1.778/2.167 = 0.82; 1080x3000 gives 0.64, held
                // at 0.70; 1536x2048 gives 1.33, held at 1.20.
                Assert.Contains("[MenuMain] screens scaled x0.82", launch.Run("screen 1080 2340"));
                Assert.Contains("[MenuMain] screens scaled x0.70", launch.Run("screen 1080 3000"));
                Assert.Contains("[MenuMain] screens scaled x1.20", launch.Run("screen 1536 2048"));
                Assert.Contains("[MenuMain] screens scaled x1.19", launch.Run("screen 1200 1800"));
                // At 1080x1920 the ratio is 1, and no scale line is printed.
                Assert.StartsWith("[MenuMain]\n", launch.Run("screen 1080 1920").Replace("\r", ""));
            }
        }
    }
}
