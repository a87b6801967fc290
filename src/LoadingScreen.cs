/*
 * Shows a loading screen between two sets of screens and keeps it animated while those screens are
 * added. Load stops the music, starts the loading track, exits every current screen and pushes a
 * LoadingScreen. Draw notices once this screen is active and alone, and Update then starts a
 * background thread and adds the waiting screens on the game thread. At about 30 frames a second,
 * the background thread redraws this screen, the message display and the network session, so none
 * of them freeze. Once the screens are added, the thread is signalled, joined and the game clock
 * is reset.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;

namespace CYLATO
{
    internal class LoadingScreen : GameScreen
    {
        /// <summary>
        /// Created on first LoadContent and reused after that; it holds only the controller
        /// picture.
        /// </summary>
        ContentManager content;
        /// <summary>
        /// Set by Draw and read by Update, so the handover waits until every exited screen has left
        /// the manager.
        /// </summary>
        bool otherScreensAreGone;
        GameScreen[] screensToLoad;

        Thread backgroundThread;
        /// <summary>
        /// Manual-reset event: once Set, every later WaitOne in the worker loop returns true at
        /// once, so the loop cannot start another pass.
        /// </summary>
        EventWaitHandle backgroundThreadExit;
        GraphicsDevice graphicsDevice;
        /// <summary>
        /// Taken from the game services and may be null. UpdateNetworkSession clears it if an
        /// update throws.
        /// </summary>
        NetworkSession networkSession;

        IMessageDisplay messageDisplay;

        /// <summary>
        /// Captured just before the worker starts, so worker frames continue the game's total time
        /// from that point.
        /// </summary>
        GameTime loadStartTime;
        TimeSpan loadElapsed;
        TimeSpan loadAnimationTimer;

        private Texture2D controls;

        /// <summary>
        /// Private: the only way to build one is through Load, which first clears the other
        /// screens.
        /// </summary>
        private LoadingScreen(GameScreen[] screensToLoad)
        {
            this.screensToLoad = screensToLoad;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);

            backgroundThread = new Thread(BackgroundWorkerThread);
            backgroundThreadExit = new ManualResetEvent(false);

            graphicsDevice = Global.screenManager.GraphicsDevice;

            IServiceProvider serviceProvider = Global.screenManager.Game.Services;

            networkSession = (NetworkSession)serviceProvider.GetService(typeof(NetworkSession));

            messageDisplay = (IMessageDisplay)serviceProvider.GetService(typeof(IMessageDisplay));
        }

        /// <summary>
        /// The params array may hold null entries; Update skips them.
        /// </summary>
        public static void Load(params GameScreen[] screensToLoad)
        {
            Global.audioManager.StopMusic();
            Global.audioManager.PlayMusic("loading");

            // Every screen is asked to exit, and this screen is added only after that. Draw then
            // waits until it is the only screen left.
            foreach (GameScreen screen in Global.screenManager.GetScreens())
                screen.ExitScreen();

            LoadingScreen loadingScreen = new LoadingScreen(screensToLoad);
            Global.screenManager.AddScreen(loadingScreen);
        }

        public override void LoadContent()
        {
            if(content == null)
                content = new ContentManager(Global.game.Services, "Content");

            controls = content.Load<Texture2D>("textures/controlers");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // When the flag is set, the worker runs while the screens are added here and is
            // stopped and joined before Update returns.
            if (otherScreensAreGone)
            {
                if(backgroundThread != null)
                {
                    loadStartTime = gameTime;

                    backgroundThread.Start();
                }

                Global.screenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                {
                    if (screen != null)
                    {
                        Global.screenManager.AddScreen(screen);
                    }
                }

                if (backgroundThread != null)
                {
                    // The event must be signalled before Join, or the worker loop would never end
                    // and Join would block the game thread.
                    backgroundThreadExit.Set();
                    backgroundThread.Join();
                }

                // Resets the game's elapsed time so the time spent adding screens does not reach
                // the next update as one long frame.
                Global.screenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // This runs in Draw, not in Update, so the check sees the screen list after the other
            // screens' transitions have finished.
            if ((ScreenState == ScreenState.Active) && (Global.screenManager.GetScreens().Length == 1))
                otherScreensAreGone = true;

            SpriteBatch spriteBatch = Global.spriteBatch;
            SpriteFont spriteFont = Global.spriteFont;

            string message = Resources.Loading;

            Vector2 textSize = spriteFont.MeasureString(message);
            Vector2 textPosition = Vector2.Zero;

            // The text starts at the centre of the safe area and sits on its bottom edge.
            textPosition.X = Global.SafeArea.Center.X;
            textPosition.Y = Global.SafeArea.Y + Global.SafeArea.Height - textSize.Y;

            Color color = Color.White * TransitionAlpha;

            loadAnimationTimer += gameTime.ElapsedGameTime;

            // Cycles through 0 to 9 dots, one more every 0.2 s.
            int count = (int)(loadAnimationTimer.TotalSeconds * 5) % 10;

            message += new string('.', count);

            spriteBatch.Begin();

            spriteBatch.Draw(controls, Vector2.Zero, Color.White);
            
            spriteBatch.DrawString(spriteFont, message, textPosition, color);

            spriteBatch.End();
        }

        private void BackgroundWorkerThread()
        {
            // Stopwatch timestamps measure real time between frames, since the game loop is not
            // ticking while the game thread adds screens.
            long lastTime = System.Diagnostics.Stopwatch.GetTimestamp();

            // WaitOne with a 33 ms timeout acts both as the frame delay and as the exit check: it
            // returns false on timeout, so the loop runs about 30 times a second until the event
            // is set.
            while (!backgroundThreadExit.WaitOne(1000 / 30))
            {
                GameTime gameTime = GetGameTime(ref lastTime);

                DrawLoadAnimation(gameTime);

                UpdateNetworkSession();
            }
        }

        private GameTime GetGameTime(ref long lastTime)
        {
            long currentTime = System.Diagnostics.Stopwatch.GetTimestamp();
            long currentDelta = currentTime - lastTime;

            lastTime = currentTime;

            // Converts Stopwatch units to TimeSpan ticks.
            TimeSpan currentElapsed = TimeSpan.FromTicks(currentDelta * TimeSpan.TicksPerSecond / System.Diagnostics.Stopwatch.Frequency);

            loadElapsed += currentElapsed;

            return new GameTime(loadStartTime.TotalGameTime + loadElapsed, currentElapsed);
        }

        private void DrawLoadAnimation(GameTime gameTime)
        {
            if ((graphicsDevice == null) || (graphicsDevice.IsDisposed))
                return;

            // Any exception while drawing clears graphicsDevice, so every later worker frame
            // returns at the null check and stops drawing.
            try
            {
                graphicsDevice.Clear(Color.Black);

                Draw(gameTime);

                if (messageDisplay != null)
                {
                    messageDisplay.Update(gameTime);
                    messageDisplay.Draw(gameTime);
                }

                // The worker presents its own frame because the game loop is not presenting while
                // screens are being added.
                graphicsDevice.Present();
            }
            catch
            {
                graphicsDevice = null;
            }
        }

        private void UpdateNetworkSession()
        {
            // Skips a missing or ended session. A session whose update threw is cleared, so it is
            // not updated again.
            if ((networkSession == null) || (networkSession.SessionState == NetworkSessionState.Ended))
                return;

            try
            {
                networkSession.Update();
            }
            catch
            {
                networkSession = null;
            }
        }
    }
}
