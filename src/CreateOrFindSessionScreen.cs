/*
 * Joins a session of the given type, or creates one when none is found, registers it as the
 * game's NetworkSession service and goes to its lobby. Any failure is shown by a
 * NetworkErrorScreen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace CYLATO
{
    internal class CreateOrFindSessionScreen : GameScreen
    {
        const int maxLocalGamers = 1;
        const int maxGamers = 4;
        readonly NetworkSessionType sessionType;

        public CreateOrFindSessionScreen(NetworkSessionType sessionType)
        {
            this.sessionType = sessionType;
            IsPopup = true;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsExiting || !IsActive)
                return;

            ExitScreen();
            try
            {
                NetworkSession networkSession = NetworkSession.Find(sessionType, maxLocalGamers)
                    ?? NetworkSession.Create(sessionType, maxLocalGamers, maxGamers);
                Global.game.Services.AddService(typeof(NetworkSession), networkSession);
                LoadingScreen.Load(new BackgroundScreen(), new LobbyScreen(networkSession));
            }
            catch (Exception exception)
            {
                Global.screenManager.AddScreen(new NetworkErrorScreen(exception));
            }
        }
    }
}
