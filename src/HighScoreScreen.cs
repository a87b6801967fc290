/*
 * Lets player one step through six levels with the D-pad or left stick, crossfading between level
 * pictures and listing seven high-score names with star counts for the chosen level. A shared
 * transition flag gates input: each step starts a 0.5-second interpolator that drives fade from 0
 * to 1 and resets the flag to 0 when it finishes, and input is read only while the flag is 0.
 * While a crossfade runs, the old and new pictures are both drawn and the score list is hidden;
 * Update clears oldindex once the flag is back to 0.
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
    /// The high score screen lets the player browse the levels
    /// and shows the best scores recorded for each of them.
    /// </summary>
    internal class HighScoreScreen : GameScreen
    {
        const string menuTitle = "high score";

        SpriteFont FontOutline;
        Texture2D texB;

        string[] mapname;
        Texture2D[] maps;

        Vector2 pos;

        /// <summary>
        /// index is the level shown; oldindex is the level fading out, or -1 when no crossfade is
        /// in progress.
        /// </summary>
        int oldindex, index;

        /// <summary>
        /// 0 means idle and accepting input, 1 fading in a level, 2 fading out on exit; fade runs
        /// from 0 to 1 and weights the new picture against the old.
        /// </summary>
        int transition;
        float fade;

        Color mapColor;
        Color imapColor;

        public HighScoreScreen()
            : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            FontOutline = Global.content.Load<SpriteFont>("outline");

            texB = Global.content.Load<Texture2D>("textures\\Bback");


            // Slot order fixes both the picture and, through index * 10, which high-score block is
            // listed, so maps and mapname must stay aligned with HighScores.hiscores.
            maps = new Texture2D[6];
            maps[0] = Global.content.Load<Texture2D>("textures\\map01");
            maps[1] = Global.content.Load<Texture2D>("textures\\map06");
            maps[2] = Global.content.Load<Texture2D>("textures\\map02");
            maps[3] = Global.content.Load<Texture2D>("textures\\map03");
            maps[4] = Global.content.Load<Texture2D>("textures\\map04");
            maps[5] = Global.content.Load<Texture2D>("textures\\map05");

            mapname = new string[6];
            mapname[0] = "< basement #1 >";
            mapname[1] = "< basement #2 >";
            mapname[2] = "< warehouse #1 >";
            mapname[3] = "< warehouse #2 >";
            mapname[4] = "< laboratory #1 >";
            mapname[5] = "< laboratory #2 >";

            index = 0;
            oldindex = -1;

            transition = 1;
            fade = 0;

            // Opening fade-in: transition stays 1 until this interpolator finishes, so input is
            // ignored for the first half second.
            Global.interpolators.Create(0f, 1f, 0.5f, InterpolatorScales.Linear, i => fade = i.Value, i => transition = 0);

            pos = new Vector2();
            // Centers a 510-pixel-wide area horizontally in the safe area, 310 pixels above its
            // bottom.
            pos.X = Global.SafeArea.X + (Global.SafeArea.Width - 510) / 2;
            pos.Y = Global.SafeArea.Y + Global.SafeArea.Height - 340 + 30;
        }

        public override void UnloadContent()
        {
        }

        public override void HandleInput(InputState input)
        {
            int playerIndex = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);

            GamePadState gamePadState = input.LastGamePadStates[playerIndex];
            GamePadState gamePadState2 = input.CurrentGamePadStates[playerIndex];

            // All input is skipped while a fade runs. This also limits a held stick to one level
            // per half second, since it fires again as soon as the flag resets.
            if (transition == 0)
            {
                // if so transition back to the calling menu
                if (gamePadState2.Buttons.B == ButtonState.Pressed || gamePadState2.Buttons.Back == ButtonState.Pressed)
                {
                    ExitScreen();

                    // The exit fade drives fade from 1 down to 0 while the screen's own
                    // transition-off runs.
                    transition = 2;
                    Global.interpolators.Create(0f, 1f, 0.5f, InterpolatorScales.Linear, i => fade = 1f - i.Value, i => transition = 0);
                }

                if (gamePadState2.DPad.Right == ButtonState.Pressed || gamePadState2.ThumbSticks.Left.X > 0.3f)
                {
                    oldindex = index;
                    index++;
                    // Wraps so the six levels form a ring: right from 5 goes to 0, and left from 0
                    // goes to 5 below.
                    if (index > 5) index = 0;

                    transition = 1;
                    fade = 0;
                    Global.interpolators.Create(0f, 1f, 0.5f, InterpolatorScales.Linear, i => fade = i.Value, i => transition = 0);
                }
                if (gamePadState2.DPad.Left == ButtonState.Pressed || gamePadState2.ThumbSticks.Left.X < -0.3f)
                {
                    oldindex = index;
                    index--;
                    if (index < 0) index = 5;

                    transition = 1;
                    fade = 0;
                    Global.interpolators.Create(0f, 1f, 0.5f, InterpolatorScales.Linear, i => fade = i.Value, i => transition = 0);
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                               bool coveredByOtherScreen)
        {
            // Once the crossfade's interpolator has reset transition, the old picture is dropped,
            // so Draw goes back to the single-picture view with scores.
            if (transition == 0)
                oldindex = -1;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = Global.spriteBatch;
            SpriteFont spriteFont = Global.spriteFont;

            Viewport viewport = Global.graphicsDevice.Viewport;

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

            Vector2 textPosition = new Vector2(500f, 340f); textPosition.X = Global.SafeArea.X + Global.SafeArea.Width / 2;
            titleOrigin = spriteFont.MeasureString(mapname[index]) / 2;
            Color textColor = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha, TransitionAlpha);
            sb.DrawString(spriteFont, mapname[index], textPosition, textColor, 0,
                          titleOrigin, 0.8f, SpriteEffects.None, 0);


            // Both colours are lerps from transparent: at fade 0.25 the new map draws at 25% and
            // the old one at 75%.
            mapColor = Color.Lerp(Color.Transparent, Color.White, fade);
            imapColor = Color.Lerp(Color.Transparent, Color.White, 1f - fade);

            if (oldindex != -1)
            {
                sb.Draw(maps[oldindex], pos, imapColor);
                sb.Draw(maps[index], pos, mapColor);
            }
            else
            {
                sb.Draw(maps[index], pos, mapColor);

                // Each level owns a block of ten entries in HighScores.hiscores. Level 2 starts at
                // 20, and only its first seven, 20 to 26, are listed.
                int ind = index * 10;

                Color statsColor = textColor;
                // Clearing blue turns the list yellow and keeps the fade alpha.
                statsColor.B = 0;
                for (int y = 0; y < 7; y++)
                {
                    String str = y.ToString();
                    titleOrigin = FontOutline.MeasureString(str) / 2f;
                    textPosition.X = Global.SafeArea.X + 200;
                    // Rows are spaced by titleOrigin.Y, which is half the measured height and so
                    // matches the 0.5 draw scale.
                    textPosition.Y = Global.SafeArea.Y + 310 + (titleOrigin.Y * y);

                    sb.DrawString(FontOutline, str, textPosition, statsColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

                    str = "." + HighScores.hiscores[ind + y].name + "(" + HighScores.hiscores[ind + y].stars + ")";
                    titleOrigin = FontOutline.MeasureString(str) / 2f;
                    textPosition.X = Global.SafeArea.X + 230;
                    sb.DrawString(FontOutline, str, textPosition, statsColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

                }
            }


            textPosition.X = Global.SafeArea.X + (Global.SafeArea.Width - texB.Width) / 2;
            textPosition.Y = Global.SafeArea.Y + Global.SafeArea.Height - texB.Height;
            sb.Draw(texB, textPosition, textColor);


            sb.End();

        }
    }
}
