/*
 * Builds the main menu from one texture atlas. A content-loaded dictionary of named rectangles
 * gives each entry its normal and selected look. Play, Help, High Score and Credits each push
 * their screen on top. Exit asks for confirmation before the game ends. In trial mode an unlock
 * entry opens the marketplace, and Update replaces the menu with a fresh one once the trial ends,
 * so the unlock entry goes away.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace CYLATO
{
    internal class MainMenuScreen : MenuScreen
    {
        private Texture2D texture;
        private Dictionary<string, Rectangle> texrect;

        /// <summary>
        /// True only when this instance was built in trial mode, so Update can detect the move from
        /// trial to full.
        /// </summary>
        private bool isTrial;

        public MainMenuScreen()
            : base(Resources.MainMenu)
        {
            isTrial = false;
        }

        public override void LoadContent()
        {
            this.texture = Global.content.Load<Texture2D>("textures/menu00");
            // Each key named below must exist in this dictionary, or the lookup throws
            // KeyNotFoundException.
            texrect = Global.content.Load<Dictionary<string, Rectangle>>("menu00");

            var SinglePlayer = new MenuEntry(Resources.SinglePlayer, texture, texrect["play"], texrect["play_selected"]);
            var Help = new MenuEntry("Help", texture, texrect["help"], texrect["help_selected"]);
            var Highscore = new MenuEntry("highscore", texture, texrect["hscore"], texrect["hscore_selected"]);
            var Credits = new MenuEntry("Credits", texture, texrect["credit"], texrect["credit_selected"]);
            var Exit = new MenuEntry(Resources.Exit, texture, texrect["exit"], texrect["exit_selected"]);

            SinglePlayer.Selected += SinglePlayerMenuEntrySelected;
            Help.Selected += HelpMenuEntrySelected;
            Highscore.Selected += HiscoreMenuEntrySelected;
            Credits.Selected += CreditsMenuEntrySelected;
            // Exit uses the same handler as cancel, so both routes show the exit confirmation.
            Exit.Selected += OnCancel;

            MenuEntries.Add(SinglePlayer);
            MenuEntries.Add(Help);
            MenuEntries.Add(Highscore);
            MenuEntries.Add(Credits);

            // The unlock entry is added only in trial mode and always goes before Exit, so Exit
            // stays the last entry.
            if (Guide.IsTrialMode)
            {
                isTrial = true;
                var Unlock = new MenuEntry(Resources.PlayerMatch, texture, texrect["unlock0"], texrect["unlock1"]);
                Unlock.Selected += UnlockMenuEntrySelected;
                MenuEntries.Add(Unlock);
            }

            MenuEntries.Add(Exit);
        }

        private void SinglePlayerMenuEntrySelected(object sender, System.EventArgs e)
        {
            // Play goes straight to the stars mode and map selection without a mode chooser.
            Global.state = GameState.SINGLE;
            Global.gamemode = GameMode.STARS;

            Global.screenManager.AddScreen(new SelectMapScreen());
        }

        private void HelpMenuEntrySelected(object sender, System.EventArgs e)
        {
            Global.screenManager.AddScreen(new HelpScreen());
        }

        private void HiscoreMenuEntrySelected(object sender, System.EventArgs e)
        {
            Global.screenManager.AddScreen(new HighScoreScreen());
        }

        private void CreditsMenuEntrySelected(object sender, System.EventArgs e)
        {
            Global.screenManager.AddScreen(new CreditsScreen());
        }

        private void LiveMenuEntrySelected(object sender, System.EventArgs e)
        {
            this.CreateOrFindSession(NetworkSessionType.PlayerMatch);
        }

        private void UnlockMenuEntrySelected(object sender, System.EventArgs e)
        {
            // Does nothing while the Guide is already open.
            if ((!Guide.IsVisible))
            {
                SignedInGamer signedInGamer = Gamer.SignedInGamers[LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)];
                // The marketplace is offered only to a player signed in to Live whose profile may
                // buy content. Other signed-in players get a message box, and players who are not
                // signed in get the sign-in pane.
                if ((signedInGamer != null) && (signedInGamer.IsSignedInToLive))
                {
                    if ((signedInGamer.Privileges.AllowPurchaseContent))
                    {
                        Guide.ShowMarketplace(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                    }
                    else
                    {
                        Global.screenManager.AddScreen(new MessageBoxScreen("this profile is not allowed to purchase content"));
                    }
                }
                else
                {
                    // Opens the sign-in pane with one slot and without limiting it to online
                    // profiles.
                    Guide.ShowSignIn(1, false);
                }
            }
        }

        private void OptionsMenuEntrySelected(object sender, System.EventArgs e)
        {
        }

        private void CreateOrFindSession(NetworkSessionType sessionType)
        {
            ProfileSignInScreen ProfileSignIn = new ProfileSignInScreen(sessionType);
            // The session screen is pushed only after the profile sign-in screen raises
            // ProfileSignedIn.
            ProfileSignIn.ProfileSignedIn += (sender, e) =>
            {
                GameScreen screen = new CreateOrFindSessionScreen(sessionType);
                Global.screenManager.AddScreen(screen);
                Global.state = GameState.MENU;
            };
            Global.screenManager.AddScreen(ProfileSignIn);
        }

        protected override void OnCancel()
        {
            MessageBoxScreen messageBox = new MessageBoxScreen(Resources.ConfirmExitSample);
            messageBox.Accepted += ConfirmExitMessageBoxAccepted;
            Global.screenManager.AddScreen(messageBox);
        }

        private void ConfirmExitMessageBoxAccepted(object sender, System.EventArgs e)
        {
            Global.screenManager.Game.Exit();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Guide.IsTrialMode turns false after a purchase. The menu then replaces itself once,
            // and the new instance is built without the unlock entry.
            if (!Guide.IsTrialMode && isTrial)
            {
                isTrial = false;
                ExitScreen();
                Global.screenManager.AddScreen(new MainMenuScreen());
            }
        }
    }
}
