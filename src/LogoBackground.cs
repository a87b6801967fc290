/*
 * Shows a full-screen logo splash that fades in from black and later fades back out. The screen
 * moves on to the background screen after 3 seconds, or sooner when any of the four gamepads
 * presses A. In the constructor, one interpolator ramps alpha up. A timer created with 2 then
 * starts a second interpolator that ramps alpha back down. Draw tints the texture by alpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYLATO
{
    internal class LogoBackground : GameScreen
    {
        ContentManager content;
        Texture2D backgroundTexture;

        /// <summary>
        /// Counts game time since the screen started. Update reads it for the 3-second exit.
        /// </summary>
        TimeSpan Elapsedtime;

        /// <summary>
        /// Brightness from 0 to 1, written only by the interpolator callbacks and used as the grey
        /// tint in Draw.
        /// </summary>
        float alpha;

        public LogoBackground()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            Elapsedtime = TimeSpan.Zero;

            Global.interpolators.Create(0, 1, delegate(Interpolator i)
            {
                alpha = MathHelper.Lerp(0, 1, i.Value);
            }, null);

            Global.timers.Create(2, false, delegate(Timer timer)
            {
                Global.interpolators.Create(0, 1, delegate(Interpolator i)
                {
                    // Lerp from 1 to 0 reverses the fade, so alpha goes down while i.Value goes
                    // up.
                    alpha = MathHelper.Lerp(1, 0, i.Value);
                }, null);
            });
        }

        public override void LoadContent()
        {
            if(content == null)
                content = new ContentManager(Global.game.Services, "Content");
            backgroundTexture = content.Load<Texture2D>("textures/logolive");
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void HandleInput(InputState input)
        {
            // Checks all four gamepad slots, so a press on any controller skips the splash.
            for (int i = 0; i < 4; i++)
            {
                if (input.CurrentGamePadStates[i].Buttons.A == ButtonState.Pressed && !IsExiting)
                {
                    this.ExitScreen();
                    Global.screenManager.AddScreen(new BackgroundScreen());
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            Elapsedtime += gameTime.ElapsedGameTime;

            if (Elapsedtime > TimeSpan.FromSeconds(3) && !IsExiting)
            {
                this.ExitScreen();
                Global.screenManager.AddScreen(new BackgroundScreen());
                // Resetting the timer stops the 3-second check from firing again on the updates
                // that run while this screen transitions off.
                Elapsedtime = TimeSpan.Zero;
            }

            // Passes false for coveredByOtherScreen, so the screen's transition does not respond
            // to being covered while the next screen is added.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Global.spriteBatch;

            Viewport viewport = Global.graphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            spriteBatch.Begin();
            // Tints with equal RGB, so at alpha 0 the logo draws black and at 1 it draws
            // unchanged.
            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(alpha, alpha, alpha));
            spriteBatch.End();
        }
    }
}
