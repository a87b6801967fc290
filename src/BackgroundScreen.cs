/*
 * The title, and the backdrop that stays beneath the menus. While it is the top screen it waits
 * for Start or A on any of the four pads, makes that pad logical player one and opens the main
 * menu. It never hides when covered, so the menus are drawn over it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYLATO
{
    internal class BackgroundScreen : GameScreen
    {
        const string title = "CYLATO";
        const string prompt = "Press START";
        bool hasFocus;

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void HandleInput(InputState input)
        {
            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                PlayerIndex playerIndex = (PlayerIndex)i;
                if (input.IsNewButtonPress(Buttons.Start, playerIndex) || input.IsNewButtonPress(Buttons.A, playerIndex))
                {
                    LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, playerIndex);
                    Global.screenManager.AddScreen(new MainMenuScreen());
                    return;
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            hasFocus = !otherScreenHasFocus;
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Global.spriteBatch;
            SpriteFont font = Global.spriteFont;
            Color color = Color.White * TransitionAlpha;

            spriteBatch.Begin();
            Vector2 position = new Vector2(Global.SafeArea.Center.X, Global.SafeArea.Y + 40);
            spriteBatch.DrawString(font, title, position, color, 0, font.MeasureString(title) / 2, 2, SpriteEffects.None, 0);
            if (hasFocus)
            {
                position.Y = Global.SafeArea.Center.Y + 120;
                spriteBatch.DrawString(font, prompt, position, color, 0, font.MeasureString(prompt) / 2, 1, SpriteEffects.None, 0);
            }
            spriteBatch.End();
        }
    }
}
