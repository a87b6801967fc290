/*
 * Leaves the game's network session: after the player confirms, the session is left, dropped from
 * the game's services and the main menu is loaded again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace CYLATO
{
    internal static class NetworkSessionComponent
    {
        public static void LeaveSession(PlayerIndex playerIndex)
        {
            MessageBoxScreen confirm = new MessageBoxScreen(Resources.ConfirmQuitGame);
            confirm.Accepted += (sender, e) =>
            {
                NetworkSession networkSession = (NetworkSession)Global.game.Services.GetService(typeof(NetworkSession));
                Global.game.Services.RemoveService(typeof(NetworkSession));
                if (networkSession != null)
                    networkSession.Dispose();
                LoadingScreen.Load(new BackgroundScreen(), new MainMenuScreen());
            };
            Global.screenManager.AddScreen(confirm);
        }
    }
}
