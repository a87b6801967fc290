/*
 * The start and the main menu, run as a player runs them: the logo, the title, and the menu's
 * entries with the screens they open.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CYLATO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace CYLATO.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// These are the entry indexes in the trial main menu, whose six entries are 0..5; entry 0
        /// starts play. Without trial the Unlock entry goes away and Exit moves to 4.
        /// </summary>
        const int Help = 1, HighScore = 2, Credits = 3, Unlock = 4, Exit = 5;

        /// <summary>
        /// Choose counts Down presses from entry 0 and then presses Enter. The selection must be on
        /// entry 0 first, which is why the loops below press Up to return to it.
        /// </summary>
        static void Choose(GameDriver driver, int entry)
        {
            for (int i = 0; i < entry; i++)
                driver.Press(Keys.Down);
            driver.Press(Keys.Enter);
        }

        [Fact]
        public void TheGameStartsOnTheLogoThenTheTitleOpensTheMainMenu()
        {
            using (GameDriver driver = new GameDriver())
            {
                Assert.IsType<LogoBackground>(driver.Top);
                // The logo is the first screen, and the title must follow within 400 frames. After
                // 60 more frames the title is still on top, so it waits for input before Enter
                // opens the main menu.
                Assert.True(driver.Until(() => driver.Top is BackgroundScreen, 400));
                driver.Frames(60);
                Assert.IsType<BackgroundScreen>(driver.Top);
                driver.Press(Keys.Enter);
                Assert.True(driver.Until(() => driver.Top is MainMenuScreen));
            }
        }

        [Fact]
        public void TheLogoIsSkippedWithA()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.Frames(10);
                // Enter after 10 frames must skip the logo, and the title must appear within 60
                // frames.
                driver.Press(Keys.Enter);
                Assert.True(driver.Until(() => driver.Top is BackgroundScreen, 60));
            }
        }

        [Fact]
        public void AnAJustBeforeTheLogoEndsLeadsToOneTitle()
        {
            using (GameDriver driver = new GameDriver())
            {
                LogoBackground logo = (LogoBackground)driver.Top;
                FieldInfo elapsed = typeof(LogoBackground).GetField("Elapsedtime", BindingFlags.NonPublic | BindingFlags.Instance);
                // Reflection reads the logo's private elapsed time. Enter is pressed once it
                // passes 2.7 s, close to the logo ending by itself. The single BackgroundScreen
                // shows that the skip and the timeout together did not open two titles.
                Assert.True(driver.Until(() => (TimeSpan)elapsed.GetValue(logo) > TimeSpan.FromSeconds(2.7)));
                driver.Press(Keys.Enter);
                driver.Frames(60);
                Assert.Single(driver.Screens.OfType<BackgroundScreen>());
            }
        }

        [Fact]
        public void UpAndDownMoveTheSelectionAroundTheSixEntries()
        {
            using (GameDriver driver = GameDriver.AtMainMenu())
            {
                MainMenuScreen menu = (MainMenuScreen)driver.Top;
                // Two Downs select entry 2. Three Ups go 1, 0 and then wrap to 5, the Exit entry.
                driver.Press(Keys.Down);
                driver.Press(Keys.Down);
                Assert.Equal(2, menu.SelectedEntry);
                driver.Press(Keys.Up);
                driver.Press(Keys.Up);
                driver.Press(Keys.Up);
                Assert.Equal(Exit, menu.SelectedEntry);
            }
        }

        [Fact]
        public void HelpShowsUntilBOrBack()
        {
            using (GameDriver driver = GameDriver.AtMainMenu())
            {
                // Escape and Tab both count as going back. The selection stays on Help after
                // returning, so one Up puts it back on entry 0 for the next pass.
                foreach (Keys back in new[] { Keys.Escape, Keys.Tab })
                {
                    Choose(driver, Help);
                    Assert.True(driver.Until(() => driver.Top?.GetType() == typeof(HelpScreen)));
                    driver.Press(back);
                    Assert.True(driver.Until(() => driver.Top is MainMenuScreen));
                    driver.Press(Keys.Up);
                }
            }
        }

        [Fact]
        public void CreditsShowUntilBOrBack()
        {
            using (GameDriver driver = GameDriver.AtMainMenu())
            {
                foreach (Keys back in new[] { Keys.Escape, Keys.Tab })
                {
                    Choose(driver, Credits);
                    Assert.True(driver.Until(() => driver.Top is CreditsScreen));
                    driver.Frames(30);
                    driver.Press(back);
                    Assert.True(driver.Until(() => driver.Top is MainMenuScreen));
                    // The same as for Help: three Ups take the selection from Credits back to
                    // entry 0.
                    for (int i = 0; i < Credits; i++)
                        driver.Press(Keys.Up);
                }
            }
        }

        [Fact]
        public void HighScoresBrowseTheSixArenasBothWays()
        {
            using (GameDriver driver = GameDriver.AtMainMenu())
            {
                Choose(driver, HighScore);
                Assert.True(driver.Until(() => driver.Top is HighScoreScreen));
                // Reflection reads the screen's private arena index.
                FieldInfo index = typeof(HighScoreScreen).GetField("index", BindingFlags.NonPublic | BindingFlags.Instance);
                GameScreen screen = driver.Top;
                driver.Frames(40);
                // From arena 0, Left wraps to 5. Two Rights then go 5 → 0 → 1. The 40-frame pauses
                // come before each key.
                driver.Press(Keys.Left, 1);
                Assert.Equal(5, (int)index.GetValue(screen));
                driver.Frames(40);
                driver.Press(Keys.Right, 1);
                driver.Frames(40);
                driver.Press(Keys.Right, 1);
                Assert.Equal(1, (int)index.GetValue(screen));
                driver.Frames(40);
                driver.Press(Keys.Escape);
                Assert.True(driver.Until(() => driver.Top is MainMenuScreen));
            }
        }

        [Fact]
        public void ExitAsksThenAEndsTheGame()
        {
            using (GameDriver driver = GameDriver.AtMainMenu())
            {
                Choose(driver, Exit);
                Assert.True(driver.Until(() => driver.Top is MessageBoxScreen));
                driver.Press(Keys.Enter);
                // Enter on the confirmation box must end the game.
                Assert.True(driver.Exited);
            }
        }

        [Fact]
        public void BOnTheMainMenuAsksAndBOnTheBoxStays()
        {
            using (GameDriver driver = GameDriver.AtMainMenu())
            {
                // Escape on the menu opens the confirmation box, and Escape on the box closes it.
                // Ten frames later the game must still be running.
                driver.Press(Keys.Escape);
                Assert.True(driver.Until(() => driver.Top is MessageBoxScreen));
                driver.Press(Keys.Escape);
                Assert.True(driver.Until(() => driver.Top is MainMenuScreen));
                driver.Frames(10);
                Assert.False(driver.Exited);
            }
        }

        [Fact]
        public void UnlockAsksTheLocalProfileToSignInToLive()
        {
            using (GameDriver driver = GameDriver.AtMainMenu())
            {
                // Console output is captured to check that choosing Unlock writes a sign-in
                // request. The finally block restores the console even if Choose throws.
                TextWriter console = Console.Out;
                StringWriter output = new StringWriter();
                Console.SetOut(output);
                try
                {
                    Choose(driver, Unlock);
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("sign", output.ToString(), StringComparison.OrdinalIgnoreCase);
                // The main menu must stay on top after the sign-in request.
                Assert.IsType<MainMenuScreen>(driver.Top);
            }
        }

        [Fact]
        public void OncePaidTheMenuRebuildsWithoutUnlock()
        {
            FieldInfo trial = typeof(Guide).GetField("isTrialMode", BindingFlags.NonPublic | BindingFlags.Static);
            using (GameDriver driver = GameDriver.AtMainMenu())
            {
                MainMenuScreen trialMenu = (MainMenuScreen)driver.Top;
                // Turning off Guide's private static trial flag must make the menu replace itself
                // with a new MainMenuScreen instance.
                trial.SetValue(null, false);
                try
                {
                    Assert.True(driver.Until(() => driver.Top is MainMenuScreen && driver.Top != trialMenu
                                                   && driver.Top.ScreenState == ScreenState.Active));
                    MainMenuScreen menu = (MainMenuScreen)driver.Top;
                    // Up from entry 0 wraps to the last entry, which must now be index 4.
                    driver.Press(Keys.Up);
                    Assert.Equal(Exit - 1, menu.SelectedEntry); // Exit, now the fifth entry
                }
                finally
                {
                    // The trial flag is static, so it is set back to true for any later test in
                    // the same process.
                    trial.SetValue(null, true);
                }
            }
        }
    }
}
