/*
 * Drives the game through Launch with text commands (click, tap, swipe, wait, key) and reads the
 * printed screen that comes back. Board parses that screen into 49 cells. Chain and Path search it
 * for a run of touching same-coloured fruits and turn it into a swipe command. Cell picks a cell
 * that breaks a swipe, and Score reads the score. Settled and StarSeeds reach into game objects by
 * reflection through Launch.Type. The tests cover level start, chain scoring and refill, items and
 * bonuses, stars and saving, and pause and game over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FruitLink.Tests
{
    /// <summary>Playing a level through the start: starting it, linking fruits, its end and its buttons; chains are found on the printed board.</summary>
    public class PlayTests
    {
        /// <summary>
        /// The header of a fresh level 1 with the tutorial showing; it is matched with Contains, so
        /// the board lines that follow it are not checked.
        /// </summary>
        const string LevelOne = "Level 1  goal 1500  score 0  linked 0  time [####################]  stars ...  background 1\nTutorial";

        /// <summary>The printed board, cell x + 7y: colour and item mark.</summary>
        static string[] Board(string screen)
        {
            // Index x + 7y over a 7x7 field; any row the pattern does not match leaves its seven
            // cells null.
            string[] board = new string[49];
            // A board row is two spaces, the row digit y, a space, then 49 characters: seven
            // columns of 7 characters each.
            foreach (Match row in Regex.Matches(screen, @"^  (\d) (.{49})", RegexOptions.Multiline))
            {
                for (int x = 0; x < 7; x++)
                {
                    // Column x takes 6 characters starting at x*7+1, trimmed; for x = 2 that is
                    // Substring(15, 6). The result is a colour with an optional mark, such as
                    // "gre", "greB" or "pur*".
                    board[x + 7 * int.Parse(row.Groups[1].Value)] = row.Groups[2].Value.Substring(x * 7 + 1, 6).Trim();
                }
            }
            return board;
        }

        /// <summary>A swipe over n linkable fruits, the first with the item, the rest plain.</summary>
        static string Chain(string screen, int n, string item = "")
        {
            string[] board = Board(screen);
            // A start cell must be 3 characters plus the item mark and end with that mark, so with
            // item "" only plain cells qualify. The first start from which Path reaches n cells
            // wins, and cells print as "x,y" (cell 19 gives "5,2"). If no start works, the result
            // is null.
            return Enumerable.Range(0, 49).Where(i => board[i] is string s && s.Length == 3 + item.Length && s.EndsWith(item))
                .Select(i => Path(board, new List<int> { i }, n)).FirstOrDefault(p => p != null) is List<int> path
                ? "swipe " + string.Join(" ", path.Select(i => i % 7 + "," + i / 7)) : null;
        }

        /// <summary>
        /// Depth-first search from the last cell over its 3x3 neighbourhood (dx = i%3-1, dy =
        /// i/3-1, diagonals included). Only cells whose whole text equals the first cell's 3-letter
        /// colour are added, so later cells carry no item. A failed deeper call removes the added
        /// cell and tries the next neighbour.
        /// </summary>
        static List<int> Path(string[] board, List<int> path, int n)
        {
            // The loop stops as soon as the path holds n cells, so a successful deeper call also
            // ends every outer loop.
            for (int i = 0; i < 9 && path.Count < n; i++)
            {
                int x = path[^1] % 7 + i % 3 - 1, y = path[^1] / 7 + i / 3 - 1;
                if (x >= 0 && y >= 0 && x < 7 && y < 7 && board[x + 7 * y] == board[path[0]].Substring(0, 3) && !path.Contains(x + 7 * y))
                {
                    path.Add(x + 7 * y);
                    if (Path(board, path, n) == null)
                    {
                        path.RemoveAt(path.Count - 1);
                    }
                }
            }
            // With n = 1 the start cell alone is returned at once; the same list object is
            // returned, not a copy.
            return path.Count == n ? path : null;
        }

        /// <summary>A cell of the colour of "x,y" not next to it, or one of another colour next to it.</summary>
        static string Cell(string screen, string of, bool sameColour)
        {
            string[] board = Board(screen);
            // The "x,y" text is read as two single digits at positions 0 and 2, which fits a 7x7
            // field.
            int ox = of[0] - '0', oy = of[2] - '0';
            // With sameColour true, picks the first cell with the same text that lies more than
            // one step away in x or y. With false, picks the first cell of different text within
            // one step. The cell itself is excluded either way.
            int cell = Enumerable.Range(0, 49).First(i => (board[i] == board[ox + 7 * oy]) == sameColour && (Math.Abs(i % 7 - ox) > 1 || Math.Abs(i / 7 - oy) > 1) == sameColour);
            return cell % 7 + "," + cell / 7;
        }

        static int Score(string screen)
        {
            // Reads only the first "score N" on the screen, which is why a later substring is
            // passed in to read the score shown after "You win!".
            return int.Parse(Regex.Match(screen, @"score (\d+)").Groups[1].Value);
        }

        static string Play(Launch launch)
        {
            // Opens level 1 from the main menu, waits for it, then taps at 540,960 to close the
            // tutorial.
            return launch.Run("click play", "click level 1", "wait 2", "tap 540 960");
        }

        /// <summary>Each fruit rests on the floor (top at local y -3.75) or on the fruit below.</summary>
        static void Settled(Launch launch)
        {
            // FruitMap is static and read through dynamic, then indexed as [x, y].
            dynamic map = launch.Type("Fruit").GetField("FruitMap").GetValue(null);
            for (int i = 0; i < 49; i++)
            {
                // The bottom row measures from -3.75 - 0.38 = -4.13; every other row measures from
                // the fruit directly below.
                float below = i < 7 ? -3.75f - 0.38f : map[i % 7, i / 7 - 1].transform.localPosition.y;
                // Each fruit must sit 0.75 to 0.77 above that reference, so a bottom fruit lies
                // between -3.38 and -3.36. A gap makes the difference larger and an overlap makes
                // it smaller.
                Assert.InRange(map[i % 7, i / 7].transform.localPosition.y - below, 0.75f, 0.77f);
            }
        }

        [Fact]
        public void LevelOneWaitsForATapOthersStartAfterASecondLockedOnesOnlyClick()
        {
            using Launch launch = new Launch(Launch.NewData());
            // Clicking locked level 2 only plays the click sound, and the screen ends with that
            // line.
            Assert.EndsWith("20 locked ...\n  > sound: click\n", launch.Run("click play", "click level 2"));
            string tutorial = launch.Run("click level 1", "wait 3");
            Assert.Contains(LevelOne, tutorial);
            // Exactly one cell of level 1 carries the frozen mark "*".
            Assert.Single(Board(tutorial), c => c.EndsWith("*"));
            Assert.DoesNotContain("Tutorial", launch.Run("tap 540 960"));
            // Back on the map, level 5 opens straight away with a different goal and background.
            string level = launch.Run("click pause", "click exit", "key W", "click level 5");
            Assert.Contains("Level 5  goal 2000  score 0  linked 0  time [####################]  stars ...  background 2", level);
            // Half a second after level 5 opens, a swipe does not link yet.
            Assert.Contains("linked 0", launch.Run("wait 0.5", Chain(level, 3)));
            // The same swipe, built again from the same screen, now links 3.
            Assert.Contains("linked 3", launch.Run(Chain(level, 3)));
        }

        [Fact]
        public void ChainsScoreByLengthAndTheFieldRefillsWithNoGapOrOverlap()
        {
            using Launch launch = new Launch(Launch.NewData(), seed: 9);
            string screen = Play(launch);
            Settled(launch);
            // A lone fruit scores nothing, plays wrongMatch and leaves the board unchanged.
            string one = launch.Run(Chain(screen, 1));
            Assert.Contains("score 0  linked 1", one);
            Assert.Matches("> sound: .*wrongMatch", one);
            Assert.Equal(Board(screen), Board(one));
            int score = 0;
            // Chains of 5, 4 and 3 each add 10 per fruit, giving running scores of 50, 90 and 120.
            // The field must show no empty cell and must settle again each time.
            foreach (int n in new[] { 5, 4, 3 })
            {
                screen = launch.Run(Chain(screen, n));
                Assert.Contains("linked " + n, screen);
                Assert.Equal(score += 10 * n, Score(screen));
                Assert.DoesNotContain(" . ", screen);
                Settled(launch);
            }
            // A two-chain plays wrongMatch and costs 10, taking 120 down to 110.
            screen = launch.Run(Chain(screen, 2));
            Assert.Matches("> sound: .*wrongMatch", screen);
            Assert.Equal(score -= 10, Score(screen));
            foreach (bool sameColour in new[] { true, false })
            {
                string pair = Chain(screen, 2);
                // Element 2 of "swipe a b" is the second cell. Appending a distant same-coloured
                // cell or a touching cell of another colour links nothing more, so the swipe still
                // counts as a costly pair.
                screen = launch.Run(pair + " " + Cell(screen, pair.Split(' ')[2], sameColour));
                Assert.Contains("linked 2", screen);
                Assert.Equal(score -= 10, Score(screen));
            }
            string three = Chain(screen, 3);
            // Going back onto the second cell drops the third one, leaving a pair that costs 10.
            screen = launch.Run(three + " " + three.Split(' ')[2]);
            Assert.Contains("linked 2", screen);
            Assert.Equal(score - 10, Score(screen));
        }

        [Fact]
        public void FrozenThawsBombsStripesAndCrossesClearAndChain()
        {
            using (Launch launch = new Launch(Launch.NewData(), seed: 2))
            {
                // Seed 2 gives exactly this three-chain starting on the frozen fruit.
                Assert.Equal("swipe 5,2 5,1 4,0", Chain(Play(launch), 3, "*"));
                string thawed = launch.Run("swipe 5,2 5,1 4,0");
                // The thawing chain scores 20 rather than the 30 a plain three-chain scores.
                Assert.Equal(20, Score(thawed));
                Assert.Equal("yel", Board(thawed)[5 + 7 * 1]);
                Assert.DoesNotContain("*", string.Concat(Board(thawed)));
                // The stripe at 2,1 clears column 2 (7 cells) and, linked to it, the bomb at 0,2 its 3x3 at the edge (6).
                Assert.Equal("gre| gre greB", Board(thawed)[2 + 7 * 1] + " " + Board(thawed)[1 + 7 * 2] + " " + Board(thawed)[0 + 7 * 2]);
                string cleared = launch.Run("swipe 2,1 1,2 0,2");
                // 20 + 10 × (7 + 6) = 150.
                Assert.Equal(20 + 10 * (7 + 6), Score(cleared));
            }
            using Launch crossing = new Launch(Launch.NewData(), seed: 367);
            // A 12-chain adds a cross (see the theory below), which the next swipe uses.
            string cross = crossing.Run(Chain(Play(crossing), 12));
            // The cross at 2,0 clears row 0 and column 2: 13 cells, one frozen; and the linked 1,1.
            Assert.Equal("swipe 2,0 1,1 0,0", Chain(cross, 3, "+"));
            // The frozen cell at 4,0 lies in the cross's row 0.
            Assert.Equal("pur*", Board(cross)[4 + 7 * 0]);
            string crossed = crossing.Run("swipe 2,0 1,1 0,0");
            Assert.Equal(Score(cross) + 10 * (13 - 1 + 1), Score(crossed));
        }

        [Theory]
        [InlineData(10, 6, 100, "bomb", "B")]
        [InlineData(6, 9, 200, "stripe", "[-|]")]
        [InlineData(367, 12, 300, "cross", "[+]")]
        public void ChainsOfSixNineTwelveAddBombStripeCrossWithBonusAndGratz(int seed, int n, int bonus, string gratz, string mark)
        {
            using Launch launch = new Launch(Launch.NewData(), seed: seed);
            string board = Play(launch);
            string chain = launch.Run(Chain(board, n));
            // 20 points per fruit plus the bonus: 6 × 20 + 100 = 220, 9 × 20 + 200 = 380, 12 × 20
            // + 300 = 540.
            Assert.Equal(n * 20 + bonus, Score(chain));
            Assert.Contains("> animation Gratz " + gratz, chain);
            // The chain adds exactly one cell with the mark. For a stripe, the pattern "[-|]"
            // counts either orientation.
            Assert.Equal(Regex.Matches(string.Concat(Board(board)), mark).Count + 1, Regex.Matches(string.Concat(Board(chain)), mark).Count);
        }

        /// <summary>Plays level 1 to its end, linking the longest chains; the stars follow the score.</summary>
        static string PlayToTheEnd(Launch launch, string screen)
        {
            while (!screen.Contains("You win!") && !screen.Contains("Game over."))
            {
                int n = 3;
                // Grows n from 3 until no longer chain exists, then swipes the longest one.
                while (Chain(screen, n + 1) != null)
                {
                    n++;
                }
                // Swipes only while the time bar starts with at least two filled marks; otherwise
                // it waits a quarter second so the timer can run out.
                screen = launch.Run(screen.Contains("time [##") ? Chain(screen, n) : "wait 0.25");
                int score = Score(screen);
                // For goal 1500: at least 2625 shows "***", at least 2025 shows "**.", at least
                // 1500 shows "*..", and anything lower shows "...".
                Assert.Contains("stars " + (score >= 1.75f * 1500 ? "***" : score >= 1.35f * 1500 ? "**." : score >= 1500 ? "*.." : "..."), screen);
            }
            return screen;
        }

        /// <summary>The disintegration seeds of the win window's shown stars (StarUi gives each show a fresh one).</summary>
        static float[] StarSeeds(Launch launch)
        {
            dynamic god = launch.Type("GodScript").GetField("Instance").GetValue(null);
            object window = god.MenuWin;
            // Calls the generic GetComponentsInChildren with includeInactive false, so only active
            // stars are returned.
            Array stars = (Array)window.GetType().GetMethod("GetComponentsInChildren").MakeGenericMethod(launch.Type("_2dxFX_DesintegrationFX")).Invoke(window, new object[] { false });
            // Every shown star must have Desintegration at 1.
            Assert.All(stars.Cast<dynamic>(), star => Assert.Equal(1f, (float)star.Desintegration));
            return stars.Cast<dynamic>().Select(star => (float)star.Seed).ToArray();
        }

        [Fact]
        public void StarsFollowTheGoalAndAWinIsKeptAndSaved()
        {
            string data = Launch.NewData();
            string best;
            using (Launch launch = new Launch(data, seed: 3))
            {
                string end = PlayToTheEnd(launch, Play(launch));
                int first = Score(end);
                // The score printed after "You win!" is lower than the first score on the screen.
                Assert.True(Score(end.Substring(end.IndexOf("You win!"))) < first);
                // Escape on the win window does not open the pause.
                string won = launch.Run("wait 2", "key Escape");
                Assert.Contains("You win! Level 1, best " + first + ", target 1500, score " + first + ", stars ***", won);
                Assert.DoesNotContain("Paused", won);
                float[] seeds = StarSeeds(launch);
                Assert.All(seeds, seed => Assert.InRange(seed, 0.01f, 1f));
                int second = Score(PlayToTheEnd(launch, launch.Run("click win restart", "wait 2", "tap 540 960")));
                best = Math.Max(first, second).ToString();
                Assert.Contains("You win! Level 1, best " + best + ", target 1500, score " + second, launch.Run("wait 2"));
                // Showing the window again must give new seeds.
                Assert.NotEqual(seeds, StarSeeds(launch));
                Assert.Contains("Level 2  goal 1600", launch.Run("click win next"));
                // Back on the map, level 1 is won with three stars and level 2 is open.
                Assert.Contains("1 won ***           2 open ...", launch.Run("wait 2", "click pause", "click exit"));
            }
            using Launch later = new Launch(data);
            Assert.Contains("1 won ***           2 open ...", later.Run("click play"));
            // 62 seconds is past level 1's 61-second limit, so the level ends at score 0 while the
            // earlier best is kept.
            string over = later.Run("click level 1", "wait 2", "tap 540 960", "wait 62");
            Assert.Contains("Game over. Level 1, best " + best + ", target 1500, score 0, stars ...", over);
        }

        [Fact]
        public void PauseResumeRestartExitAndGameOver()
        {
            using Launch launch = new Launch(Launch.NewData());
            string board = Play(launch);
            string paused = launch.Run("click pause");
            Assert.Contains("Paused", paused);
            // While paused, the time bar text must not change over 10 seconds; after resume it
            // must change.
            string time = Regex.Match(paused, @"time \S+").Value;
            Assert.Contains(time, launch.Run("wait 10"));
            Assert.DoesNotContain("Paused", launch.Run("click resume"));
            Assert.DoesNotContain(time, launch.Run("wait 10"));
            Assert.Contains("Paused", launch.Run("key Escape"));
            Assert.DoesNotContain("Paused", launch.Run("key Escape"));
            // The chain comes from the screen shown before pausing, and the board is unchanged, so
            // 3 fruits score 30.
            Assert.Equal(30, Score(launch.Run(Chain(board, 3))));
            Assert.Contains(LevelOne, launch.Run("click pause", "click restart"));
            // The level left stays stopped: Escape on the map does not resume it.
            Assert.StartsWith("[MenuSelectLevel]\n", launch.Run("wait 2", "tap 540 960", "click pause", "click exit", "key Escape", "wait 70"));
            // A three-chain followed by the time running out gives game over at 30, with best
            // still 0. Escape afterwards does not pause.
            string over = launch.Run(Chain(launch.Run("click level 1", "wait 2", "tap 540 960"), 3), "wait 62", "key Escape");
            Assert.Contains("Game over. Level 1, best 0, target 1500, score 30, stars ...", over);
            Assert.DoesNotContain("Paused", over);
            // Restarting from game over brings the tutorial back.
            Assert.Contains("Tutorial", launch.Run("click game-over restart"));
        }
    }
}
