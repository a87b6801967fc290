/*
 * Makes sure logical player one has a signed-in profile before a session is created or found:
 * raises ProfileSignedIn and closes once there is one, otherwise opens the sign-in pane and waits.
 * B or Back gives up.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace CYLATO
{
    internal class ProfileSignInScreen : GameScreen
    {
        readonly NetworkSessionType sessionType;
        bool haveShownGuide;

        public event EventHandler<EventArgs> ProfileSignedIn;

        public ProfileSignInScreen(NetworkSessionType sessionType)
        {
            this.sessionType = sessionType;
            IsPopup = true;
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex = LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
            if (input.IsNewButtonPress(Buttons.B, playerIndex) || input.IsNewButtonPress(Buttons.Back, playerIndex))
                ExitScreen();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsExiting || !IsActive || Guide.IsVisible)
                return;

            if (Gamer.SignedInGamers[LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)] != null)
            {
                if (ProfileSignedIn != null)
                    ProfileSignedIn(this, EventArgs.Empty);
                ExitScreen();
            }
            else if (!haveShownGuide)
            {
                Guide.ShowSignIn(1, sessionType == NetworkSessionType.PlayerMatch);
                haveShownGuide = true;
            }
        }
    }
}
