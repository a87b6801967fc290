/*
 * The game: a 1280x720 window that creates everything Global holds, runs the screen manager and
 * the audio manager as components, advances the interpolators and timers each frame, loads the
 * saved high scores and starts on the logo splash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public class CylatoGame : Game
    {
        readonly GraphicsDeviceManager graphics;

        /// <summary>saveFolder: where the high scores are kept; null for the user's data folder.</summary>
        public CylatoGame(string saveFolder = null)
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.GraphicsProfile = GraphicsProfile.HiDef;
            Content.RootDirectory = "Content";

            Global.game = this;
            Global.content = Content;
            Global.rand = new Random();
            Global.cam = new CAMERA();
            Global.interpolators = new InterpolatorCollection();
            Global.timers = new TimerCollection();
            Global.particleEmitterCollection = new ParticleEmitterCollection();
            Global.explosionCollection = new ExplosionCollection();
            Global.distortExplosionCollection = new DistortExplosionCollection();
            Global.bombCollection = new BombCollection();
            Global.bulletCollection = new BulletCollection();
            Global.bulletEnemyCollection = new BulletEnemyCollection();
            Global.doubleCanonCollection = new DoubleCanonCollection();
            Global.canonCollection = new CanonCollection();
            Global.listEffects = new List<Effect>();
            Global.listAlphaEffects = new List<Effect>();
            Global.listShadowEffects = new List<Effect>();
            Global.listDistortEffects = new List<Effect>();
            Global.lightAmbient = new Vector4(0.3f, 0.3f, 0.3f, 1);
            Global.light1Pos = new Vector3(0, 500, 0);
            Global.light1Color = Vector4.One;
            Global.specularColor = Vector4.One;
            Global.specularIntensity = 0.5f;
            Global.specularPower = 16;
            Global.LightFrustum = new BoundingFrustum(Matrix.Identity);

            Global.saveDevice = new SaveDevice(saveFolder ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CYLATO"));
            HighScores.Initialize();
            HighScores.Load();

            Global.screenManager = new ScreenManager(this);
            Components.Add(Global.screenManager);
            Global.audioManager = new AudioManager(this);
            Components.Add(Global.audioManager);
        }

        protected override void Initialize()
        {
            Viewport viewport = GraphicsDevice.Viewport;
            Global.graphicsDevice = GraphicsDevice;
            Global.SafeArea = new Rectangle(viewport.Width / 20, viewport.Height / 20, viewport.Width * 9 / 10, viewport.Height * 9 / 10);
            Global.spriteBatch = new SpriteBatch(GraphicsDevice);
            Global.spriteFont = Content.Load<SpriteFont>("menufont");
            Global.quadRenderer = new QuadRenderer(GraphicsDevice);
            // Nothing else gives the camera its projection (GameplayScreen only moves it): 45 degrees,
            // the window's aspect, and depth from 10 to 1000 (the camera hangs 290 above the floor).
            Global.cam.Initialize(viewport.AspectRatio, 10f, 1000f);
            ParticlePresets.CreateAll(Content);

            Global.screenManager.AddScreen(new LogoBackground());
            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            Global.interpolators.Update(gameTime);
            Global.timers.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
