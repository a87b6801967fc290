/*
 * Displays a full-screen help image with a title and a back-button hint, all faded by the screen's
 * transition, and exits when player one has B or Back down. It loads through the shared
 * Global.content, so UnloadContent has nothing of its own to release.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    /// <summary>
    /// The help screen shows the help text image until the player
    /// presses B or Back.
    /// </summary>
    internal class HelpScreen : GameScreen
    {
        /// <summary>
        /// Protected, so a subclass can show another title or image through the same layout.
        /// </summary>
        protected string menuTitle = "help";
        protected string textureName = "textures\\help_txt";
        Texture2D tex;
        Texture2D texB;

        public HelpScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            tex     = Global.content.Load<Texture2D>(textureName);
            texB    = Global.content.Load<Texture2D>("textures\\Bback");
        }

        public override void UnloadContent()
        {
        }

        public override void HandleInput(InputState input)
        {
            int playerIndex = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);

            GamePadState gamePadState = input.LastGamePadStates[playerIndex];
            GamePadState gamePadState2 = input.CurrentGamePadStates[playerIndex];

            // if so transition back to the calling menu
            if (gamePadState2.Buttons.B == ButtonState.Pressed || gamePadState2.Buttons.Back == ButtonState.Pressed)
            {
                ExitScreen();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                               bool coveredByOtherScreen)
        {

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = Global.spriteBatch;
            SpriteFont spriteFont = Global.spriteFont;

            Viewport viewport = Global.graphicsDevice.Viewport;

            // Squaring TransitionPosition eases the slide: at 0.5 the title rises 0.25 * 100 = 25
            // pixels, and at 1 it rises the full 100.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);


            sb.Begin();

            // Center the text in the viewport.
            Vector2 titlePosition = new Vector2(viewport.Width / 2, 260);
            Vector2 titleOrigin = spriteFont.MeasureString(menuTitle) / 2;
            Color titleColor = new Color(192, 192, 192) * TransitionAlpha;
            float titleScale = 1.25f;

            titlePosition.Y -= transitionOffset * 100;

            sb.DrawString(spriteFont, menuTitle, titlePosition, titleColor, 0,
                          titleOrigin, titleScale, SpriteEffects.None, 0);

            // Every channel, alpha included, scales with TransitionAlpha, which suits
            // SpriteBatch's default premultiplied blending, so the image fades out rather than
            // only darkening.
            Color color = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha, TransitionAlpha);

            sb.Draw(tex, Vector2.Zero, color);

            Vector2 pos = Vector2.Zero;
            // Centers the hint horizontally in the safe area and puts its bottom edge on the safe
            // area's bottom.
            pos.X = Global.SafeArea.X + (Global.SafeArea.Width - texB.Width) / 2;
            pos.Y = Global.SafeArea.Y + Global.SafeArea.Height - texB.Height;
            sb.Draw(texB, pos, color);

            
            sb.End();

        }

    }
}
