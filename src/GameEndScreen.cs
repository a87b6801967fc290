/*
 * Shows the end-of-match results screen. LoadContent starts the results music and sorts player
 * indices by star count, and Draw uses that order to list players from most stars to fewest,
 * centered in the safe area, with a button texture at the bottom. When the first logical gamer
 * presses Start, stars for players who are not bots go into the high score table for this map and
 * are saved. Gameplay state is then reset, and control passes either to the network session (host
 * only) or to a freshly loaded menu stack.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace CYLATO
{
    class GameEndScreen : GameScreen
    {
        NetworkSession networkSession;
        ContentManager content;
        SpriteFont Font, FontOutline;
        Texture2D texA;
        int map;
        /// <summary>
        /// playersort holds star counts as sort keys, and playerindices is reordered with it so
        /// that it maps ascending rank to a player index.
        /// </summary>
        int[] playersort = new int[4];
        int[] playerindices = new int[4];

        public GameEndScreen(int map,NetworkSession networkSession)
        {
            this.map = map;
            this.networkSession = networkSession;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(Global.game.Services, "Content");
            Global.audioManager.StopMusic();
            Global.audioManager.PlayMusic("results");

            Font = content.Load<SpriteFont>("gamefont");
            FontOutline = content.Load<SpriteFont>("outline");
            texA = content.Load<Texture2D>("textures\\Aok");
            for (int i = 0; i < Global.players.Length; i++)
            {
                playersort[i] = Global.players[i].stars;
                playerindices[i] = i;
            }
            // Sorting keys and items together moves the indices in step. For example, stars
            // {3,7,5,1} with indices {0,1,2,3} give indices {3,0,2,1}, so the last entry is the
            // top scorer.
            Array.Sort(playersort, playerindices);
        }
        public override void UnloadContent()
        {
            content.Unload();
        }
        public override void HandleInput(InputState input)
        {
            // Start fires only on the frame the button goes from up to down, so holding it does
            // not repeat the save and screen change.
            int playerindex = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
            GamePadState gpsLast = input.LastGamePadStates[playerindex];
            GamePadState gps = input.CurrentGamePadStates[playerindex];
            if (gps.IsButtonDown(Buttons.Start) && gpsLast.IsButtonUp(Buttons.Start))
            {
                for (int i = 0; i < Global.players.Length; i++)
                {
                    if (!Global.players[i].isBot)
                        HighScores.Insert(map, Global.players[i].name, Global.players[i].stars);
                }
                HighScores.Save();
                GameplayScreen.gamestate = GameplayState.clear;
                Global.state = GameState.SINGLE;
                // In a network session only the host calls EndGame; local play loads the menu
                // screens directly instead.
                if (networkSession != null)
                {
                    if (networkSession.IsHost)
                        networkSession.EndGame();
                }
                else
                    LoadingScreen.Load(new GameScreen[] { new BackgroundScreen(), new MainMenuScreen(), new SelectMapScreen() });
            }
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = Global.spriteBatch;
            Vector2 pos = Vector2.Zero;
            Vector2 StringSize = Vector2.Zero;
            // The first pass finds the largest width and height over all lines so the whole block
            // can be centered.
            for (int i = 0; i < Global.players.Length; i++)
            {
                // i2 walks the sorted indices from the end, so i = 0 is the player with the most
                // stars.
                int i2 = Global.players.Length - i - 1;
                string s = Global.players[playerindices[i2]].name + "..." + Global.players[playerindices[i2]].stars;
                Vector2 StringSize2 = FontOutline.MeasureString(s);
                if (StringSize.X < StringSize2.X)
                    StringSize.X = StringSize2.X;
                if (StringSize.Y < StringSize2.Y)
                    StringSize.Y = StringSize2.Y;
            }
            sb.Begin();

            // With SafeArea X=64, Width=1152 and a widest line of 300, the left edge is 64 + (1152
            // - 300) / 2 = 490.
            pos.X = Global.SafeArea.X + (Global.SafeArea.Width - StringSize.X) / 2;
            pos.Y = Global.SafeArea.Y + (Global.SafeArea.Height - StringSize.Y) / 2;
            for (int i = 0; i < Global.players.Length; i++)
            {
                int i2 = Global.players.Length - i - 1;
                string s = (i + 1) + "." + Global.players[playerindices[i2]].name + "(" + Global.players[playerindices[i2]].stars + ")";
                Vector2 StringSize2 = FontOutline.MeasureString(s);
                // First place is drawn at scale 1 and every other line at 0.5. Y advances by the
                // scaled height so that lines do not overlap.
                if (i == 0)
                {
                    sb.DrawString(FontOutline, s, pos, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    pos.Y += StringSize2.Y;
                }
                else
                {
                    sb.DrawString(FontOutline, s, pos, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.5f);
                    pos.Y += StringSize2.Y*0.5f;
                }

            }
            Vector2 buttonPosition = Vector2.Zero;
            buttonPosition.X = Global.SafeArea.X + (Global.SafeArea.Width - texA.Width) / 2;
            // The texture is centered horizontally and its bottom touches the safe area's bottom
            // edge.
            buttonPosition.Y = Global.SafeArea.Y + Global.SafeArea.Height - texA.Height;
            sb.Draw(texA, buttonPosition, Color.White);
            sb.End();
        }
    }
}
