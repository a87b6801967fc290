/*
 * Play, as a player plays it: the arena selection with its trial lock, the round, the pause menu,
 * and the end of the round that records the high score.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using CYLATO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CYLATO.Tests
{
    public class MatchTests
    {
        static GameDriver AtArenaSelection()
        {
            // Enter on the main menu's top entry opens the arena selection. The wait lasts until
            // that screen is active.
            GameDriver driver = GameDriver.AtMainMenu();
            driver.Press(Keys.Enter);
            Assert.True(driver.Until(() => driver.Top is SelectMapScreen && driver.Top.ScreenState == ScreenState.Active));
            // 40 more frames pass before the caller's next key.
            driver.Frames(40);
            return driver;
        }

        /// <summary>Starts the first arena and waits for "press A when ready".</summary>
        static GameDriver AtRoundStart()
        {
            GameDriver driver = AtArenaSelection();
            driver.Press(Keys.Enter);
            // Loading may take up to 1200 frames. The gameplay screen sits below the start screen
            // in the stack.
            Assert.True(driver.Until(() => driver.Top is GameStartScreen, 1200));
            Assert.Contains(driver.Screens, s => s is GameplayScreen);
            return driver;
        }

        static GameDriver Playing()
        {
            GameDriver driver = AtRoundStart();
            // After 30 frames, Enter starts the round. Play counts as started only when the game
            // state is Playing and the gameplay screen is back on top.
            driver.Frames(30);
            driver.Press(Keys.Enter);
            Assert.True(driver.Until(() => GameplayScreen.gamestate == GameplayState.Playing && driver.Top is GameplayScreen));
            return driver;
        }

        [Fact]
        public void InTrialOnlyTheFirstArenaStartsAndBGoesBack()
        {
            using (GameDriver driver = AtArenaSelection())
            {
                // Right selects the second arena. Enter there must leave the selection screen on
                // top with no loading or gameplay screen created. Escape then goes back to the
                // main menu.
                driver.Press(Keys.Right, 1);
                driver.Frames(40);
                driver.Press(Keys.Enter);
                driver.Frames(30);
                Assert.IsType<SelectMapScreen>(driver.Top);
                Assert.DoesNotContain(driver.Screens, s => s is LoadingScreen || s is GameplayScreen);
                driver.Press(Keys.Escape);
                Assert.True(driver.Until(() => driver.Top is MainMenuScreen));
            }
        }

        [Fact]
        public void TheRoundStartsOnAAndTheBotsMoveAndCollectStars()
        {
            using (GameDriver driver = Playing())
            {
                // Positions are read inside GameDriver.Run, like the other game state these tests
                // touch. Index 0 is the key-driven player and 1..3 are the bots.
                Vector3[] start = GameDriver.Run(() => Global.players.Select(p => p.Position).ToArray());
                driver.Hold(Keys.Right);
                driver.Hold(Keys.D);
                // Right and D are held until any player has a star, for at most 3600 frames. They
                // are then released.
                Assert.True(driver.Until(() => Global.players.Sum(p => p.stars) > 0, 3600));
                driver.Release(Keys.Right);
                driver.Release(Keys.D);
                Vector3[] now = GameDriver.Run(() => Global.players.Select(p => p.Position).ToArray());
                Assert.Equal(4, now.Length);
                // At least one bot and the first player must each have moved more than 20 units.
                Assert.Contains(Enumerable.Range(1, 3), i => Vector3.Distance(start[i], now[i]) > 20);
                Assert.True(Vector3.Distance(start[0], now[0]) > 20);
            }
        }

        [Fact]
        public void PauseResumesThenQuitAsksAndReturnsToTheMainMenu()
        {
            using (GameDriver driver = Playing())
            {
                // Space opens the pause menu, and Enter on its first entry resumes. Tab opens it
                // again, and Down then Enter picks the second entry, which asks for confirmation.
                driver.Press(Keys.Space);
                Assert.True(driver.Until(() => driver.Top is PauseMenuScreen && driver.Top.ScreenState == ScreenState.Active));
                driver.Press(Keys.Enter);
                Assert.True(driver.Until(() => driver.Top is GameplayScreen));

                driver.Press(Keys.Tab);
                Assert.True(driver.Until(() => driver.Top is PauseMenuScreen && driver.Top.ScreenState == ScreenState.Active));
                driver.Press(Keys.Down);
                driver.Press(Keys.Enter);
                Assert.True(driver.Until(() => driver.Top is MessageBoxScreen));
                driver.Press(Keys.Enter);
                // Confirming must return to the main menu within 1200 frames. No gameplay screen
                // may be left and the static thread field must be cleared.
                Assert.True(driver.Until(() => driver.Top is MainMenuScreen, 1200));
                Assert.DoesNotContain(driver.Screens, s => s is GameplayScreen);
                Assert.Null(GameplayScreen.myThread1);
            }
        }

        [Fact]
        public void AtZeroTheResultsRecordTheStarsAndReturnToTheArenaSelection()
        {
            using (GameDriver driver = Playing())
            {
                GameScreen match = driver.Top;
                FieldInfo elapsed = typeof(GameplayScreen).GetField("roundtimeelapsed", BindingFlags.NonPublic | BindingFlags.Instance);
                GameDriver.Run(() =>
                {
                    Global.players[0].stars = 7;
                    // Setting the first player's stars to 7 and the private elapsed round time to
                    // 299.5 lets the end screen appear within 120 frames, without playing a whole
                    // round.
                    elapsed.SetValue(match, 299.5f);
                });
                Assert.True(driver.Until(() => driver.Top is GameEndScreen, 120));
                driver.Frames(40);
                driver.Press(Keys.Space);
                Assert.True(driver.Until(() => driver.Top is SelectMapScreen, 1200));
                Assert.Contains(driver.Screens, s => s is MainMenuScreen);
                // The default table has zero stars, so 7 stars take index 0, the top slot of arena
                // 0, under the first player's name.
                Assert.Equal(7, HighScores.hiscores[0].stars);
                Assert.Equal(Global.players[0].name, HighScores.hiscores[0].name);
                // Ending the round also has to write the save file inside the driver's save
                // folder.
                Assert.True(File.Exists(Path.Combine(driver.SaveFolder, "LIVE_CYLATO", "LIVE_CYLATO_Highscore.sav")));
            }
        }
    }
}
