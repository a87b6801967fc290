/*
 * The credits screen: its title and the credits image until the player presses B or Back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYLATO
{
    internal class CreditsScreen : GameScreen
    {
        const string menuTitle = "credits";
        Texture2D tex;
        Texture2D texB;

        public CreditsScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            tex = Global.content.Load<Texture2D>("textures\\credits");
            texB = Global.content.Load<Texture2D>("textures\\Bback");
        }

        public override void HandleInput(InputState input)
        {
            int playerIndex = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];
            if (gamePadState.Buttons.B == ButtonState.Pressed || gamePadState.Buttons.Back == ButtonState.Pressed)
                ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = Global.spriteBatch;
            SpriteFont spriteFont = Global.spriteFont;
            Viewport viewport = Global.graphicsDevice.Viewport;
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            Color color = Color.White * TransitionAlpha;

            sb.Begin();
            sb.Draw(tex, Vector2.Zero, color);
            Vector2 titlePosition = new Vector2(viewport.Width / 2, 260 - transitionOffset * 100);
            sb.DrawString(spriteFont, menuTitle, titlePosition, new Color(192, 192, 192) * TransitionAlpha, 0,
                          spriteFont.MeasureString(menuTitle) / 2, 1.25f, SpriteEffects.None, 0);
            Vector2 pos = new Vector2(Global.SafeArea.X + (Global.SafeArea.Width - texB.Width) / 2,
                                      Global.SafeArea.Y + Global.SafeArea.Height - texB.Height);
            sb.Draw(texB, pos, color);
            sb.End();
        }
    }
}
