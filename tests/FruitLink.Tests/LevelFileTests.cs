/*
 * Points FRUITLINK_DATA at a fresh data directory and has FileUtils generate the 500 levels of the
 * level file. It checks level numbers, sampled target scores, freeze counts and time limits
 * against fixed values, and that only level 1 is unlocked. It then checks each level's colours,
 * item counts and freeze range. A second FileUtils over the same file must return identical
 * levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace FruitLink.Tests
{
    /// <summary>The level file of Map.cs: the generated levels and reading them back.</summary>
    public class LevelFileTests
    {
        [Fact]
        public void GeneratedLevelsFollowTheRulesAndASecondReaderGetsTheSameLevels()
        {
            // The variable is set before either FileUtils is built, so both readers in this test
            // use the directory Launch.NewData returns.
            Environment.SetEnvironmentVariable("FRUITLINK_DATA", Launch.NewData());
            List<Map> levels = new FileUtils("LinkFruit", "LinkFruit.dat").GetLevels();

            Assert.Equal(Enumerable.Range(1, 500), levels.Select(l => l.LevelNumber));
            Assert.Equal(new[] { 1500, 1600, 4700, 4800, 52600 }, new[] { 1, 2, 21, 22, 500 }.Select(n => levels[n - 1].TargetScore));
            Assert.Equal(new[] { 1, 1, 2, 3, 4 }, new[] { 1, 3, 4, 9, 21 }.Select(n => levels[n - 1].Freeze));
            Assert.Equal(61f, levels[0].LimitTime);
            Assert.Equal(1059f, levels[499].LimitTime);
            Assert.False(levels[0].Locked);
            Assert.All(levels.Skip(1), l => Assert.True(l.Locked));
            foreach (Map level in levels)
            {
                Assert.Equal(5, level.ColorsOfFruits.Distinct().Count());
                Assert.Equal(level.ColorsOfFruits.OrderBy(c => c), level.ColorsOfFruits);
                Assert.All(level.ColorsOfFruits, c => Assert.InRange(c, 1, 6));
                Assert.Equal(0, level.CountCross);
                // Levels 1 to 16 allow 0–1 bombs and 0–1 stripes; from level 17 on, 1–2 bombs and
                // 2–4 stripes. For example, level 17 passes with 1 bomb and 3 stripes but fails
                // with none.
                bool late = level.LevelNumber > 16;
                Assert.InRange(level.CountBombs, late ? 1 : 0, late ? 2 : 1);
                Assert.InRange(level.CountStripes, late ? 2 : 0, late ? 4 : 1);
                if (level.LevelNumber > 21)
                {
                    Assert.InRange(level.Freeze, 4, 6);
                }
            }

            List<Map> again = new FileUtils("LinkFruit", "LinkFruit.dat").GetLevels();
            // Each level is flattened into one space-separated string, with colours joined by
            // commas, so the two lists are compared by value, level by level.
            Func<Map, string> describe = l => string.Join(" ", l.LevelNumber, l.TargetScore, l.LimitTime, l.Freeze, l.CountBombs, l.CountStripes, l.Locked, string.Join(",", l.ColorsOfFruits));
            Assert.Equal(levels.Select(describe), again.Select(describe));
        }
    }
}
