/*
 * Shows a centered "press A" prompt and waits for the first logical gamer to press A. On that
 * press it swaps the current music for the in-game music, sets the shared static
 * GameplayScreen.gamestate to Playing and exits itself. Fonts and the button texture come from a
 * private ContentManager that LoadContent creates and UnloadContent releases all at once.
 */
using System;

using SRandom = System.Random;

using EasyStorage;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace CYLATO
{
    internal class GameStartScreen : GameScreen
    {
        NetworkSession networkSession;
        ContentManager content;
        SpriteFont Font, FontOutline;
        Texture2D texA;

        public GameStartScreen(NetworkSession networkSession)
        {
            this.networkSession = networkSession;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            // The manager is built only once, so a repeated LoadContent reuses it, and one Unload
            // frees everything loaded through it.
            if (content == null)
                content = new ContentManager(Global.game.Services, "Content");

            Font = content.Load<SpriteFont>("gamefont");
            FontOutline = content.Load<SpriteFont>("outline");

            texA = content.Load<Texture2D>("textures\\xboxControllerButtonA");
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void HandleInput(InputState input)
        {
            // Only the pad mapped to logical gamer one is read; other controllers are ignored.
            int playerIndex = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);

            GamePadState gamePadState = input.LastGamePadStates[playerIndex];
            GamePadState gamePadState2 = input.CurrentGamePadStates[playerIndex];

            // The press counts only on the frame A goes from up to down, so an A still held from
            // the previous screen does not start the game.
            if (gamePadState2.IsButtonDown(Buttons.A) && gamePadState.IsButtonUp(Buttons.A))
            {
                Global.audioManager.StopMusic();
                Global.audioManager.PlayMusicIngame();
                GameplayScreen.gamestate = GameplayState.Playing;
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
            Vector2 pos = Vector2.Zero;

            sb.Begin();

            string prompt = "press       when ready";
            // Half the measured size is the origin, so the text is centered on pos. The run of
            // spaces leaves a gap in the prompt, and the A image is drawn at fixed pixel
            // coordinates rather than from SafeArea.
            Vector2 promptOrigin = FontOutline.MeasureString(prompt) / 2;

            pos.X = Global.SafeArea.Center.X;
            pos.Y = Global.SafeArea.Center.Y;
            sb.DrawString(FontOutline, prompt, pos, Color.White, 0,
                          promptOrigin, 1f, SpriteEffects.None, 0.5f);

            sb.Draw(texA, new Vector2(480, 320), Color.White);

            sb.End();

        }

    }
}
