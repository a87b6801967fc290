/*
 * Builds the pause menu with its entries chosen by whether a network session was passed in. Resume
 * is always first. Solo play gets a confirmed quit that goes back to the main menu through the
 * loading screen. Networked play gets return-to-lobby for the host only, and a leave/end session
 * entry whose label depends on whether the player is the host.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace CYLATO
{
    internal class PauseMenuScreen : MenuScreen
    {
        /// <summary>
        /// Null means solo play, and LoadContent decides which entries to build on this.
        /// </summary>
        private NetworkSession networkSession;
        private Texture2D texture;
        private Dictionary<string, Rectangle> texrect;

        public PauseMenuScreen(NetworkSession networkSession)
            : base(Resources.Paused)
        {
            this.networkSession = networkSession;
        }

        public override void LoadContent()
        {
            texture = Global.content.Load<Texture2D>("textures/menu00");
            texrect = Global.content.Load<Dictionary<string, Rectangle>>("menu00");

            MenuEntry ResumeGame = new MenuEntry(Resources.ResumeGame, texture,
                texrect["menu_resumegame0"], texrect["menu_resumegame1"]);
            // Resume uses the cancel handler, so choosing it does the same as backing out of the
            // pause menu.
            ResumeGame.Selected += OnCancel;
            MenuEntries.Add(ResumeGame);

            if (networkSession == null)
            {
                MenuEntry quitGame = new MenuEntry(Resources.QuitGame, texture,
                texrect["menu_quitgame0"], texrect["menu_quitgame1"]);
                quitGame.Selected += QuitGameMenuEntrySelected;
                MenuEntries.Add(quitGame);
            }
            else
            {
                if (networkSession.IsHost)
                {
                    MenuEntry ReturnToLobby = new MenuEntry(Resources.ReturnToLobby,
                    texture, texrect["returnlobby0"], texrect["returnlobby1"]);
                    ReturnToLobby.Selected += ReturnToLobbyMenuEntrySelected;
                    MenuEntries.Add(ReturnToLobby);
                }

                string text = (networkSession.IsHost) ? Resources.EndSession : Resources.LeaveSession;
                MenuEntry endSession = new MenuEntry(text, texture, texrect["leavesession0"], texrect["leavesession1"]);
                endSession.Selected += LeaveSessionMenuEntrySelected;
                MenuEntries.Add(endSession);
            }
        }

        private void QuitGameMenuEntrySelected(object sender, System.EventArgs e)
        {
            MessageBoxScreen messageBox = new MessageBoxScreen(Resources.ConfirmQuitGame);
            messageBox.Accepted += ConfirmQuitMessageBoxAccepted;
            Global.screenManager.AddScreen(messageBox);
        }

        private void ConfirmQuitMessageBoxAccepted(object sender, System.EventArgs e)
        {
            // Clears the gameplay state before loading, so the next game does not start from the
            // abandoned one.
            GameplayScreen.gamestate = GameplayState.clear;
            Global.state = GameState.MENU;
            // LoadingScreen.Load exits every current screen, including gameplay and this menu,
            // before the background and main menu are loaded.
            LoadingScreen.Load(new BackgroundScreen(), new MainMenuScreen());
        }

        private void ReturnToLobbyMenuEntrySelected(object sender, System.EventArgs e)
        {
            // EndGame is called only while the session is Playing, so selecting the entry in any
            // other state does nothing.
            if (networkSession.SessionState == NetworkSessionState.Playing)
            {
                networkSession.EndGame();
            }
        }

        private void LeaveSessionMenuEntrySelected(object sender, System.EventArgs e)
        {
            // Leaves the session for the player at logical index one.
            NetworkSessionComponent.LeaveSession(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
        }
    }
}
