/*
 * The high score table: where a new score goes in an arena's ten, and the save file read back by
 * the next run.
 */
using System.IO;
using System.Linq;
using CYLATO;
using Xunit;

namespace CYLATO.Tests
{
    public class HighScoresTests
    {
        /// <summary>
        /// Arena a owns indices a*10 to a*10+9 of the flat table, so arena 2 is 20..29. Callers
        /// pass ten star counts, highest first, and the names become cpu0..cpu9.
        /// </summary>
        static void Fill(int arena, params int[] stars)
        {
            for (int i = 0; i < 10; i++)
            {
                HighScores.hiscores[arena * 10 + i].name = "cpu" + i;
                HighScores.hiscores[arena * 10 + i].stars = stars[i];
            }
        }

        [Fact]
        public void InsertPutsTheScoreInItsPlaceAndDropsTheLowest()
        {
            HighScores.Initialize();
            Fill(2, 90, 80, 70, 60, 50, 40, 30, 20, 10, 5);
            // 55 is below 60 at index 23 and above 50 at index 24. It takes index 24, the entries
            // from 24 on shift down by one, and the 5 at the bottom drops out, so cpu4 ends up at
            // index 25.
            HighScores.Insert(2, "player", 55);
            int[] stars = HighScores.hiscores.Skip(20).Take(10).Select(s => s.stars).ToArray();
            Assert.Equal(new[] { 90, 80, 70, 60, 55, 50, 40, 30, 20, 10 }, stars);
            Assert.Equal("player", HighScores.hiscores[24].name);
            Assert.Equal("cpu4", HighScores.hiscores[25].name);
            // The other arenas, left at zero by Initialize, must be untouched.
            Assert.All(HighScores.hiscores.Take(20).Concat(HighScores.hiscores.Skip(30)), s => Assert.Equal(0, s.stars));
        }

        [Fact]
        public void InsertOfAScoreBelowTheTenBestChangesNothing()
        {
            HighScores.Initialize();
            Fill(5, 90, 80, 70, 60, 50, 40, 30, 20, 10, 5);
            // 1 is below the lowest entry, 5, so the table must stay as filled.
            HighScores.Insert(5, "player", 1);
            Assert.DoesNotContain(HighScores.hiscores, s => s.name == "player");
            Assert.Equal(5, HighScores.hiscores[59].stars);
        }

        [Fact]
        public void SavedScoresAreReadBackByTheNextRun()
        {
            string folder;
            using (GameDriver driver = new GameDriver())
            {
                folder = driver.SaveFolder;
                GameDriver.Run(() =>
                {
                    // The table still holds the defaults with zero stars, so 42 goes to the top of
                    // arena 3 at index 30.
                    HighScores.Insert(3, "player", 42);
                    HighScores.Save();
                });
            }
            // Initialize clears the table in memory. The values read afterwards can then only have
            // come from the save file that the second driver loads from the same folder.
            HighScores.Initialize();
            Assert.Equal(0, HighScores.hiscores[30].stars);
            using (GameDriver driver = new GameDriver(folder))
            {
                Assert.Equal("player", HighScores.hiscores[30].name);
                Assert.Equal(42, HighScores.hiscores[30].stars);
            }
            // The save folder is deleted because it is kept between the two drivers.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WithNoSaveFileTheTableHoldsTheDefaults()
        {
            using (GameDriver driver = new GameDriver())
            {
                // A fresh driver has no save file, so every entry must keep the default name and
                // zero stars.
                Assert.All(HighScores.hiscores, s => Assert.Equal("cpu", s.name));
                Assert.All(HighScores.hiscores, s => Assert.Equal(0, s.stars));
            }
        }
    }
}
