/*
 * Checks how the game requests, shows and withholds ads and when it asks for privacy consent. A
 * free loopback port is chosen once and set as http_proxy, so the game's location lookups reach a
 * LocationServer started on that port with a chosen country keyed to 127.0.0.1. Each test drives a
 * Launch with text commands and searches the printed screens for "> ads:" lines and privacy texts.
 * Tests that change the ad-tracking variable or Console.Error put them back in finally blocks, and
 * the assembly turns off parallel runs, so the next launch sees the defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using LocationService;
using Xunit;

namespace FruitLink.Tests
{
    /// <summary>Ads and privacy consent, with the location stand-in on the http_proxy port.</summary>
    public class AdsTests
    {
        /// <summary>
        /// Set once by SetProxy; Server and the silent listener in the last test both listen on it.
        /// </summary>
        static int Port;

        // .NET reads http_proxy once per process, so it is set before any launch, to a port kept for the run.
        [ModuleInitializer]
        internal static void SetProxy()
        {
            // Port 0 makes the system pick a free loopback port; the listener is stopped at once
            // so that later servers can bind the same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The variable stays set for the whole test process, so every launch sends its HTTP
            // traffic to this port, whether or not a server is listening.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
        }

        internal static LocationServer Server(string country)
        {
            // The server is started before it is returned, and each caller disposes it with using.
            LocationServer server = new LocationServer(Port, new Dictionary<string, string> { ["127.0.0.1"] = country });
            server.Start();
            return server;
        }

        /// <summary>Runs the commands and returns all that they printed.</summary>
        static string All(Launch launch, params string[] commands)
        {
            // Launch.Run returns only the last command's screen, so each command is run on its own
            // and the outputs are joined, keeping every line any step printed.
            return string.Concat(commands.Select(c => launch.Run(c)));
        }

        /// <summary>Level 1 started from the map, begun with a tap, then paused and exited, as often as asked.</summary>
        internal static string Play(Launch launch, int starts)
        {
            // Each start is five commands, so starts 2 gives ten commands: the five in order,
            // twice.
            return All(launch, Enumerable.Repeat(new[] { "click level 1", "wait 1.1", "tap 540 960", "click pause", "click exit" }, starts).SelectMany(c => c).ToArray());
        }

        [Fact]
        public void OutsideTheEuAdsStartWithConsentTheBannerFromTheThirdStartInterstitialsFromTheFifthRequest()
        {
            using (Server("US"))
            using (Launch launch = new Launch(Launch.NewData()))
            {
                // With a US location, both ad kinds are requested in the first three seconds
                // without extras.
                string start = All(launch, "wait 3");
                Assert.Contains("> ads: banner requested (no extras)", start);
                Assert.Contains("> ads: interstitial requested (no extras)", start);
                Assert.Contains("Privacy: Enabled. Please, change settings in your phone [privacy settings: not interactable]", launch.Run("click privacy"));
                // A Run with several commands returns only the last screen, and these screens are
                // not checked.
                launch.Run("click close", "click play");
                // Starts one and two show no banner, and the third start shows one.
                Assert.DoesNotContain("banner shown", Play(launch, 2));
                string third = Play(launch, 1);
                Assert.Contains("> ads: banner shown", third);
                Assert.Contains("> ads: banner hidden", launch.Run("click main menu"));
                launch.Run("click play");
                // Starts four to six add no interstitial, and the start after them is the first to
                // show one.
                Assert.DoesNotContain("interstitial shown", third + Play(launch, 3));
                string fifth = Play(launch, 1);
                // Carriage returns are stripped so the three-line match works with either line
                // ending; the order checked is shown, closed, then requested again.
                Assert.Contains("> ads: interstitial shown\n  > ads: interstitial closed\n  > ads: interstitial requested (no extras)", fifth.Replace("\r", ""));
            }
        }

        [Fact]
        public void InTheEuThePrivacyWindowAsksWhenAdsAreDueAndTheAnswerIsKept()
        {
            // The first two launches share this folder, so the consent answer stored by the first
            // is read by the second.
            string data = Launch.NewData();
            using (Server("GR")) // Greece: the services answer ISO codes (GR, not the EU's EL)
            {
                using (Launch launch = new Launch(data))
                {
                    launch.Run("wait 3", "click play");
                    // Six plays print no ad line at all while consent is still open.
                    Assert.DoesNotContain("> ads:", Play(launch, 6));
                    // The seventh play ends with restart rather than exit, and that is where the
                    // consent question appears, still with no ad line.
                    string due = All(launch, "click level 1", "wait 1.1", "tap 540 960", "click pause", "click restart");
                    Assert.DoesNotContain("> ads:", due);
                    Assert.Contains("may ads be personalised?", due);
                    // Answering no shows the top panel and requests both ad kinds with npa=1.
                    string no = launch.Run("click consent no");
                    Assert.Contains("[PanelTop]", no);
                    Assert.Contains("> ads: banner requested (extras: npa=1)", no);
                    Assert.Contains("> ads: interstitial requested (extras: npa=1)", no);

                    // After the answer, the privacy window shows Disabled and its settings button
                    // can be used.
                    Assert.Contains("Privacy: Disabled [privacy settings]", All(launch, "wait 1.1", "tap 540 960", "click pause", "click exit", "click main menu", "click privacy"));
                    Assert.Contains("may ads be personalised?", launch.Run("click privacy settings"));
                    Assert.Contains("Privacy: Enabled. Restart the application to apply changes.", launch.Run("click consent yes"));
                }
                using (Launch launch = new Launch(data))
                {
                    // A new launch on the same data requests ads without extras and prints no
                    // Country line.
                    string next = All(launch, "wait 3");
                    Assert.Contains("> ads: interstitial requested (no extras)", next);
                    Assert.DoesNotContain("Country", next);
                }
                using (Launch launch = new Launch(Launch.NewData()))
                {
                    // On a fresh data folder, the consent question can be reached from the main
                    // menu before any play.
                    launch.Run("wait 3", "click privacy");
                    Assert.Contains("may ads be personalised?", launch.Run("click privacy settings"));
                }
            }
        }

        [Fact]
        public void TheDeviceSettingComesFirstLimitedStartsAdsWithoutConsentNoneAsksTheLocation()
        {
            // The finally block clears the variable so later launches do not inherit the device
            // setting.
            try
            {
                using (Server("DE"))
                {
                    // Limited tracking requests ads with npa=1 at once, prints no Country line and
                    // leaves the privacy settings unusable.
                    Environment.SetEnvironmentVariable("FRUITLINK_AD_TRACKING", "limited");
                    using (Launch launch = new Launch(Launch.NewData()))
                    {
                        string start = All(launch, "wait 3");
                        Assert.Contains("> ads: interstitial requested (extras: npa=1)", start);
                        Assert.DoesNotContain("Country", start);
                        Assert.Contains("Privacy: Disabled. Please, change settings in your phone [privacy settings: not interactable]", launch.Run("click privacy"));
                        Assert.DoesNotContain("may ads be personalised?", launch.Run("click privacy settings"));
                    }
                    // With tracking set to none, the location is looked up (Country1=DE) and no ad
                    // is requested within three seconds.
                    Environment.SetEnvironmentVariable("FRUITLINK_AD_TRACKING", "none");
                    using (Launch launch = new Launch(Launch.NewData()))
                    {
                        string start = All(launch, "wait 3");
                        Assert.Contains("SystemEnabled=unknown", start);
                        Assert.Contains("Country1=DE", start);
                        Assert.DoesNotContain("> ads:", start);
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("FRUITLINK_AD_TRACKING", null);
            }
        }

        [Fact]
        public void WithNoLocationServerTheErrorsAreLoggedTheRetriesWaitAndTheGameGoesOnAndTheUserIsAsked()
        {
            // Console.Error is captured to count the logged connection errors and is restored in
            // finally.
            TextWriter stderr = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                // No LocationServer runs here, so every lookup on Port is refused.
                using (Launch launch = new Launch(Launch.NewData()))
                {
                    // Each service is tried after 1, 3 and 10 seconds, from about a second after the start.
                    Func<int> errors = () => Regex.Matches(log.ToString(), "^Exception: .*Connection refused", RegexOptions.Multiline).Count;
                    launch.Run("wait 3.5");
                    Assert.Equal(1, errors());
                    // The game still answers clicks while lookups fail and wait.
                    Assert.Contains("Level map:", launch.Run("click play"));
                    // The running totals checked are 1 error at 3.5 s, 2 at 7.5 s, 3 at 15.5 s and
                    // 6 at 29.5 s.
                    launch.Run("wait 4");
                    Assert.Equal(2, errors());
                    string first = launch.Run("wait 8");
                    Assert.Equal(3, errors());
                    Assert.Contains("CountryError1=Connection refused", first);
                    Assert.DoesNotContain("> ads:", first);
                    string second = launch.Run("wait 14");
                    Assert.Equal(6, errors());
                    Assert.Contains("CountryError2=Connection refused", second);
                    Assert.DoesNotContain("> ads:", second);
                    // Once both lookups have failed, the consent question is offered from the
                    // privacy settings.
                    Assert.Contains("may ads be personalised?", launch.Run("click main menu", "click privacy", "click privacy settings"));
                }
            }
            finally
            {
                Console.SetError(stderr);
            }
        }

        [Fact]
        public void ALocationServiceThatNeverAnswersDoesNotStopTheFrames()
        {
            // The listener accepts connections into its backlog but never reads or answers, so
            // lookups hang instead of being refused.
            TcpListener silent = new TcpListener(IPAddress.Loopback, Port);
            silent.Start();
            try
            {
                using (Launch launch = new Launch(Launch.NewData()))
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    Assert.Contains("Level map:", launch.Run("wait 3", "click play"));
                    // The whole run of "wait 3" and "click play" must finish in under thirty
                    // seconds of real time.
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "the lookup held the game for " + watch.Elapsed);
                }
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
