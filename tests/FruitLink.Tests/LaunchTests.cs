/*
 * Checks the launch itself: the launch counter, the saved level file, level number wrapping, map
 * paging and Escape on the main menu. It reads game state by reflection through the Launch's types
 * and drives screens with text commands. Level flattens a level's fields into one string so that
 * two launches can be compared level by level.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace FruitLink.Tests
{
    /// <summary>The launch, the level file and the level map, through the start.</summary>
    public class LaunchTests
    {
        static int LaunchCount(Launch launch)
        {
            // AppLaunchCnt is a static, non-public property, hence the binding flags.
            return (int)launch.Type("Selmezo.App.MyApp").GetProperty("AppLaunchCnt", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        static object GetLevel(Launch launch, int number)
        {
            Type god = launch.Type("GodScript");
            // GetLevel is called on the GodScript instance held in its static Instance field.
            return god.GetMethod("GetLevel").Invoke(god.GetField("Instance").GetValue(null), new object[] { number });
        }

        static string Level(Launch launch, int number)
        {
            object map = GetLevel(launch, number);
            Type type = map.GetType();
            int[] colours = (int[])type.GetField("ColorsOfFruits").GetValue(map);
            // Six fields joined by spaces, then the fruit colours joined by commas.
            return string.Join(" ", new[] { "TargetScore", "LimitTime", "Freeze", "CountBombs", "CountStripes", "Locked" }
                .Select(f => type.GetField(f).GetValue(map))) + " " + string.Join(",", colours);
        }

        [Fact]
        public void LaunchCountsItselfSavesTheLevelsAndShowsTheMainMenuWithMapMusic()
        {
            string data = Launch.NewData();
            string file = Path.Combine(data, "LinkFruit", "LinkFruit.dat");
            string[] first;
            // Seed 1 here and seed 2 below: the test expects all 500 levels to match and the file
            // to keep its write time, so the second launch must read the saved levels rather than
            // make and save new ones.
            using (Launch launch = new Launch(data, seed: 1))
            {
                string screen = launch.Run("show");
                Assert.Contains("Main menu:", screen);
                Assert.Contains("> music started: map theme", screen);
                Assert.Equal(1, LaunchCount(launch));
                Assert.True(File.Exists(file));
                first = Enumerable.Range(1, 500).Select(n => Level(launch, n)).ToArray();
            }
            DateTime written = File.GetLastWriteTimeUtc(file);
            using (Launch launch = new Launch(data, seed: 2))
            {
                Assert.Equal(2, LaunchCount(launch));
                Assert.Equal(first, Enumerable.Range(1, 500).Select(n => Level(launch, n)).ToArray());
                Assert.Equal(written, File.GetLastWriteTimeUtc(file));
            }
        }

        [Fact]
        public void LevelNumbersPastEitherEndWrapToTheOtherEnd()
        {
            using (Launch launch = new Launch(Launch.NewData()))
            {
                // Asking for 501 gives level 1 and asking for −1 gives level 500.
                foreach ((int asked, int got) in new[] { (501, 1), (-1, 500) })
                {
                    object map = GetLevel(launch, asked);
                    Assert.Equal(got, map.GetType().GetField("LevelNumber").GetValue(map));
                }
            }
        }

        [Fact]
        public void LevelMapPagesWrapAndTheWKeyWinsEveryLevel()
        {
            using (Launch launch = new Launch(Launch.NewData()))
            {
                string page = launch.Run("click play");
                // 25 pages for 500 levels puts 20 on each page, and only level 1 is open at first.
                Assert.Contains("page 1 of 25", page);
                Assert.Contains("1 open ...", page);
                Assert.Contains("2 locked ...", page);
                Assert.Contains("20 locked ...", page);
                Assert.Contains("page 2 of 25", launch.Run("click next page"));
                Assert.Contains("page 1 of 25", launch.Run("click previous page"));
                // Going back from page 1 wraps to page 25, and going forward from 25 wraps to 1.
                Assert.Contains("page 25 of 25", launch.Run("click previous page"));
                Assert.Contains("page 1 of 25", launch.Run("click next page"));
                // The W key marks every level won, so the next page shows no locked level.
                string won = launch.Run("key W");
                Assert.Contains("1 won *..", won);
                Assert.Contains("20 won *..", won);
                Assert.DoesNotContain("locked", launch.Run("click next page"));
            }
        }

        [Fact]
        public void MapOpensOnThePageOfTheHighestWonLevel()
        {
            string data = Launch.NewData();
            using (Launch launch = new Launch(data))
            {
                Type prefs = launch.Type("UnityEngine.PlayerPrefs");
                // With 20 levels on a page, level 45 is on page 3 (41 to 60), which the next
                // launch opens on.
                prefs.GetMethod("SetInt").Invoke(null, new object[] { "MaxWinLevel", 45 });
                prefs.GetMethod("Save").Invoke(null, null);
            }
            using (Launch launch = new Launch(data))
            {
                Assert.Contains("page 3 of 25", launch.Run("click play"));
            }
        }

        [Fact]
        public void EscapeQuitsOnlyFromTheBareMainMenu()
        {
            using (Launch launch = new Launch(Launch.NewData()))
            {
                // With settings or privacy open, Escape does not quit.
                foreach (string window in new[] { "settings", "privacy" })
                {
                    launch.Run("click " + window);
                    Assert.DoesNotContain("> quit", launch.Run("key Escape"));
                    launch.Run("click close");
                }
                // The level map does not quit on Escape either; only the main menu with nothing
                // open does.
                Assert.DoesNotContain("> quit", launch.Run("click play", "key Escape"));
                Assert.Contains("> quit", launch.Run("click main menu", "key Escape"));
            }
        }
    }
}
