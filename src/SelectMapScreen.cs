/*
 * Runs the arena picker: LoadContent loads six preview textures (locked variants in trial mode)
 * and their names, then starts a half-second fade-in. HandleInput steps a wrapping slot index with
 * the pad or left stick and starts a new fade each time. The A button hands a GameplayScreen for
 * the chosen slot to LoadingScreen. Every fade is driven by a Global.interpolators callback that
 * writes fade and then clears transition, which gates navigation. Draw cross-fades the previous
 * preview out and the current one in while oldindex is set, and Update clears oldindex once the
 * fade has finished.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input.Touch;

namespace CYLATO
{
    class SelectMapScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Drawn centred near the top of the screen, scaled by 1.25 and slid upward as the screen
        /// transitions.
        /// </summary>
        const string menuTitle = "select arena";

        /// <summary>
        /// texA is drawn with its right edge at the safe area's centre and texB with its left edge
        /// there, both bottom-aligned and faded with the screen.
        /// </summary>
        Texture2D texA;
        Texture2D texB;

        /// <summary>
        /// Parallel arrays indexed by index (0..5); the name and preview in the same slot must
        /// describe the same arena.
        /// </summary>
        string[] mapname;
        Texture2D[] maps;

        /// <summary>
        /// Top-left corner of the preview image, computed once in LoadContent from the safe area.
        /// </summary>
        Vector2 pos;

        /// <summary>
        /// Slot of the preview being faded out, or -1 when nothing is fading out, in which case
        /// Draw shows only the current preview.
        /// </summary>
        int oldindex = 0;
        int index = 0;
        /// <summary>
        /// 0 means idle and accepting navigation, 1 means a new preview is fading in, and 2 means
        /// the screen is fading out after exit; any nonzero value blocks left, right, B and Back.
        /// </summary>
        int transition = 0;
        /// <summary>
        /// Runs from 0 to 1 during a fade; the current preview is drawn with alpha fade and the old
        /// one with 1 - fade.
        /// </summary>
        float fade = 0;

        Color mapColor;
        Color imapColor;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public SelectMapScreen()
        {
            // These match the 0.5-second interpolators used for the preview fades.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            texA = Global.content.Load<Texture2D>("textures\\Aselect");
            texB = Global.content.Load<Texture2D>("textures\\Bback");

            maps = new Texture2D[6];

            maps[0] = Global.content.Load<Texture2D>("textures\\map01");
            // In trial mode slots 1-5 show locked artwork, and HandleInput repeats the same check
            // so those slots cannot be started either.
            if (Guide.IsTrialMode == true)
            {
                maps[1] = Global.content.Load<Texture2D>("textures\\map06locked");
                maps[2] = Global.content.Load<Texture2D>("textures\\map02locked");
                maps[3] = Global.content.Load<Texture2D>("textures\\map03locked");
                maps[4] = Global.content.Load<Texture2D>("textures\\map04locked");
                maps[5] = Global.content.Load<Texture2D>("textures\\map05locked");
            }
            else
            {
                // Slot order is map01, map06, map02, map03, map04, map05; the switch in
                // HandleInput must load the same order.
                maps[1] = Global.content.Load<Texture2D>("textures\\map06");
                maps[2] = Global.content.Load<Texture2D>("textures\\map02");
                maps[3] = Global.content.Load<Texture2D>("textures\\map03");
                maps[4] = Global.content.Load<Texture2D>("textures\\map04");
                maps[5] = Global.content.Load<Texture2D>("textures\\map05");
            }

            mapname = new string[6];

            mapname[0] = "< basement #1 >";
            mapname[1] = "< basement #2 >";
            mapname[2] = "< warehouse #1 >";
            mapname[3] = "< warehouse #2 >";
            mapname[4] = "< laboratory #1 >";
            mapname[5] = "< laboratory #2 >";

            index = 0;
            // -1 so the first fade shows only slot 0 coming in, with no previous preview behind
            // it.
            oldindex = -1;

            transition = 1;
            fade = 0.0f;

            // Linear 0 to 1 over 0.5 s; the completion callback sets transition back to 0, so
            // navigation stays ignored until the first preview is fully shown.
            Global.interpolators.Create(0, 1, 0.5f, InterpolatorScales.Linear, i => { fade = i.Value; }, i => { transition = 0; });

            pos = new Vector2();
            // Centres a 510-pixel-wide preview horizontally and puts its top 310 pixels above the
            // safe area's bottom.
            pos.X = Global.SafeArea.X + (Global.SafeArea.Width - 510) / 2;
            pos.Y = Global.SafeArea.Y + Global.SafeArea.Height - 340 + 30;
        }

        public override void UnloadContent()
        {
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Only the pad of the gamer who is logical player one is read, converted to an int to
            // index the InputState arrays.
            int playerIndex = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
            GamePadState lastGamepadState = input.LastGamePadStates[playerIndex];
            GamePadState gamepadState = input.CurrentGamePadStates[playerIndex];

            // same controller for every screen that wants to check if this is exit time
            if (transition == 0)
            {
                if (gamepadState.Buttons.B == ButtonState.Pressed || gamepadState.Buttons.Back == ButtonState.Pressed)
                {
                    // transition = 2 blocks further navigation, and the fade-out interpolator
                    // brings fade back to 0 before clearing it.
                    ExitScreen();
                    transition = 2;

                    Global.interpolators.Create(0, 1, 0.5f, InterpolatorScales.Linear, i => { fade = 1.0f - i.Value; }, i => { transition = 0; });
                }
                // This tests the held state rather than a fresh press, so holding right keeps
                // stepping, but only once each 0.5 s fade ends and transition returns to 0.
                if (gamepadState.DPad.Right == ButtonState.Pressed || gamepadState.ThumbSticks.Left.X > 0.3f)
                {
                    oldindex = index;
                    index++;
                    // Wraps from the last slot back to 0.
                    if (index > 5)
                    {
                        index = 0;
                    }

                    // oldindex keeps the previous slot so Draw can cross-fade from it while fade
                    // rises from 0.
                    transition = 1;
                    fade = 0.0f;

                    Global.interpolators.Create(0, 1, 0.5f, InterpolatorScales.Linear, i => { fade = i.Value; }, i => { transition = 0; });
                }
                if (gamepadState.DPad.Left == ButtonState.Pressed || gamepadState.ThumbSticks.Left.X < -0.3f)
                {
                    oldindex = index;
                    index--;
                    if (index < 0)
                    {
                        // Wraps from slot 0 to the last slot.
                        index = 5;
                    }

                    transition = 1;
                    fade = 0.0f;

                    Global.interpolators.Create(0, 1, 0.5f, InterpolatorScales.Linear, i => { fade = i.Value; }, i => { transition = 0; });
                }
            }

            // A button, select map    
            // check also for locked map        
            if (gamepadState.IsButtonDown(Buttons.A) && lastGamepadState.IsButtonUp(Buttons.A))
            {
                // In trial mode only case 0 loads anything; the other cases do nothing, which
                // leaves the player on this screen.
                switch (index)
                {
                    case 0:
                        LoadingScreen.Load(new GameScreen[] { new GameplayScreen(null, "map01") });
                        break;
                    case 1:
                        if (Guide.IsTrialMode == false)
                        {
                            LoadingScreen.Load(new GameScreen[] { new GameplayScreen(null, "map06") });
                        }
                        break;
                    case 2:
                        if (Guide.IsTrialMode == false)
                        {
                            LoadingScreen.Load(new GameScreen[] { new GameplayScreen(null, "map02") });
                        }
                        break;
                    case 3:
                        if (Guide.IsTrialMode == false)
                        {
                            LoadingScreen.Load(new GameScreen[] { new GameplayScreen(null, "map03") });
                        }
                        break;
                    case 4:
                        if (Guide.IsTrialMode == false)
                        {
                            LoadingScreen.Load(new GameScreen[] { new GameplayScreen(null, "map04") });
                        }
                        break;
                    case 5:
                        if (Guide.IsTrialMode == false)
                        {
                            LoadingScreen.Load(new GameScreen[] { new GameplayScreen(null, "map05") });
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (transition == 0)
            {
                // With no fade running, dropping the old slot makes Draw show only the current
                // preview at full fade.
                oldindex = -1;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = Global.spriteBatch;
            SpriteFont titleFont = Global.spriteFont;
            Viewport viewport = Global.graphicsDevice.Viewport;

            // Squaring eases the slide.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            batch.Begin();

            // where we draw all things name and description    
            Vector2 position = new Vector2(viewport.Width / 2, 260);

            // title text
            Vector2 titleOrigin = titleFont.MeasureString(menuTitle) / 2;
            Color titleColor = new Color(192, 192, 192) * TransitionAlpha;
            float titleScale = 1.25f;
            position.Y -= transitionOffset * 100;
            batch.DrawString(titleFont, menuTitle, position, titleColor, 0, titleOrigin, titleScale, SpriteEffects.None, 0);

            // X is replaced at once by the safe-area centre; only the Y of 340 is kept for the map
            // name.
            position = new Vector2(500, 340);
            position.X = Global.SafeArea.X + Global.SafeArea.Width / 2;

            Vector2 mapnameOrigin = titleFont.MeasureString(mapname[index]) / 2;
            // Every channel is TransitionAlpha, and the two textures at the bottom reuse this
            // colour so they fade with the screen.
            Color mapnameColor = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha, TransitionAlpha);
            batch.DrawString(titleFont, mapname[index], position, mapnameColor, 0, mapnameOrigin, 0.8f, SpriteEffects.None, 0);

            // draw both map        
            mapColor = Color.Lerp(Color.Transparent, Color.White, fade);
            imapColor = Color.Lerp(Color.Transparent, Color.White, 1.0f - fade);

            if (oldindex != -1)
            {
                // The old preview is drawn first so the incoming one is layered over it.
                batch.Draw(maps[oldindex], pos, imapColor);
                batch.Draw(maps[index], pos, mapColor);
            }
            else
            {
                batch.Draw(maps[index], pos, mapColor);
            }

            // background
            position.X = Global.SafeArea.X + Global.SafeArea.Width / 2 - texA.Width;
            position.Y = Global.SafeArea.Y + Global.SafeArea.Height - texA.Height;
            batch.Draw(texA, position, mapnameColor);

            position.X = Global.SafeArea.X + Global.SafeArea.Width / 2;
            position.Y = Global.SafeArea.Y + Global.SafeArea.Height - texB.Height;
            batch.Draw(texB, position, mapnameColor);

            batch.End();
        }

        #endregion
    }
}
