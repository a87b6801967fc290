/*
 * Runs one match. LoadContent builds render targets, models, players, enemies, teleporters and
 * items from the map folder named by mapstr, then starts a worker thread; Update advances the
 * match each frame and Draw renders it. Update wakes the worker through eventThreadStart1 and
 * blocks on eventThreadDone1 while the worker updates particles, teleporters and items. Update
 * then handles the clock, player distances, network packets or offline bots, grid collisions and
 * shader values. In a network session the host owns items and enemies, and every peer streams its
 * own local players. Much state is static or in Global, so UnloadContent stops the worker before
 * disposing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using CYLATO;
using System.IO;
using DebugTools;
using System.Threading;

namespace CYLATO
{
	//
	// This screen implements the actual game logic.
	//
	class GameplayScreen : GameScreen
	{
		//
		// Constant
		//
		const int shadowMapWidthHeight = 1024;

		/// <summary>
		/// Local player state goes out on every sixth Update call. The doSend flag in Update is
		/// true on those calls only, and it also paces the host's enemy data and the clients'
		/// enemy-damage reports.
		/// </summary>
		const int framesBetweenPackets = 6;

		const bool enablePrediction = true;
		const bool enableSmoothing = true;
		/// <summary>
		/// Match length in seconds for the STARS countdown. 300 gives a five-minute round, which
		/// the timer shows as 05:00.0 at the start.
		/// </summary>
		const float roundtime = 300;
		/// <summary>
		/// Screen point where the score text is drawn and where flying star sprites end their
		/// travel.
		/// </summary>
		const float scorePositionX = 200;
		const float scorePositionY = 580;

        const int MAX_OBJECTS = 100;
        /// <summary>
        /// Number of unordered pairs among MAX_OBJECTS ids: 100*99/2 = 4950. bitflags holds 155*32
        /// = 4960 bits, enough for one bit per pair.
        /// </summary>
        const int MAX_OBJECTS_PAIRS = (MAX_OBJECTS * (MAX_OBJECTS - 1)) / 2; // (N*(N-1))/2

		const uint maxmode = 3;	
		/// <summary>
		/// Static so other screens can change it. Only mode 0 lets the round clock advance in
		/// Update and lets the super-bonus shots fire in HandlePlayerInput.
		/// </summary>
		public static uint currentmode = 0;//global
	
		
		ContentManager content;
		SpriteFont gameFont;
		SpriteFont gameFontOutline;
		

		// Network state
		NetworkSession networkSession;
		PacketWriter packetWriter = new PacketWriter();
		PacketReader packetReader = new PacketReader();
		Random random = new Random();
		/// <summary>
		/// Counts Update calls since the last send and goes back to zero when it reaches
		/// framesBetweenPackets.
		/// </summary>
		public static int framesSinceLastSend = 0;

		bool IsActive
		{
			// In a network session the screen counts as active until it starts exiting, so
			// simulation and sends keep going whatever the base screen reports. Offline the base
			// value decides. When inactive, Update zeroes the elapsed time and skips the worker
			// pass and the collision-map update.
			get { return networkSession != null ? !IsExiting : base.IsActive; }
		}

		// Pause
		float pauseAlpha;

		/// <summary>
		/// Static so other screens can read and change it. Update itself only moves it from 0 to 1,
		/// and to 3 when the countdown runs out.
		/// </summary>
		public static int gamestate; // 0 loading 1 match started 2 match running 3 end of match

		/// <summary>
		/// Seconds of match time, advanced only while playing in mode 0. It feeds the timer both
		/// counting down and counting up.
		/// </summary>
		float roundtimeelapsed = 0;
		int minutes = 0;
		float seconds = 0;
		Color colorTimer;
		Color colorTimerRed;
		Color colorTimerOrange;
		Color colorTimerGreen;
		float scaleTimer;

		float timesurvival = 0;
		/// <summary>
		/// Index into Global.players of the player this machine follows for camera, HUD, audio,
		/// light and input. In a network session it is the last local gamer found in AllGamers.
		/// </summary>
		static int indexlocal;

		int nplayers;

		Texture2D texHUD;

		Texture2D energybar;

		Texture2D bonus_mine;
		Texture2D bonus_missile;

		Effect distortEffect;
		EffectTechnique distortTechnique;

		RenderTarget2D RenderTarget1;
		RenderTarget2D RenderTarget2;

		RenderTarget2D shadowRenderTarget;

		Effect clearBufferEffect;

		Vector2 halfPixel;

		RenderTarget2D colorRT;
		RenderTarget2D distortRT;
		RenderTarget2D glowRT;
		Effect combineEffect;
		Effect gaussianBlurEffect;
		RenderTarget2D combineRT;
		RenderTarget2D blurRT1;
		RenderTarget2D blurRT2;

		BlendState bsChannelAll;
		BlendState bsChannelNone;
		BlendState bsChannel1;
		BlendState bsChannel2;
		BlendState bsChannel3;
		BlendState bsChannel4;

		BELBEDORModel map;

		BELBEDORModel bombs; // malus
		BELBEDORModel mines; // bonus

		

		Texture2D textureExplodeWave;

		/// <summary>
		/// One bit per player pair, marking pairs that testObjectPair has already resolved this
		/// frame. Update clears every int before collisions run.
		/// </summary>
		static int[] bitflags = new int[155];

		private System.Threading.ThreadStart ThreadStarter1;
		/// <summary>
		/// The worker started in LoadContent. UnloadContent sets this to null, which makes the
		/// worker's loop condition fail so the thread ends.
		/// </summary>
		public static Thread myThread1;
		/// <summary>
		/// Frame time shared with the worker and used by most simulation calls in Update. Update
		/// writes it before waking the worker, which reads it during its pass.
		/// </summary>
		public static GameTime GGgameTime;
		/// <summary>
		/// Star sprite flying from the screen centre to the score. val is the star value added on
		/// arrival, and time is how long it has been flying.
		/// </summary>
		public struct movingStar
		{
			public float time;
			public int val;
			public Vector2 position;
		}
		static List<movingStar> listmovingStars = new List<movingStar>();
		/// <summary>
		/// These two events run the worker once per frame. Update sets the start event and waits on
		/// the done event, and the worker sets the done event after its pass.
		/// </summary>
		public static AutoResetEvent eventThreadStart1 = new AutoResetEvent(false);
		public static AutoResetEvent eventThreadDone1 = new AutoResetEvent(false);
				
		float timeScoreScale = 0;
		float scoreScale = 1;
		float scoreScale2;
		float scoreAlpha2 = 0;
		/// <summary>
		/// Name of the map folder under game\ in the content root. It also selects the end screen
		/// when the countdown expires.
		/// </summary>
		String mapstr;

		int controlstime = 0;

		/// <summary>
		/// Scratch arrays for the standings. playersort holds the stars as sort keys, and
		/// playerindices holds the player indices that Array.Sort reorders along with them.
		/// </summary>
		int[] playersort = new int[4];
		int[] playerindices = new int[4];

		Rectangle rectblur;
		Rectangle rectwindow;

		BELBEDORModel weapon00;
		BELBEDORModel weapon01;
		BELBEDORModel weapon02;
		BELBEDORModel weapon03;
		BELBEDORModel weapon04;
		BELBEDORModel weapon05;
		BELBEDORModel weapon06;

		Texture2D star01;
		Texture2D star10;
		Texture2D star50;

		/// <summary>
		/// Handles and scratch arrays filled by InitializeBlurEffect and rewritten by
		/// SetBlurEffectParameters before each blur pass.
		/// </summary>
		EffectParameter weightsParameter, offsetsParameter;
		float[] sampleWeights;
		Vector2[] sampleOffsets;
		int sampleCount;

		/// <summary>
		/// Light direction used by CreateLightViewProjectionMatrix, where the light looks along its
		/// negation. Its length is 1 (1/9 + 4/9 + 4/9).
		/// </summary>
		static Vector3 lightDir = new Vector3(-1.0f / 3.0f, 2.0f / 3.0f, 2.0f / 3.0f);


		/// <summary>
		/// Cached effect parameter handles, filled in LoadContent so Update can set per-frame
		/// values without name lookups. The L1 to L4 lists and numLightsParam each get one entry
		/// per main effect, in the same order.
		/// </summary>
		static List<EffectParameter> LightViewProjParam = new List<EffectParameter>();
		

		static List<EffectParameter> light1PosParam = new List<EffectParameter>();
		static List<EffectParameter> CameraPositionParam = new List<EffectParameter>();
		static List<EffectParameter> ViewProjParam = new List<EffectParameter>();
		static List<EffectParameter> gTimerParam = new List<EffectParameter>();
		static List<EffectParameter> numLightsParam = new List<EffectParameter>();

		static List<EffectParameter> ViewParam = new List<EffectParameter>();
		

		static List<EffectParameter> L1PositionParam = new List<EffectParameter>();
		static List<EffectParameter> L1FalloffParam = new List<EffectParameter>();
		static List<EffectParameter> L1RangeParam = new List<EffectParameter>();
		static List<EffectParameter> L1ColorParam = new List<EffectParameter>();

		static List<EffectParameter> L2PositionParam = new List<EffectParameter>();
		static List<EffectParameter> L2FalloffParam = new List<EffectParameter>();
		static List<EffectParameter> L2RangeParam = new List<EffectParameter>();
		static List<EffectParameter> L2ColorParam = new List<EffectParameter>();

		static List<EffectParameter> L3PositionParam = new List<EffectParameter>();
		static List<EffectParameter> L3FalloffParam = new List<EffectParameter>();
		static List<EffectParameter> L3RangeParam = new List<EffectParameter>();
		static List<EffectParameter> L3ColorParam = new List<EffectParameter>();

		static List<EffectParameter> L4PositionParam = new List<EffectParameter>();
		static List<EffectParameter> L4FalloffParam = new List<EffectParameter>();
		static List<EffectParameter> L4RangeParam = new List<EffectParameter>();
		static List<EffectParameter> L4ColorParam = new List<EffectParameter>();

		/// <summary>
		/// Pushes two overlapping players apart and bounces their velocities, at most once per pair
		/// per frame. Players are spheres of radius 8, so they overlap when closer than 16 units.
		/// Pairs farther apart return before the bit is set and can be tested again. Both masses
		/// are 1, so each player moves half the overlap and the velocities are split around their
		/// average.
		/// </summary>
		static void testObjectPair(int index0, int index1)
		{
			int min = index0, max = index1;
			if (index1 < index0) { min = index1; max = index0; }
			// Maps an unordered pair to a unique slot, row by row. Pairs (0,1) to (0,99) take
			// slots 0 to 98, (1,2) starts at 1*(200-1-3)/2 + 2 - 1 = 99, and (98,99) lands on
			// 4949, the last slot.
			int pairIndex = ((min * (2 * MAX_OBJECTS - min - 3)) / 2) + max - 1;
			// The low five bits pick the bit within an int, and pairIndex >> 5 picks the int. For
			// pairIndex 37 that is bit 5 of bitflags[1].
			int bitMask = 1 << (pairIndex & 0x1F);
			if ((bitflags[pairIndex >> 5] & bitMask) == 0)
			{
				Vector3 move = Global.players[index1].SimPosition - Global.players[index0].SimPosition;
				float distsq = move.LengthSquared();
				float rad = 8;
				float radSum = 2 * rad;
				// Comparing the squared distance with 16*16 = 256 avoids a square root when
				// players are apart.
				if (distsq >= (radSum * radSum)) { return; }

				float dist = move.Length();
				Vector3 norm = move * (1/dist);
				// Push along the line between the centres, as long as the overlap. At distance 10
				// the push is 6 units, so each player moves 3.
				Vector3 push = norm * (radSum - dist);

				float m0 = 1;
				float m1 = 1;
				float oneOverTotalMass = 1f / (m0 + m1);
				float weight0 = m0 * oneOverTotalMass; // l'autre en propre.
				float weight1 = m1 * oneOverTotalMass; // L'autre en propre.

				//push weitgh propre
				Global.players[index0].SimPosition -= weight1 * push;
				Global.players[index1].SimPosition += weight0 * push;

				Vector3 avel = Global.players[index0].SimVelocity;
				Vector3 bvel = Global.players[index1].SimVelocity;
				// With equal masses, surfVel is the mean velocity and diff is player 1's velocity
				// relative to it.
				Vector3 surfVel = avel * weight0 + bvel * weight1;
				Vector3 diff = (bvel - surfVel) * m1;

				// Only pairs still closing on each other get new velocities. Pairs already
				// separating keep their velocities after the position push.
				if (Vector3.Dot(diff, norm) < 0)
				{

					Vector3 normVel = Vector3.Dot(diff, norm) * norm;
					// Subtracting 1.75 times the normal component reverses it at 0.75 of its
					// speed. Head-on at (1,0,0) and (-1,0,0) with norm (1,0,0), diff is (-1,0,0)
					// and becomes (0.75,0,0), so the players leave at (-0.75,0,0) and (0.75,0,0).
					diff -= normVel * 1.75f;
					Global.players[index0].SimVelocity = -diff / m0 + surfVel;
					Global.players[index1].SimVelocity = diff / m1 + surfVel;
				}

				// Marks the pair as done, so the same pair met again from the other player's loop
				// or from an adjacent cell is skipped this frame.
				bitflags[pairIndex >> 5] |= bitMask;
			}
		}


		/// <summary>
		/// Only stores the session and map name and builds the worker delegate; content and the
		/// thread are created in LoadContent. A null networkSession selects the offline game with
		/// four players.
		/// </summary>
		public GameplayScreen(NetworkSession networkSession, String mapstr)
		{
			this.networkSession = networkSession;
			this.mapstr = mapstr;
			TransitionOnTime = TimeSpan.FromSeconds(1.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);

			ThreadStarter1 = delegate()
			{
				
				// SetProcessorAffinity is the Xbox 360 call that pins the current thread to a
				// hardware thread, here number 3.
				System.Threading.Thread.CurrentThread.SetProcessorAffinity(3);
				// Runs until UnloadContent hands the screen's worker slot on, then ends.
				while (myThread1 == Thread.CurrentThread && eventThreadStart1.WaitOne() && myThread1 == Thread.CurrentThread)
				{
					

					DebugSystem.Instance.TimeRuler.BeginMark(1, "thread1", Color.Blue);


					Global.explosionParticles.Update(GGgameTime);
					Global.explosionSmokeParticles.Update(GGgameTime);

					Global.projectileTrailParticles.Update(GGgameTime);
					Global.projectileEnemyTrailParticles.Update(GGgameTime);
					Global.smokePlumeParticles.Update(GGgameTime);
					Global.explosionTrailParticles.Update(GGgameTime);
					Global.smokeTrailParticles.Update(GGgameTime);
					Global.heatParticles.Update(GGgameTime);

					Global.canonExplosionParticleSystem.Update(GGgameTime);
					Global.CanonFlameTrailParticleSystem.Update(GGgameTime);
					Global.CanonSmokeTrailParticleSystem.Update(GGgameTime);


					Global.teleportManager.Update(GGgameTime);
					Global.itemManager.Update(GGgameTime);

					// Drops any start signal that arrived during the pass, so the next pass waits
					// for a fresh Set from Update.
					eventThreadStart1.Reset();
					DebugSystem.Instance.TimeRuler.EndMark(1, "thread1");
					// Releases Update, which is blocked on this event while the pass runs.
					eventThreadDone1.Set();
				}
			};


		}


		/// <summary>
		/// Builds everything a match needs, in an order the later steps rely on. Models and
		/// managers are loaded before the effect lists are scanned for parameters. The players
		/// exist before the camera is placed on the local one. gamestate and currentmode are reset
		/// so a new match starts from loading.
		/// </summary>
		public override void LoadContent()
		{

			// The ContentManager is created once per screen and released as a whole by
			// content.Unload in UnloadContent.
			if (content == null)
				content = new ContentManager(Global.game.Services, "Content");

			gamestate = 0;
			GameplayScreen.currentmode = 0;

			// The parameter loops at the end of this method read these shared lists, so they are
			// emptied first to drop effects from an earlier match.
			Global.listEffects.Clear();
			Global.listAlphaEffects.Clear();
			Global.listDistortEffects.Clear();
			Global.listShadowEffects.Clear();

			gameFont = content.Load<SpriteFont>("gamefont");

			gameFontOutline = content.Load<SpriteFont>("outline");

			texHUD = content.Load<Texture2D>("textures/hud");

			energybar = content.Load<Texture2D>("textures/blank");

			bonus_mine = content.Load<Texture2D>("textures/bonus_Mine");
			bonus_missile = content.Load<Texture2D>("textures/bonus_Missile");

			textureExplodeWave = content.Load<Texture2D>("textures/explodewave");
			distortEffect = content.Load<Effect>(@"effects/distort");
			distortTechnique = distortEffect.Techniques["Distort"];

			GraphicsDevice device = Global.graphicsDevice;
			// Create blend states for HDR
			bsChannelAll = new BlendState
			{
				ColorWriteChannels = ColorWriteChannels.All,
				ColorWriteChannels1 = ColorWriteChannels.All,
				ColorWriteChannels2 = ColorWriteChannels.All,
				ColorWriteChannels3 = ColorWriteChannels.All
			};

			bsChannelNone = new BlendState
			{
				ColorWriteChannels = ColorWriteChannels.None,
				ColorWriteChannels1 = ColorWriteChannels.None,
				ColorWriteChannels2 = ColorWriteChannels.None,
				ColorWriteChannels3 = ColorWriteChannels.None
			};

			// Each bsChannelN lets only render target N-1 take colour writes. Draw uses bsChannel1
			// so that opaque geometry reaches colorRT and leaves glowRT as the clear pass left it.
			bsChannel1 = new BlendState
			{
				ColorWriteChannels = ColorWriteChannels.All,
				ColorWriteChannels1 = ColorWriteChannels.None,
				ColorWriteChannels2 = ColorWriteChannels.None,
				ColorWriteChannels3 = ColorWriteChannels.None
			};
			bsChannel2 = new BlendState
			{
				ColorWriteChannels = ColorWriteChannels.None,
				ColorWriteChannels1 = ColorWriteChannels.All,
				ColorWriteChannels2 = ColorWriteChannels.None,
				ColorWriteChannels3 = ColorWriteChannels.None
			};
			bsChannel3 = new BlendState
			{
				ColorWriteChannels = ColorWriteChannels.None,
				ColorWriteChannels1 = ColorWriteChannels.None,
				ColorWriteChannels2 = ColorWriteChannels.All,
				ColorWriteChannels3 = ColorWriteChannels.None
			};
			bsChannel4 = new BlendState
			{
				ColorWriteChannels = ColorWriteChannels.None,
				ColorWriteChannels1 = ColorWriteChannels.None,
				ColorWriteChannels2 = ColorWriteChannels.None,
				ColorWriteChannels3 = ColorWriteChannels.All
			};

			//
			//Render
			//
			RenderTarget1 = new RenderTarget2D(device,
				device.PresentationParameters.BackBufferWidth,
				device.PresentationParameters.BackBufferHeight,
				false, device.PresentationParameters.BackBufferFormat, device.PresentationParameters.DepthStencilFormat,
				device.PresentationParameters.MultiSampleCount,
				RenderTargetUsage.DiscardContents);

			RenderTarget2 = new RenderTarget2D(device,
					device.PresentationParameters.BackBufferWidth,
					device.PresentationParameters.BackBufferHeight,
					false, device.PresentationParameters.BackBufferFormat, device.PresentationParameters.DepthStencilFormat,
					device.PresentationParameters.MultiSampleCount,
					RenderTargetUsage.DiscardContents);



			// Shadow depth map, 1024 by 1024 single floats. CreateLightViewProjectionMatrix uses
			// the same size to snap the light position to whole texels.
			shadowRenderTarget = new RenderTarget2D(device,
			shadowMapWidthHeight, shadowMapWidthHeight,
			false, SurfaceFormat.Single, DepthFormat.Depth24);



			clearBufferEffect = content.Load<Effect>(@"effects\ClearGBuffer");


			PresentationParameters pp = device.PresentationParameters;

			halfPixel = new Vector2()
			{
				X = 0.5f / (float)pp.BackBufferWidth,
				Y = 0.5f / (float)pp.BackBufferHeight
			};

			// colorRT and glowRT are bound together in Draw's scene pass. colorRT alone carries
			// the depth-stencil buffer that pass uses.
			colorRT = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
			distortRT = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);
			glowRT = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.None);

			combineEffect = content.Load<Effect>(@"effects\GlowCombine");
			gaussianBlurEffect = content.Load<Effect>(@"effects\GaussianBlur");

			// The blur targets are half the back buffer on each side. rectblur scales the glow
			// down into them, and rectwindow scales the result back up. A 1280x720 back buffer
			// gives 640x360 blur targets.
			int width = pp.BackBufferWidth / 2;
			int height = pp.BackBufferHeight / 2;
			rectblur = new Rectangle(0, 0, width, height);
			rectwindow = new Rectangle(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);

			blurRT1 = new RenderTarget2D(device, width, height, false, pp.BackBufferFormat, DepthFormat.None);
			blurRT2 = new RenderTarget2D(device, width, height, false, pp.BackBufferFormat, DepthFormat.None);

			combineRT = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, false, pp.BackBufferFormat, DepthFormat.None);
			



			// Map
			this.map = content.Load<BELBEDORModel>("game\\" + mapstr + "\\map01");
			// Each model is loaded, then given the device through Initialize and its LoadContent
			// is run before it is used.
			this.map.Initialize(device);
			this.map.LoadContent();


			//ammo
			

			Global.bombCollection.clean();

			// malus mine
			this.bombs = content.Load<BELBEDORModel>("game\\models\\malus_mine\\malus_mine");
			this.bombs.Initialize(device, true);
			this.bombs.LoadContent();


			// bonus mine
			this.mines = content.Load<BELBEDORModel>("game\\models\\bonus_mine\\bonus_mine");
			this.mines.Initialize(device, true);
			this.mines.LoadContent();


			//
			// collision
			//
			Intersection.colliders = new List<intersection>();


			// The collision map's clock and frame counters are reset for the new match, and a new
			// Grid replaces any previous one.
			Intersection.collisionMAP = content.Load<CollisionMap>("game\\" + mapstr + "\\collision");
			Intersection.collisionMAP.current = TimeSpan.FromMilliseconds(0);
			Intersection.collisionMAP.currentDynamic = 0;
			Intersection.collisionMAP.frame = 1;
			Intersection.grid = new Grid();


			//
			// Charge les points de suicides
			//
			WayPointMap.escapepoints = content.Load<List<Vector3>>("game\\" + mapstr + "\\escape");

			// Map-specific point lists come from files named after mapstr, so each map folder
			// needs escape, start, waypoint and enemy files; ContentManager.Load throws when an
			// asset is missing.
			WayPointMap.startpoints = content.Load<List<Vector3>>("game\\" + mapstr + "\\MapStartPoints");

			WayPointMap.waypoint = content.Load<WayPointList>("game\\" + mapstr + "\\MapWayPoints");



			WayPointMap.enemypoints = content.Load<List<Vector3>>("game\\" + mapstr + "\\Enemy");

			// The seven weapon models are chosen by Player.currentWeapon in Draw. weapon00 is
			// drawn for value 0, and a weapon pickup with index n sets the value to n+1.
			weapon00 = content.Load<BELBEDORModel>("game\\models\\weapon00\\weapon01");
			weapon00.Initialize(device);
			weapon00.LoadContent();

			weapon01 = content.Load<BELBEDORModel>("game\\models\\weapon01\\pouet");
			weapon01.Initialize(device);
			weapon01.LoadContent();
			
			weapon02 = content.Load<BELBEDORModel>("game\\models\\weapon02\\pouet");
			weapon02.Initialize(device);
			weapon02.LoadContent();

			weapon03 = content.Load<BELBEDORModel>("game\\models\\weapon03\\pouet");
			weapon03.Initialize(device);
			weapon03.LoadContent();

			weapon04 = content.Load<BELBEDORModel>("game\\models\\weapon04\\pouet");
			weapon04.Initialize(device);
			weapon04.LoadContent();

			weapon05 = content.Load<BELBEDORModel>("game\\models\\weapon05\\pouet");
			weapon05.Initialize(device);
			weapon05.LoadContent();

			weapon06 = content.Load<BELBEDORModel>("game\\models\\weapon06\\w_lightning");
			weapon06.Initialize(device);
			weapon06.LoadContent();

			//
			// Init les rounds.
			//
			timesurvival = 0;
			// The round clock and timer display start green at scale 1. Update switches the colour
			// during the last ten seconds.
			roundtimeelapsed = 0;
			scaleTimer = 1;
			colorTimerRed = new Color(254, 71, 28);
			colorTimerOrange = new Color(254, 172, 28);
			colorTimerGreen = new Color(203, 254, 28);
			colorTimer = colorTimerGreen;

			star01 = content.Load<Texture2D>("game\\models\\stars\\star01");
			star10 = content.Load<Texture2D>("game\\models\\stars\\star10");
			star50 = content.Load<Texture2D>("game\\models\\stars\\star50");

			// if player add him, else add one bot
			if (networkSession != null)
			{
				// One Player per gamer, in AllGamers order. The Player is stored in the gamer's
				// Tag so the local-gamer loops and the received packets can reach it from the
				// gamer. Pod models run from pod01 for index 0 upward.
				nplayers = networkSession.AllGamers.Count;

				Global.players = new Player[nplayers];

				for (int i = 0; i < nplayers; i++)
				{
					Global.players[i] = new Player(i, networkSession.AllGamers[i]);
					Global.players[i].Initialize();
					Global.players[i].LoadContent(content, "game\\models\\pod0"+(i+1)+"\\pod");
					networkSession.AllGamers[i].Tag = Global.players[i];

					// When several gamers are local, the last one found becomes indexlocal.
					if (networkSession.AllGamers[i].IsLocal)
					{
						indexlocal = i;
						Global.players[i].isLocal = true;
					}
				}
			}
			else
			{
				
				
				// Offline there are four players, all flagged local. Only player 0 is tied to the
				// signed-in gamer and given a PlayerIndex, and it is the player the screen
				// follows.
				Global.players = new Player[4];
				Global.players[0] = new Player(0, SignedInGamer.SignedInGamers[LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)]);

				Global.players[0].Initialize();
				Global.players[0].LoadContent(content, "game\\models\\pod01\\pod");
				Global.players[0].isLocal = true;
				Global.players[0].playerindex = LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
				indexlocal = 0;
								
				Global.players[1] = new Player(1);
				
				Global.players[1].Initialize();
				Global.players[1].LoadContent(content, "game\\models\\pod02\\pod");
				Global.players[1].isLocal = true;

				Global.players[2] = new Player(2);
				
				Global.players[2].Initialize();
				Global.players[2].LoadContent(content, "game\\models\\pod03\\pod");
				Global.players[2].isLocal = true;

				Global.players[3] = new Player(3);
				
				Global.players[3].Initialize();
				Global.players[3].LoadContent(content, "game\\models\\pod04\\pod");
				Global.players[3].isLocal = true;
			}

			//enemy
			Global.enemies = new Enemy[4];
			// Four enemies in both modes. The second constructor argument is 0 for the first two
			// and 1 for the last two.
			Global.enemies[0] = new Enemy(0,0);
			
			Global.enemies[0].Initialize();
			Global.enemies[0].LoadContent(content);

			Global.enemies[1] = new Enemy(1,0);
			
			Global.enemies[1].Initialize();
			Global.enemies[1].LoadContent(content);

			Global.enemies[2] = new Enemy(2,1);
			
			Global.enemies[2].Initialize();
			Global.enemies[2].LoadContent(content);

			Global.enemies[3] = new Enemy(3, 1);
			
			Global.enemies[3].Initialize();
			Global.enemies[3].LoadContent(content);

			//
			//teleporters

			Global.teleportManager = new TeleportersManager(content, device);
			Global.teleportManager.Initialize();
			Global.teleportManager.LoadContent("game\\" + mapstr + "\\teleporter");

			//
			//items
			Global.itemManager = new ItemManager(content, device);
			Global.itemManager.Initialize();
			Global.itemManager.LoadContent("game\\" + mapstr + "\\items");

			Global.eclair = new Lightning2(content, device);
			Global.eclair.Initialize();

			Global.laser = new Laser(content, device);
			Global.laser.Initialize();

			Global.flames = new FlameThrower(content, device);
			Global.flames.Initialize();

			// Sets the lighting constants that stay fixed for the match on every registered main
			// effect. numLights starts at 0 until Update fills the light slots.
			for (int id = 0; id < Global.listEffects.Count;id++ )
			{
				Global.listEffects[id].Parameters["ambient"].SetValue(Global.lightAmbient);

				Global.listEffects[id].Parameters["light1Pos"].SetValue(Global.light1Pos);
				Global.listEffects[id].Parameters["light1Color"].SetValue(Global.light1Color);
			
				Global.listEffects[id].Parameters["specularColor"].SetValue(Global.specularColor);
				Global.listEffects[id].Parameters["specularIntensity"].SetValue(Global.specularIntensity);
				Global.listEffects[id].Parameters["specularPower"].SetValue(Global.specularPower);
				Global.listEffects[id].Parameters["numLights"].SetValue(0);


		}

			// The handle lists are static, so they are emptied before being refilled from the
			// current effect lists. LightViewProjParam ends up with the shadow effects first and
			// then the main effects.
			LightViewProjParam.Clear();
			light1PosParam.Clear();
			CameraPositionParam.Clear();
			ViewProjParam.Clear();
			gTimerParam.Clear();

			ViewParam.Clear();

			numLightsParam.Clear();
			L1PositionParam.Clear();
			L1FalloffParam.Clear();
			L1RangeParam.Clear();
			L1ColorParam.Clear();
			L2PositionParam.Clear();
			L2FalloffParam.Clear();
			L2RangeParam.Clear();
			L2ColorParam.Clear();
			L3PositionParam.Clear();
			L3FalloffParam.Clear();
			L3RangeParam.Clear();
			L3ColorParam.Clear();
			L4PositionParam.Clear();
			L4FalloffParam.Clear();
			L4RangeParam.Clear();
			L4ColorParam.Clear();


			for (int id = 0; id < Global.listShadowEffects.Count; id++)
			{
				LightViewProjParam.Add(Global.listShadowEffects[id].Parameters["LightViewProj"]);
			}


		for (int id = 0; id < Global.listEffects.Count; id++)
			{
				light1PosParam.Add(Global.listEffects[id].Parameters["light1Pos"]);

				CameraPositionParam.Add(Global.listEffects[id].Parameters["CameraPosition"]);

				ViewProjParam.Add(Global.listEffects[id].Parameters["ViewProj"]);

				LightViewProjParam.Add(Global.listEffects[id].Parameters["LightViewProj"]);

				gTimerParam.Add(Global.listEffects[id].Parameters["gTimer"]);

				// Each main effect adds one handle per member of lights[0] to lights[3], so the L1
				// to L4 lists grow in step with one entry per effect.
				L1PositionParam.Add(Global.listEffects[id].Parameters["lights"].Elements[0].StructureMembers["position"]);
				L1FalloffParam.Add(Global.listEffects[id].Parameters["lights"].Elements[0].StructureMembers["falloff"]);
				L1RangeParam.Add(Global.listEffects[id].Parameters["lights"].Elements[0].StructureMembers["range"]);
				L1ColorParam.Add(Global.listEffects[id].Parameters["lights"].Elements[0].StructureMembers["color"]);

				L2PositionParam.Add(Global.listEffects[id].Parameters["lights"].Elements[1].StructureMembers["position"]);
				L2FalloffParam.Add(Global.listEffects[id].Parameters["lights"].Elements[1].StructureMembers["falloff"]);
				L2RangeParam.Add(Global.listEffects[id].Parameters["lights"].Elements[1].StructureMembers["range"]);
				L2ColorParam.Add(Global.listEffects[id].Parameters["lights"].Elements[1].StructureMembers["color"]);

				L3PositionParam.Add(Global.listEffects[id].Parameters["lights"].Elements[2].StructureMembers["position"]);
				L3FalloffParam.Add(Global.listEffects[id].Parameters["lights"].Elements[2].StructureMembers["falloff"]);
				L3RangeParam.Add(Global.listEffects[id].Parameters["lights"].Elements[2].StructureMembers["range"]);
				L3ColorParam.Add(Global.listEffects[id].Parameters["lights"].Elements[2].StructureMembers["color"]); 

				L4PositionParam.Add(Global.listEffects[id].Parameters["lights"].Elements[3].StructureMembers["position"]);
				L4FalloffParam.Add(Global.listEffects[id].Parameters["lights"].Elements[3].StructureMembers["falloff"]);
				L4RangeParam.Add(Global.listEffects[id].Parameters["lights"].Elements[3].StructureMembers["range"]);
				L4ColorParam.Add(Global.listEffects[id].Parameters["lights"].Elements[3].StructureMembers["color"]); 

				numLightsParam.Add(Global.listEffects[id].Parameters["numLights"]);
			}

		// Alpha effects only take the camera position, view-projection and timer values. Distort
		// effects take View and ViewProj.
		for (int id = 0; id < Global.listAlphaEffects.Count; id++)
			{
				CameraPositionParam.Add(Global.listAlphaEffects[id].Parameters["CameraPosition"]);

				ViewProjParam.Add(Global.listAlphaEffects[id].Parameters["ViewProj"]);


				gTimerParam.Add(Global.listAlphaEffects[id].Parameters["gTimer"]);
			
			}

			for (int id = 0; id < Global.listDistortEffects.Count; id++)
			{
			
				ViewParam.Add(Global.listDistortEffects[id].Parameters["View"]);
				ViewProjParam.Add(Global.listDistortEffects[id].Parameters["ViewProj"]);
			}

			// The blur handles must exist before the first Draw calls SetBlurEffectParameters.
			InitializeBlurEffect();
			// A background thread does not keep the process alive. It starts here and waits on
			// eventThreadStart1 until the first active Update.
			myThread1 = new Thread(ThreadStarter1) { IsBackground = true };
			myThread1.Start();

			// Places the camera before the first frame the same way Update does: over the local
			// player's X, 80 units back on Z, looking at the player.
			Global.cam.target = Global.players[indexlocal].Position;
			Global.cam.position.X = Global.players[indexlocal].Position.X;
			Global.cam.position.Z = Global.players[indexlocal].Position.Z - 80;
			Global.cam.Update();


			// Resetting the elapsed time keeps the long load from arriving as one large time step
			// in the first Update.
			Global.game.ResetElapsedTime();

			System.GC.Collect();

		}

		/// <summary>
		/// Unload graphics content used by the game.
		/// </summary>
		public override void UnloadContent()
		{
			// The worker is stopped before anything is disposed. Clearing myThread1 and then
			// setting the start event makes the worker's loop condition fail. Join waits until the
			// worker has left any pass that still touches the shared systems.
			Thread worker = myThread1;
			myThread1 = null;
			eventThreadStart1.Set();
			worker.Join();
			// Render targets and blend states made in LoadContent are disposed here. Loaded
			// models, textures and effects go with content.Unload.
			foreach (GraphicsResource resource in new GraphicsResource[] { RenderTarget1, RenderTarget2, shadowRenderTarget, colorRT, distortRT, glowRT, blurRT1, blurRT2, combineRT,
				bsChannelAll, bsChannelNone, bsChannel1, bsChannel2, bsChannel3, bsChannel4 })
				resource.Dispose();
			content.Unload();
			DebugSystem.Instance.TimeRuler.ResetLog();
		}

		/// <summary>
		/// Builds an orthographic light matrix that covers the camera frustum as seen along
		/// lightDir. The frustum corners are turned into light space and boxed, and the box is
		/// grown by 30 percent. The light is placed at the centre of the box's near face, snapped
		/// to texels, and turned back into world space.
		/// </summary>
		private static Matrix CreateLightViewProjectionMatrix()
		{
			// Matrix with that will rotate in points the direction of the light
			Matrix lightRotation = Matrix.CreateLookAt(Vector3.Zero,
														 -lightDir,
														 Vector3.Up);

			// Get the corners of the frustum
			Vector3[] frustumCorners = Global.cam.frustum.GetCorners();

			// Transform the positions of the corners into the direction of the light
			for (int i = 0; i < frustumCorners.Length; i++)
			{
				frustumCorners[i] = Vector3.Transform(frustumCorners[i], lightRotation);
			}

			// Find the smallest box around the points
			BoundingBox lightBox = BoundingBox.CreateFromPoints(frustumCorners);

			Vector3 boxSize = lightBox.Max - lightBox.Min;
			// Each side grows by 30 percent: a box 100 units wide becomes 130.
			boxSize = boxSize + (boxSize * 0.3f);

			Vector3 halfBoxSize = boxSize * 0.5f;
		
			// The position of the light should be in the center of the back pannel of the box. 
			Vector3 lightPosition = lightBox.Min + halfBoxSize;
			// X and Y come from Min plus half the grown size, while Z is set to the box's minimum.
			lightPosition.Z = lightBox.Min.Z;

			//cancel shimmering effect
			// factor = size of box / size of one pixel in shadowmap
			float fac = boxSize.X / shadowMapWidthHeight;
			lightPosition.X = lightPosition.X / fac;
			lightPosition.X = (float)Math.Floor(lightPosition.X);
			lightPosition.X = lightPosition.X * fac;

			fac = boxSize.Z / shadowMapWidthHeight;
			lightPosition.Z = lightPosition.Z / fac;
			lightPosition.Z = (float)Math.Floor(lightPosition.Z);
			lightPosition.Z = lightPosition.Z * fac;

			 //We calculate the position of the light in world space.
			 lightPosition = Vector3.Transform(lightPosition,
												 Matrix.Invert(lightRotation));
			// Create the view matrix for the light
			Matrix lightView = Matrix.CreateLookAt(lightPosition,
													 lightPosition - lightDir,
													 Vector3.Up   );

			// Create the projection matrix for the light
			// The projection is orthographic since we are using a directional light
			 Matrix lightProjection = Matrix.CreateOrthographic(boxSize.X  ,boxSize.Y  ,
																	-boxSize.Z,boxSize.Z  );

			// Near -boxSize.Z and far boxSize.Z around the light position keep geometry on both
			// sides of it inside the depth range.
			return lightView * lightProjection;
		}

		/// <summary>
		/// Sizes the scratch arrays to the length of the shader's SampleWeights array, so the tap
		/// count follows the effect file.
		/// </summary>
		private void InitializeBlurEffect()
		{
			// Look up the bloom shader parameters.
			weightsParameter =gaussianBlurEffect.Parameters["SampleWeights"];
			offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];

			// Look up how many samples our gaussian blur effect supports.
			sampleCount = weightsParameter.Elements.Count;

			// Create temporary arrays for computing our filter settings.
			sampleWeights = new float[sampleCount];
			sampleOffsets = new Vector2[sampleCount];

			
		}

		/// <summary>
		/// Fills a one-dimensional Gaussian kernel along (dx, dy), one texel step in texture
		/// coordinates. Draw calls it with (1/width, 0) for the horizontal pass and (0, 1/height)
		/// for the vertical pass. Slot 0 is the centre tap, and slots 2i+1 and 2i+2 are the
		/// mirrored taps of ring i.
		/// </summary>
		void SetBlurEffectParameters(float dx, float dy)
		{
			// The first sample always has a zero offset.
			sampleWeights[0] = ComputeGaussian(0);
			sampleOffsets[0] = new Vector2();

			// Maintain a sum of all the weighting values.
			float totalWeights = sampleWeights[0];

			// Add pairs of additional sample taps, positioned
			// along a line in both directions from the center.
			for (int i = 0; i < sampleCount / 2; i++)
			{
				// Store weights for the positive and negative taps.
				float weight = ComputeGaussian(i + 1);

				// With 15 samples, i runs from 0 to 6 and fills slots 1 to 14 in pairs.
				sampleWeights[i * 2 + 1] = weight;
				sampleWeights[i * 2 + 2] = weight;

				totalWeights += weight * 2;

				// To get the maximum amount of blurring from a limited number of
				// pixel shader samples, we take advantage of the bilinear filtering
				// hardware inside the texture fetch unit. If we position our texture
				// coordinates exactly halfway between two texels, the filtering unit
				// will average them for us, giving two samples for the price of one.
				// This allows us to step in units of two texels per sample, rather
				// than just one at a time. The 1.5 offset kicks things off by
				// positioning us nicely in between two texels.
				float sampleOffset = i * 2 + 1.5f;

				Vector2 delta = new Vector2();
				delta.X=dx * sampleOffset;
				delta.Y=dy * sampleOffset;

				// Store texture coordinate offsets for the positive and negative taps.
				sampleOffsets[i * 2 + 1] = delta;
				sampleOffsets[i * 2 + 2] = -delta ;
			}

			// Normalize the list of sample weightings, so they will always sum to one.
			for (int i = 0; i < sampleWeights.Length; i++)
			{
				// Dividing by the total makes the kernel keep brightness unchanged and cancels the
				// constant factor in ComputeGaussian.
				sampleWeights[i] /= totalWeights;
			}

			// Tell the effect about our new filter settings.
			weightsParameter.SetValue(sampleWeights);
			offsetsParameter.SetValue(sampleOffsets);
		}
		/// <summary>
		/// Gaussian weight at a distance of n taps with theta 1.25. n = 0 gives about 0.357, n = 1
		/// about 0.259 (0.357 times e^-0.32), and n = 2 about 0.099. Only the ratios matter, since
		/// SetBlurEffectParameters normalises the sum.
		/// </summary>
		float ComputeGaussian(float n)
		{
			float theta = 1.25f; //BlurAmount

			return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
						   Math.Exp(-(n * n) / (2 * theta * theta)));
		}

		/// <summary>
		/// Updates the state of the game.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus,
													   bool coveredByOtherScreen)
		{
			// Advances the match one frame in a fixed order: worker pass, clock, pairwise
			// distances, network or offline simulation, grid collisions, effect systems,
			// standings, audio, camera and shader values. elapsed is zero while inactive, which
			// freezes the clock and the star animations.
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
			
			// Pause while the game is inactive.
			if (!IsActive)
				elapsed = 0;

			// doSend below is true on every sixth call: the counter reaches 6, is reset to 0, and
			// the next send comes six calls later.
			framesSinceLastSend++;

			bool doSend = false;

			if (framesSinceLastSend >= framesBetweenPackets)
			{
				doSend = true;
				framesSinceLastSend = 0;
			}

			// Wake the worker thread that updates particles, teleporters and items, and wait until
			// it is done, since the rest of the frame uses them too.
			if (IsActive)
			{
				// GGgameTime is written before the start signal because the worker reads it during
				// its pass.
				GGgameTime = gameTime;
				
				eventThreadStart1.Set();
				eventThreadDone1.WaitOne();

			}
			else GGgameTime = gameTime0;

			// Milliseconds since the last bonus shot. HandlePlayerInput needs more than 500 before
			// firing again and then resets it to 0.
			controlstime += gameTime.ElapsedGameTime.Milliseconds;

			// Only the first Update after LoadContent sees 0. It moves the state to 1 and pushes
			// the start screen.
			if (gamestate == 0) 
			{
				gamestate = 1;
				Global.screenManager.AddScreen(new GameStartScreen(networkSession));
			}

			// Clear the flags

			for (int indexFlags = 0; indexFlags < bitflags.Length; indexFlags++) bitflags[indexFlags] = 0;

			// The pair flags were just cleared, so each player pair can be resolved once again
			// this frame. The clock and survival time only advance while playing in mode 0.
			if (gamestate == GameplayState.Playing && currentmode == 0)
			{
            	roundtimeelapsed += elapsed;
				timesurvival += elapsed;
			}

			// STARS mode counts down from roundtime, and any other mode counts up. Only the
			// countdown can drop below zero and end the match. At 182.4 s elapsed the countdown
			// holds 117.6 s, which the display splits into 01:57.6.
			if (Global.gamemode == GameMode.STARS) seconds = roundtime - roundtimeelapsed;
			else seconds = roundtimeelapsed;

			if (seconds < 0) {

				minutes = 0;
				seconds = 0;

				// The end fires once, because gamestate leaves the playing value. Later frames
				// with negative time only clamp the display to 00:00.0.
				if (gamestate == GameplayState.Playing)
				{
					gamestate = 3; // end game
					
					for(int i = 0 ; i < Global.players.Length ; i++) Global.players[i].EndOfGame();
										
					// The map name picks the end screen index: map01 gives 0, map06 1, map02 2,
					// map03 3, map04 4 and map05 5. Any other name adds no end screen.
					switch (mapstr)
					{
						case "map01":
							Global.screenManager.AddScreen(new GameEndScreen(0, networkSession));
							break;
						case "map06":
							Global.screenManager.AddScreen(new GameEndScreen(1, networkSession));
							break;
						case "map02":
							Global.screenManager.AddScreen(new GameEndScreen(2, networkSession));
							break;
						case "map03":
							Global.screenManager.AddScreen(new GameEndScreen(3, networkSession));
							break;
						case "map04":
							Global.screenManager.AddScreen(new GameEndScreen(4, networkSession));
							break;
						case "map05":
							Global.screenManager.AddScreen(new GameEndScreen(5, networkSession));
							break;
					}
			
				}

			}
            else
            {
                // Splits the seconds into whole minutes and the remainder: 125.4 gives 2 and 5.4.
                minutes = (int)(seconds / 60);
                seconds = seconds - (minutes * 60);

                colorTimer = colorTimerGreen;

                // With no whole minute and under ten seconds on the display, the timer turns
                // orange above five seconds and red at five or below. For example, 7.2 is orange
                // and 3.0 is red.
                if (minutes == 0 && seconds < 10)
                {

                    if (seconds > 5) colorTimer = colorTimerOrange;
                    else colorTimer = colorTimerRed;
                }

            }


			// The collision map and the map, bomb and mine models only advance while active. The
			// weapon models below update every frame.
			if (IsActive)
			{
				Intersection.UpdateCollisionMAP(gameTime);
			

				map.Update(gameTime);

				bombs.Update(gameTime);
				mines.Update(gameTime);
			}

			weapon00.Update(gameTime);
			weapon01.Update(gameTime);
			weapon02.Update(gameTime);
			weapon03.Update(gameTime);
			weapon04.Update(gameTime);
			weapon05.Update(gameTime);
			weapon06.Update(gameTime);

			//
			//Stars mooving
			//
			if (scoreScale > 1)
			{
				timeScoreScale += elapsed;
				scoreScale -= 0.5f * elapsed * 2;
				scoreScale2 += 0.5f * elapsed * 2;
				scoreAlpha2 -= 1f * elapsed * 2;
				
				if (timeScoreScale > 0.5f)
				{
					scoreScale2 = 0;
					scoreScale = 1;
				}
				
			}

			// The index only advances when the star stays, because RemoveAt shifts the next star
			// into slot i.
			for (int i = 0; i < listmovingStars.Count; )
			{
				// movingStar is a struct, so each element is copied out. The updated copy is
				// stored back only if the star keeps flying.
				movingStar starMove = listmovingStars[i];
				starMove.time += elapsed;

				// Each second a star moves four times the offset from the screen centre to the
				// score point. After 0.25 s it has covered the whole offset and sits on the score
				// when it is credited.
				starMove.position.X -= (Global.SafeArea.Center.X - scorePositionX) * elapsed * 4;
				starMove.position.Y -= (Global.SafeArea.Center.Y - scorePositionY) * elapsed * 4;


				if (starMove.time > 0.25f)
				{
					// Stars are credited to the local player only on arrival, and the score pulse
					// restarts.
					Global.players[indexlocal].stars += starMove.val;
					timeScoreScale = 0;
					scoreScale = 1.5f;
					scoreScale2 = 1.5f;
					scoreAlpha2 = 1f;


					listmovingStars.RemoveAt(i);
				}
				else
				{
					listmovingStars[i] = starMove;
					++i;
				}

			}

			

			//
			// visibility
			//

			for (int indexPlayer0 = 0; indexPlayer0 < Global.players.Length; ++indexPlayer0)
			{

				// Fills each player's squared distances to other players and enemies, used for
				// bonus targeting and enemy contact. Entries for anything whose status is not 1
				// are set to float.MaxValue, so they are passed over in nearest searches and fail
				// the contact test.
				if (Global.players[indexPlayer0].status == 1)
				{

					for (int indexPlayer1 = indexPlayer0 + 1; indexPlayer1 < Global.players.Length; ++indexPlayer1)
					{
						if (Global.players[indexPlayer1].status == 1)
						{
							// Each pair is computed once, with indexPlayer1 above indexPlayer0,
							// and stored in both players' arrays.
							Vector3 move = Global.players[indexPlayer0].Position - Global.players[indexPlayer1].Position;
							float distsq = move.LengthSquared();

							Global.players[indexPlayer0].sqDistPlayer[indexPlayer1] = distsq;
							Global.players[indexPlayer1].sqDistPlayer[indexPlayer0] = distsq;
						}
						else
						{
							Global.players[indexPlayer0].sqDistPlayer[indexPlayer1] = float.MaxValue;
						}
					}

					for (int indexEnemy = 0; indexEnemy < Global.enemies.Length; indexEnemy++)
					{
						if (Global.enemies[indexEnemy].status == 1)
						{
							Vector3 move = Global.players[indexPlayer0].Position - Global.enemies[indexEnemy].Position;
							float distsq = move.LengthSquared();

							Global.players[indexPlayer0].sqDistEnemy[indexEnemy] = distsq;
							Global.enemies[indexEnemy].sqDistPlayer[indexPlayer0] = distsq;
						}
						else
						{
							Global.players[indexPlayer0].sqDistEnemy[indexEnemy] = float.MaxValue;
						}
					}
				}
				else
				{
					// When this player is not alive, alive later players and alive enemies get
					// MaxValue for it. Pairs where both sides are down are left as they were.
					for (int indexPlayer1 = indexPlayer0 + 1; indexPlayer1 < Global.players.Length; ++indexPlayer1)
					{
						if (Global.players[indexPlayer1].status == 1)
						{
							Global.players[indexPlayer1].sqDistPlayer[indexPlayer0] = float.MaxValue;
						}
					}

					for (int indexEnemy = 0; indexEnemy < Global.enemies.Length; indexEnemy++)
					{
						if (Global.enemies[indexEnemy].status == 1)
						{
							Global.enemies[indexEnemy].sqDistPlayer[indexPlayer0] = float.MaxValue;
						}
					}
				}
			}

			//
			// Network Stuffs
			//

			if (networkSession != null)
			{

				//
				// Launch game
				//
				if (networkSession.SessionState == NetworkSessionState.Playing)
				{

					//
					// Lecture des gamers locaux
					//

					if (IsActive)
					{

						// Local gamers own their players. Energy 0 means a respawn, sent reliably
						// as a death packet when status is 2 and as a spawn packet otherwise.
						// Alive players then stream their state on send frames and are simulated
						// with GGgameTime.
						for (int numlocalGamer = 0; numlocalGamer < networkSession.LocalGamers.Count; ++numlocalGamer)
						{
							Player player = networkSession.LocalGamers[numlocalGamer].Tag as Player;

							if (player.energy == 0)
							{
								if (player.status == 2) // kill
								{
									// write Packet
									packetWriter.Write((Int32)Global.PacketTypes.playerDeath);
									networkSession.LocalGamers[numlocalGamer].SendData(packetWriter, SendDataOptions.Reliable);

									player.Explode();
									player.energy = 2000;
									player.Spawn();

									if (networkSession.IsHost) Global.itemManager.addNewStar(50, player.Position);
								}
								else
								{
									// write Packet
									packetWriter.Write((Int32)Global.PacketTypes.playerSpawn);
									networkSession.LocalGamers[numlocalGamer].SendData(packetWriter, SendDataOptions.Reliable);

									player.energy = 2000;
									player.Spawn();
								}
							}

							if (player.status == 1)
							{

								if (doSend)
								{
									// Every packet starts with an Int32 PacketTypes value that the
									// receive loop switches on. The player writes its own payload
									// after it.
									packetWriter.Write((Int32)Global.PacketTypes.playerData);

									player.WriteNetworkPacket(packetWriter, gameTime);

									networkSession.LocalGamers[numlocalGamer].SendData(packetWriter, SendDataOptions.InOrder);
								}

								player.Update(GGgameTime);
							}
						}
					}

					


					//
					// Send enemy damages to the host
					//

					if (IsActive && doSend)
					{
						if (!networkSession.IsHost)
						{
							// Clients report the damage they did to enemies to the host, in a
							// packet of type, enemy index and damage. idHost stays 0 if no remote
							// gamer reports IsHost. Damage is zeroed once written, so each amount
							// is reported once.
							int idHost = 0;
							for (int numGamer = 0; numGamer < networkSession.RemoteGamers.Count; numGamer++)
							{
								if (networkSession.RemoteGamers[numGamer].IsHost)
								{ idHost = numGamer; break; }
							}

							for (int numEnemy = 0; numEnemy < Global.enemies.Length; numEnemy++)
							{
								if (Global.enemies[numEnemy].damages > 0)
								{ 
									packetWriter.Write((Int32)Global.PacketTypes.enemyDamages);
									packetWriter.Write(numEnemy);
									packetWriter.Write(Global.enemies[numEnemy].damages);
													
									Global.enemies[numEnemy].damages = 0;

									networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None, networkSession.RemoteGamers[idHost]);
								}
							}
						}
					}
					
				
					// Packets are read through the first local gamer only. Packets sent from this
					// machine are skipped, so each sender applies its own changes directly at the
					// moment it sends.
					while (networkSession.LocalGamers[0].IsDataAvailable)
					{
						NetworkGamer sender;

						// Read a single network packet.
						networkSession.LocalGamers[0].ReceiveData(packetReader, out sender);

						// Discard packets sent by local gamers: we already know their state!
						if (sender.IsLocal)
							continue;

						// The payload after the type depends on the type. Enemy packets carry an
						// Int32 enemy index, and out-of-range indices are ignored.
						Global.PacketTypes packetType = (Global.PacketTypes)packetReader.ReadInt32();
						
						switch (packetType)
						{
							case Global.PacketTypes.playerSpawn:
								{
									Player player = sender.Tag as Player;

									player.energy = 2000;
									player.Spawn();
									break;
								}

							case Global.PacketTypes.playerDeath:
								{
									Player player = sender.Tag as Player;

									// A remote death first applies 2000 damage, then explodes and
									// respawns the copy at full energy, as the sender did locally.
									player.Damages(2000);

									player.Explode();
									player.energy = 2000;
									player.Spawn();

									if (networkSession.IsHost) Global.itemManager.addNewStar(50, player.Position);

									break;
								}


							case Global.PacketTypes.playerData:
								{
									Player player = sender.Tag as Player;

									// Half the round-trip time is passed as the one-way delay: an
									// 80 ms round trip gives 40 ms.
									player.ReadNetworkPacket(packetReader, gameTime, new TimeSpan(sender.RoundtripTime.Ticks / 2));

									break; 
								}
								
							case Global.PacketTypes.enemyDamages:
								{
									 int idEnemy = packetReader.ReadInt32();
									 int damages = packetReader.ReadInt32();

									 if (idEnemy < 0 || idEnemy >= Global.enemies.Length) break;

									 Global.enemies[idEnemy].Damages(damages);
								}
								break;

							case Global.PacketTypes.enemySpawn:
								{
									int idEnemy = packetReader.ReadInt32();

									if (idEnemy < 0 || idEnemy >= Global.enemies.Length) break;

									Global.enemies[idEnemy].energy = 400;
									Global.enemies[idEnemy].Spawn();

									
								}
								break;
							case Global.PacketTypes.enemyDeath:
								{
									int idEnemy = packetReader.ReadInt32();

									if (idEnemy < 0 || idEnemy >= Global.enemies.Length) break;

									// A death clears pending damage and forces status 2 and energy
									// 0 before the explosion, then respawns the enemy at 400
									// energy, as the host did.
									Global.enemies[idEnemy].damages = 0;
									Global.enemies[idEnemy].status = 2;
									Global.enemies[idEnemy].energy = 0;

									Global.enemies[idEnemy].Explode();

									Global.enemies[idEnemy].energy = 400;
									Global.enemies[idEnemy].Spawn();
									
								}
								break;

							case Global.PacketTypes.enemyData:
								{
									int idEnemy = packetReader.ReadInt32();

									if (idEnemy < 0 || idEnemy >= Global.enemies.Length) break;

									Global.enemies[idEnemy].ReadNetworkPacket(packetReader, gameTime, new TimeSpan(sender.RoundtripTime.Ticks / 2));
								}
								break;

							

							case Global.PacketTypes.itemSpawn:
								{
									// itemSpawn payload: a byte kind (1 bonus, 2 star, 3 weapon),
									// a byte type within that kind, and a Vector3 position. The
									// host writes the same layout below.
									byte typeItemSpawn = packetReader.ReadByte();

									switch (typeItemSpawn)
									{ 
										case 1://bonus
											{
												bonusType _bonusType = (bonusType)packetReader.ReadByte();
												Vector3 _position = packetReader.ReadVector3();

												Global.itemManager.Add(itemType.bonus, (int)_bonusType, _position);
											}
											break;
										case 2://star
											{
												starType _starType = (starType)packetReader.ReadByte();
												Vector3 _position = packetReader.ReadVector3();

												Global.itemManager.Add(itemType.star, (int)_starType, _position);
											}
											break;

										case 3://weapon
											{
												weaponType _weaponType = (weaponType)packetReader.ReadByte();
												Vector3 _position = packetReader.ReadVector3();

												Global.itemManager.Add(itemType.weapon, (int)_weaponType, _position);
											}
											break;

										default: break;
									}
								}
								break;
							default:
								break;
						}
					}
				
				

					//
					//generate bonus an enemies and gamers
					//

					if (networkSession.IsHost && IsActive)
					{
						// The host alone decides item spawns and enemy life. Each new item is sent
						// reliably and also added locally, since the receive loop skips the host's
						// own packets.
						bool res;

						bonusType _bonusType;
						Vector3 _position;

						res = Global.itemManager.getNewBonus(GGgameTime, out _bonusType, out _position);
						if (res)
						{
							packetWriter.Write((Int32)Global.PacketTypes.itemSpawn);
							packetWriter.Write((Byte)1);
							packetWriter.Write((Byte)_bonusType);
							packetWriter.Write(_position);

							networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);

							Global.itemManager.Add(itemType.bonus, (int)_bonusType, _position);
						}

						starType _starType;

						res = Global.itemManager.getNewStar(GGgameTime, out _starType, out _position);
						if (res)
						{
							packetWriter.Write((Int32)Global.PacketTypes.itemSpawn);
							packetWriter.Write((Byte)2);
							packetWriter.Write((Byte)_starType);
							packetWriter.Write(_position);

							networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);

							Global.itemManager.Add(itemType.star, (int)_starType, _position);
						}

						weaponType _weaponType;

						res = Global.itemManager.getNewWeapon(GGgameTime, out _weaponType, out _position);
						if (res)
						{
							packetWriter.Write((Int32)Global.PacketTypes.itemSpawn);
							packetWriter.Write((Byte)3);
							packetWriter.Write((Byte)_weaponType);
							packetWriter.Write(_position);

							networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);

							Global.itemManager.Add(itemType.weapon, (int)_weaponType, _position);
						}


						for (int numEnemies = 0; numEnemies < Global.enemies.Length; numEnemies++)
						{
							// Enemies with no energy respawn at 400. A kill (status 2) is
							// announced as enemyDeath and drops a 10 star; otherwise enemySpawn is
							// sent.
							if (Global.enemies[numEnemies].energy == 0)
							{
								if (Global.enemies[numEnemies].status == 2) // kill
								{
									packetWriter.Write((Int32)Global.PacketTypes.enemyDeath);
									packetWriter.Write(numEnemies);
									networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);

									Global.enemies[numEnemies].Explode();

									Global.enemies[numEnemies].energy = 400;
									Global.enemies[numEnemies].Spawn();

									Global.itemManager.addNewStar(10, Global.enemies[numEnemies].Position);
								}
								else
								{
									// write Packet
									packetWriter.Write((Int32)Global.PacketTypes.enemySpawn);
									packetWriter.Write(numEnemies);
									networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);


									Global.enemies[numEnemies].energy = 400;
									Global.enemies[numEnemies].Spawn();
								}
							}
							if (Global.enemies[numEnemies].status == 1)
							{
								// Enemy AI runs only on the host and only while playing. Clients
								// get its result through enemyData on send frames.
								if(gamestate == GameplayState.Playing) 
                                    Global.enemies[numEnemies].UpdateLocal();

								if (doSend)
								{
									packetWriter.Write((Int32)Global.PacketTypes.enemyData);
									packetWriter.Write(numEnemies);

									Global.enemies[numEnemies].WriteNetworkPacket(packetWriter, gameTime);
									networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.InOrder);
								}
							}

						}

					}

					// On every peer, alive enemies are simulated. Clients first apply the host's
					// received state through UpdateRemote.
					for (int numEnemies = 0; numEnemies < Global.enemies.Length; numEnemies++)
					{
						if (Global.enemies[numEnemies].status == 1)
						{
							if (!networkSession.IsHost)
							{
								Global.enemies[numEnemies].UpdateRemote();
							}
							Global.enemies[numEnemies].Update(GGgameTime);
						}
					}

					// Remote players are driven from their received packets and then simulated
					// like local ones.
					for (int numGamer = 0; numGamer < networkSession.RemoteGamers.Count; numGamer++)
					{
						Player player = networkSession.RemoteGamers[numGamer].Tag as Player;


						if (player.status == 1)
						{


							player.UpdateRemote();
							player.Update(GGgameTime);
						}
					}
				}
				
			}
			else
			{
				//
				// get bonus
				//

				bool res;

				// Offline, items spawn and enemies and players respawn the same way as on the
				// host, but no packets are sent.
				bonusType _bonusType;
				Vector3 _position;

				res = Global.itemManager.getNewBonus(GGgameTime, out _bonusType, out _position);
				if (res)
				{
					Global.itemManager.Add(itemType.bonus, (int)_bonusType, _position);
				}

				starType _starType;

				res = Global.itemManager.getNewStar(GGgameTime, out _starType, out _position);
				if (res)
				{
					Global.itemManager.Add(itemType.star, (int)_starType, _position);
				}

				weaponType _weaponType;

				res = Global.itemManager.getNewWeapon(GGgameTime, out _weaponType, out _position);
				if (res)
				{
					Global.itemManager.Add(itemType.weapon, (int)_weaponType, _position);
				}

				for (int numEnemies = 0; numEnemies < Global.enemies.Length; numEnemies++)
				{
					// Energy 0 triggers a respawn at 400. Only a kill (status 2) also explodes and
					// drops a 10 star.
					if (Global.enemies[numEnemies].energy == 0)
					{
						if (Global.enemies[numEnemies].status == 2) // kill
						{
							Global.enemies[numEnemies].Explode();
							Global.itemManager.addNewStar(10, Global.enemies[numEnemies].Position);
						}

						Global.enemies[numEnemies].energy = 400;
						Global.enemies[numEnemies].Spawn();
					}
					if (Global.enemies[numEnemies].status == 1 && IsActive)
					{
						if (gamestate == GameplayState.Playing) 
                            Global.enemies[numEnemies].UpdateLocal();

						Global.enemies[numEnemies].Update(GGgameTime);
					}

				}

				for (int numGamer = 0; numGamer < Global.players.Length; numGamer++)
				{



					// Players respawn with 2000 energy. A kill also explodes and drops a 50 star.
					if (Global.players[numGamer].energy == 0)
					{
						if (Global.players[numGamer].status == 2) // kill
						{
							Global.players[numGamer].Explode();
							Global.itemManager.addNewStar(50, Global.players[numGamer].Position);
						}

						Global.players[numGamer].energy = 2000;
						Global.players[numGamer].Spawn();
					}
					// Every alive player, player 0 included, is driven by UpdateLocalBot while
					// playing, and then simulated.
					if (Global.players[numGamer].status == 1 && IsActive)
					{
						Player player = Global.players[numGamer];

						if (gamestate == GameplayState.Playing) 
                            player.UpdateLocalBot();

						player.Update(GGgameTime);
					}
				}
			}


			//
			// Test collision items et map
			//

			for (int numGamer = 0; numGamer < Global.players.Length; numGamer++)
			{
				// Only alive players test collisions: first against each entry in their own grid
				// cell, then against entries in the adjacent cells the collision map lists.
				if (Global.players[numGamer].status == 1)
				{
					int indexgrid = Global.players[numGamer].gridcell;

					for (int ii = 0; ii < Intersection.grid.listObjects[indexgrid].Count; ii++)
					{
						// Grid entries pack a category in the high 16 bits and an id in the low
						// 16. (2 << 16) | 3 = 131075 decodes as category 2, id 3.
						int cat = Intersection.grid.listObjects[indexgrid][ii];
						int id = cat & 65535;
						cat = cat >> 16;

						switch (cat)
						{
							case 1://player
								// A player finds its own entry in its cell; continue moves on to
								// the next grid entry.
								if (numGamer == id) continue;

								testObjectPair(numGamer, id);

								break;


							case 2://enemy
								{
									// Every enemy closer than 8 units to this player, judged by
									// the squared distances from the visibility pass, deals
									// contact damage: 1000 to the enemy and 400 to the player.
									for (int numEnemies = 0; numEnemies < Global.enemies.Length; numEnemies++)
                					{
	                					if(Global.players[numGamer].sqDistEnemy[numEnemies] < 64)
	                					{
	                						Global.enemies[numEnemies].Damages(1000);
											Global.players[numGamer].Damages(400);
	                					}
                					}
								}
								break;

							case 3://teleport

								{
									Vector3 positionDest;
									// checkCollision returns the teleporter index the player is
									// inside, or -1. The player's teleport field keeps the last
									// one used, so a jump only happens on entering a different
									// teleporter. A -1 resets the field and, since it then
									// matches, moves nobody.
									int isTeleport = Global.teleportManager.checkCollision(id, Global.players[numGamer].Position, 64, out positionDest);

									if (isTeleport == -1)
									{
										Global.players[numGamer].teleport = -1;
									}
									if (isTeleport == Global.players[numGamer].teleport) continue;

									Global.players[numGamer].teleport = isTeleport;
									Global.players[numGamer].SimPosition = positionDest;

									Global.players[numGamer].soundTeleport();
								}
								break;

							case 4://item

								itemType itypeItem;
								int indexItem;

								// On a hit the item is applied by kind and index and then deleted,
								// so it is collected once.
								int indexItemB = Global.itemManager.checkCollision(id, Global.players[numGamer].Position, 64, out itypeItem, out indexItem);

								if (indexItemB != -1)
								{
									switch (itypeItem)
									{
										case itemType.bonus:

											switch (indexItem)
											{
												case 0:
													// The energy bonus adds 500 and caps at 2000: 1800
													// becomes 2000.
													Global.players[numGamer].energy += 500;
													if (Global.players[numGamer].energy > 2000) Global.players[numGamer].energy = 2000;
													break;

												case 1:
													// Random super bonus from 0 to 5. Each sets
													// bonustime to 5000. Invincibility also sets
													// invincible, and missile and mine give three shots
													// that HandlePlayerInput uses.
													Global.players[numGamer].bonustype = random.Next(6);
													switch (Global.players[numGamer].bonustype)
													{
														case 0://ralenti

															Global.players[numGamer].bonustime = 5000;
															break;

														case 1://auto mines

															Global.players[numGamer].bonustime = 5000;
															break;

														case 2://vitesse

															Global.players[numGamer].bonustime = 5000;
															break;

														case 3://invincibilité

															Global.players[numGamer].bonustime = 5000;
															Global.players[numGamer].invincible = 5000;
															break;

														case 4://missile

															Global.players[numGamer].bonustime = 5000;

															Global.players[numGamer].bonusmunition = 3;
															break;

														case 5://mines

															Global.players[numGamer].bonustime = 5000;

															Global.players[numGamer].bonusmunition = 3;
															break;
													}
													break;
											}
											break;

										case itemType.star:
											{
												// suivant le type d'étoile, on ajoute un nombre de point différent.
												if (numGamer == indexlocal)
												{
													Global.audioManager.PlayCue("star");
													movingStar starMove = new movingStar();
													starMove.position = new Vector2(Global.SafeArea.Center.X, Global.SafeArea.Center.Y);

													switch (indexItem)
													{
														case 0:
															starMove.val = 1;
															break;
														case 1:
															starMove.val = 10;
															break;
														case 2:
															starMove.val = 50;
															break;
													}


													listmovingStars.Add(starMove);
												}
												else
												{
													switch (indexItem)
													{
														case 0:
															Global.players[numGamer].stars += 1;
															break;
														case 1:
															Global.players[numGamer].stars += 10;
															break;
														case 2:
															Global.players[numGamer].stars += 50;
															break;
													}
												}
											}
											break;

										case itemType.weapon:
											{
												// Weapon item index n selects weapon model n+1 in
												// Draw.
												Global.players[numGamer].currentWeapon = indexItem+1;
											}
											break;
									}

									Global.itemManager.Del(indexItemB);
								}
								break;

							default: break;

						}

					}

					// Entries in adjacent cells get the same handling as those in the player's own
					// cell. A cell without an adjacency list is skipped.
					if (Intersection.collisionMAP.adjacentCells[indexgrid] != null)
					{
						for (int arroundgrid = 0; arroundgrid < Intersection.collisionMAP.adjacentCells[indexgrid].Length; arroundgrid++)
						{
							int indexgrid2 = Intersection.collisionMAP.adjacentCells[indexgrid][arroundgrid];

							for (int ii = 0; ii < Intersection.grid.listObjects[indexgrid2].Count; ii++)
							{
								int cat = Intersection.grid.listObjects[indexgrid2][ii];
								int id = cat & 65535;
								cat = cat >> 16;

								switch (cat)
								{
									case 1://player
										if (numGamer == id) continue;

										testObjectPair(numGamer, id);

										break;

									case 2://enemy
										{
											for (int numEnemies = 0; numEnemies < Global.enemies.Length; numEnemies++)
                							{
	                							if(Global.players[numGamer].sqDistEnemy[numEnemies] < 64)
	                							{
	                								Global.enemies[numEnemies].Damages(1000);
											  		Global.players[numGamer].Damages(400);
	                							}
                							}
										}
										break;

									case 3://teleport

										{
											Vector3 positionDest;
											int isTeleport = Global.teleportManager.checkCollision(id, Global.players[numGamer].Position, 64, out positionDest);

											if (isTeleport == -1) Global.players[numGamer].teleport = -1;

											if (isTeleport == Global.players[numGamer].teleport) continue;

											Global.players[numGamer].teleport = isTeleport;
											Global.players[numGamer].SimPosition = positionDest;

											Global.players[numGamer].soundTeleport();
										}
										break;

									case 4://item

										itemType itypeItem;
										int indexItem;
										{
											int indexItemB = Global.itemManager.checkCollision(id, Global.players[numGamer].Position, 64, out itypeItem, out indexItem);

											if (indexItemB != -1)
											{
												switch (itypeItem)
												{
													case itemType.bonus:

														switch (indexItem)
														{
															case 0:
																Global.players[numGamer].energy += 500;
																if (Global.players[numGamer].energy > 2000) Global.players[numGamer].energy = 2000;
																break;

															case 1:
																Global.players[numGamer].bonustype = random.Next(6);
																switch (Global.players[numGamer].bonustype)
																{
																	case 0://ralenti

																		Global.players[numGamer].bonustime = 5000;
																		break;

																	case 1://auto mines

																		Global.players[numGamer].bonustime = 5000;
																		break;

																	case 2://vitesse

																		Global.players[numGamer].bonustime = 5000;
																		break;

																	case 3://invincibilité

																		Global.players[numGamer].bonustime = 5000;
																		Global.players[numGamer].invincible = 5000;
																		break;

																	case 4://missile

																		Global.players[numGamer].bonustime = 5000;

																		Global.players[numGamer].bonusmunition = 3;
																		break;

																	case 5://mines

																		Global.players[numGamer].bonustime = 5000;

																		Global.players[numGamer].bonusmunition = 3;
																		break;
																}
																break;
														}
														break;

													case itemType.star:
														{
															if (numGamer == indexlocal)
															{
																Global.audioManager.PlayCue("star");
																movingStar starMove = new movingStar();
																starMove.position = new Vector2(Global.SafeArea.Center.X, Global.SafeArea.Center.Y);

																switch (indexItem)
																{
																	case 0:
																		starMove.val = 1;
																		break;
																	case 1:
																		starMove.val = 10;
																		break;
																	case 2:
																		starMove.val = 50;
																		break;
																}

																listmovingStars.Add(starMove);
															}
															else
															{
																switch (indexItem)
																{
																	case 0:
																		Global.players[numGamer].stars += 1;
																		break;
																	case 1:
																		Global.players[numGamer].stars += 10;
																		break;
																	case 2:
																		Global.players[numGamer].stars += 50;
																		break;
																}
															}

														}
														break;
													case itemType.weapon:
														{
															Global.players[numGamer].currentWeapon = indexItem+1;
														}
														break;

												}

												Global.itemManager.Del(indexItemB);
											}
										}
										break;

									default: break;

								}

							}
						}
					}
					// The distance to the map's lightning is refreshed for each alive player, and
					// the nearest point is written into the player.
					Global.players[numGamer].lightning_proximity = this.map.testLightningProximity(numGamer, out Global.players[numGamer].lightning_closestPt);




				}
			}


			//
			//update particles
			//
			Global.eclair.SetBuffer();
			Global.laser.SetBuffer();

			// Particle systems get this frame's camera matrices here. Their Update already ran on
			// the worker at the start of the frame.
			Global.explosionParticles.SetCamera(Global.cam.viewprojection, Global.cam.projection);
			Global.explosionSmokeParticles.SetCamera(Global.cam.viewprojection, Global.cam.projection);

			Global.projectileTrailParticles.SetCamera(Global.cam.viewprojection, Global.cam.projection);
			Global.projectileEnemyTrailParticles.SetCamera(Global.cam.viewprojection, Global.cam.projection);
			Global.smokePlumeParticles.SetCamera(Global.cam.viewprojection, Global.cam.projection);
			Global.explosionTrailParticles.SetCamera(Global.cam.viewprojection, Global.cam.projection);
			Global.smokeTrailParticles.SetCamera(Global.cam.viewprojection, Global.cam.projection);
			Global.heatParticles.SetCamera(Global.cam.viewprojection, Global.cam.projection);

			Global.canonExplosionParticleSystem.SetCamera(Global.cam.viewprojection, Global.cam.projection);
			Global.CanonFlameTrailParticleSystem.SetCamera(Global.cam.viewprojection, Global.cam.projection);
			Global.CanonSmokeTrailParticleSystem.SetCamera(Global.cam.viewprojection, Global.cam.projection);

			Global.flames.Update(GGgameTime);
			Global.flames.SetCamera(Global.cam.viewprojection);

			Global.particleEmitterCollection.Update(GGgameTime);

			

			Global.explosionCollection.Update(GGgameTime);
			Global.distortExplosionCollection.Update(GGgameTime);

			Global.bombCollection.Update(GGgameTime);

			// update bombs mines
			if (Global.bombCollection.nMatrix > 0) bombs.SetInstances(Global.graphicsDevice, Global.bombCollection.bombsMatrix, Global.bombCollection.nMatrix);

			// Instance buffers are rebuilt only when there is at least one bomb or mine. Draw
			// checks the same counts before drawing them.
			if (Global.bombCollection.nMatrix2 > 0) mines.SetInstances(Global.graphicsDevice, Global.bombCollection.bombsMatrix2, Global.bombCollection.nMatrix2);

			Global.bulletCollection.Update(GGgameTime);
			Global.doubleCanonCollection.Update(GGgameTime);
			Global.canonCollection.Update(GGgameTime);

			Global.bulletEnemyCollection.Update(GGgameTime);
			//
			//scoring
			//

			for (int index = 0; index < Global.players.Length; index++)
			{
				playersort[index] = Global.players[index].stars;
				playerindices[index] = index;
			}

			// Array.Sort with keys and items orders the indices by ascending stars. Stars 5, 20,
			// 0, 12 give indices 2, 0, 3, 1, which Draw lists in reverse.
			Array.Sort(playersort, playerindices, 0, Global.players.Length);

			//
			// audio
			//
			Global.audioManager.Listener.Position = Global.players[indexlocal].Position;
			// The audio listener follows the local player's position, facing and velocity.
			Global.audioManager.Listener.Forward = Global.players[indexlocal].Forward;
			Global.audioManager.Listener.Up = Vector3.Up;
			Global.audioManager.Listener.Velocity = Global.players[indexlocal].Velocity;

			//
			// effects
			//


			Global.light1Pos.X = Global.players[indexlocal].Position.X;
			// The main light follows the local player in X and Z and keeps its height.
			Global.light1Pos.Z = Global.players[indexlocal].Position.Z;

			//
			//camera
			//
			
			if (Global.players[indexlocal].status == 1)
			{
				// The camera only follows while the local player is alive, so it stays where it
				// was while the player is down.
				Global.cam.target = Global.players[indexlocal].Position;
				Global.cam.position.X = Global.players[indexlocal].Position.X;
				Global.cam.position.Z = Global.players[indexlocal].Position.Z - 80;
				Global.cam.Update();
			}

			//
			//shadows
			//

			Global.lightViewProjection = CreateLightViewProjectionMatrix();

			// Recomputed every frame from the camera frustum and set on every shadow and main
			// effect through the cached handles.
			Global.LightFrustum.Matrix = Global.lightViewProjection;
			for (int i = 0; i < LightViewProjParam.Count; i++)
			{
				LightViewProjParam[i].SetValue(Global.lightViewProjection);
			}

			for (int i = 0; i < light1PosParam.Count; i++)
			{
				light1PosParam[i].SetValue(Global.light1Pos);
			}

			for (int i = 0; i < CameraPositionParam.Count; i++)
			{
				CameraPositionParam[i].SetValue(Global.cam.position);
			}

			for (int i = 0; i < ViewProjParam.Count; i++)
			{
				ViewProjParam[i].SetValue(Global.cam.viewprojection);
			}

			for (int i = 0; i < gTimerParam.Count; i++)
			{
				// gTimer gets the total game time in seconds.
				gTimerParam[i].SetValue((float)GGgameTime.TotalGameTime.TotalSeconds);
			}


			for (int i = 0; i < ViewParam.Count; i++)
			{
				ViewParam[i].SetValue(Global.cam.view);
			}

			//
			//flash light
			//
			for (int indexEnemy = 0; indexEnemy < Global.enemies.Length; indexEnemy++)
			{
				Global.enemies[indexEnemy].effectFlashParamViewProj.SetValue(Global.cam.viewprojection);
			}

			//search lights

			int currentlightindex = 0;
			// Weapon lights that are on and whose bounds touch the view frustum fill the shader's
			// light slots in player order, L1 first. numLights is then set to the number of lights
			// found.
			for (int indexPlayer = 0; indexPlayer < Global.players.Length; indexPlayer++)
			{
				Global.players[indexPlayer].effectFlashParamViewProj.SetValue(Global.cam.viewprojection);
				if (Global.players[indexPlayer].weaponlight.state && Global.cam.frustum.Contains(Global.players[indexPlayer].weaponlight.bs) != ContainmentType.Disjoint)
				{
					switch (currentlightindex)
					{
						case 0:
							for (int id = 0; id < L1PositionParam.Count; id++)
							{
								L1PositionParam[id].SetValue(Global.players[indexPlayer].weaponlight.position);
								L1FalloffParam[id].SetValue(Global.players[indexPlayer].weaponlight.falloff);
								L1RangeParam[id].SetValue(Global.players[indexPlayer].weaponlight.range);
								L1ColorParam[id].SetValue(Global.players[indexPlayer].weaponlight.color);
								
							}
							break;

						case 1:
							for (int id = 0; id < L2PositionParam.Count; id++)
							{
								L2PositionParam[id].SetValue(Global.players[indexPlayer].weaponlight.position);
								L2FalloffParam[id].SetValue(Global.players[indexPlayer].weaponlight.falloff);
								L2RangeParam[id].SetValue(Global.players[indexPlayer].weaponlight.range);
								L2ColorParam[id].SetValue(Global.players[indexPlayer].weaponlight.color);
							}
							break;
						case 2:
							for (int id = 0; id < L3PositionParam.Count; id++)
							{
								L3PositionParam[id].SetValue(Global.players[indexPlayer].weaponlight.position);
								L3FalloffParam[id].SetValue(Global.players[indexPlayer].weaponlight.falloff);
								L3RangeParam[id].SetValue(Global.players[indexPlayer].weaponlight.range);
								L3ColorParam[id].SetValue(Global.players[indexPlayer].weaponlight.color);
							}
							break;
						case 3:
							for (int id = 0; id < L4PositionParam.Count; id++)
							{
								L4PositionParam[id].SetValue(Global.players[indexPlayer].weaponlight.position);
								L4FalloffParam[id].SetValue(Global.players[indexPlayer].weaponlight.falloff);
								L4RangeParam[id].SetValue(Global.players[indexPlayer].weaponlight.range);
								L4ColorParam[id].SetValue(Global.players[indexPlayer].weaponlight.color);
							}
							break;
					}
					currentlightindex++;

				}
			}

			for (int id = 0; id < numLightsParam.Count; id++)
			{
				numLightsParam[id].SetValue(currentlightindex);
			}

			// The base always receives false for coveredByOtherScreen, while the fade below still
			// uses the real value.
			base.Update(gameTime, otherScreenHasFocus, false);

			// If the game is transitioning on or off, fade it out to black.
			if (coveredByOtherScreen)
				pauseAlpha = Math.Min(pauseAlpha + 1f / 32, 1);
			else
				pauseAlpha = Math.Max(pauseAlpha - 1f / 32, 0);

			// Once the session returns to the lobby state, the screen loads the background and
			// lobby screens.
			if ((networkSession != null) && !IsExiting && networkSession.SessionState == NetworkSessionState.Lobby)
			{
				// Drop back down to the lobby screen once the networked game is over.
				LoadingScreen.Load(new GameScreen[]
                        {
						new BackgroundScreen(),
                        new LobbyScreen(networkSession)
                        });
			}

		}

		/// <summary>
		/// Lets the game respond to player input. Unlike the Update method,
		/// this will only be called when the gameplay screen is active.
		/// </summary>
		public override void HandleInput(InputState input)
		{

			if (input == null)
				throw new ArgumentNullException("input");

			// Handle input for all local gamers.
			if (networkSession != null)
			{
				// Stops at the first local gamer whose input opened the pause menu, so one press
				// pushes at most one pause screen.
				foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
				{

					if (!HandlePlayerInput(input, gamer.SignedInGamer.PlayerIndex))
					{
						break;
					}
				}
			}
			else
			{
				HandlePlayerInput(input, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
			}
		}

		/// <summary>
		/// Reads the pad mapped to logical gamer one. Start, Back or an unplugged pad opens the
		/// pause menu and returns false. Otherwise it fires super-bonus shots, passes the stick
		/// vectors to the local player and returns true.
		/// </summary>
		bool HandlePlayerInput(InputState input, PlayerIndex playerIndex)
		{
			//
			// Gamepad input
			//

			int playerIndexx = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
			GamePadState currentState = input.CurrentGamePadStates[playerIndexx];
			GamePadState lastState = input.LastGamePadStates[playerIndexx];

			bool gamePadDisconnected = !currentState.IsConnected && input.GamePadWasConnected[playerIndexx];

			// The game pauses either if the user presses pause, or if they unplug the active gamepad.
			// This requires us to keep track of whether a gamepad was ever plugged in, because we don't want
			// to pause on PC if they are playing with a keyboard and have no gamepad at all!
			if (gamePadDisconnected ||
				(currentState.IsButtonDown(Buttons.Start) && lastState.IsButtonUp(Buttons.Start))
				|| (currentState.IsButtonDown(Buttons.Back) && lastState.IsButtonUp(Buttons.Back)))
			{
				Global.screenManager.AddScreen(new PauseMenuScreen(networkSession));
				return false;
			}


			if (GameplayScreen.currentmode == 0)
			{


				// super bonus
				if (Global.players[indexlocal].bonustime > 0 && Global.players[indexlocal].status == 1)
				{
					// The missile bonus (type 4) fires on right trigger when shots remain and more
					// than 500 ms have passed since the last shot. It aims at the nearest player
					// or enemy, using this frame's squared distances.
					if (Global.players[indexlocal].bonustype == 4 && Global.players[indexlocal].bonusmunition > 0 && currentState.IsButtonDown(Buttons.RightTrigger) && controlstime > 500)
					{
						controlstime = 0;
						Global.players[indexlocal].bonusmunition -= 1;

						//nearest gamer
						int nearestgamer = 0;
						float distsqgamer = float.MaxValue;

						for (int indexgamer = 0; indexgamer < Global.players.Length; indexgamer++)
						{
							if (indexgamer == indexlocal) continue;

							// Targets that are down hold float.MaxValue and are passed over. When
							// a player and an enemy are equally near, the enemy is chosen because
							// the comparison below is strict.
							if (distsqgamer > Global.players[indexlocal].sqDistPlayer[indexgamer])
							{
								distsqgamer = Global.players[indexlocal].sqDistPlayer[indexgamer];
								nearestgamer = indexgamer;
							}
						}

						//nearest enemy
						int nearestenemy = 0;
						float distsqenemy = float.MaxValue;

						for (int indexenemy = 0; indexenemy < Global.enemies.Length; indexenemy++)
						{
							if (distsqenemy > Global.players[indexlocal].sqDistEnemy[indexenemy])
							{
								distsqenemy = Global.players[indexlocal].sqDistEnemy[indexenemy];
								nearestenemy = indexenemy;
							}
						}

						//search the nearest target
						if (distsqgamer < distsqenemy)
						{
							// The shot starts at height 12 over the player's X and Z and travels
							// at playerDoubleCanonVelocity toward the target's position.
							Vector3 positionDouble = Global.players[indexlocal].Position; positionDouble.Y = 12;
							Vector3 dirDouble = Global.players[nearestgamer].Position - Global.players[indexlocal].Position;
							dirDouble.Normalize();

							Global.doubleCanonCollection.Create(positionDouble, Global.playerDoubleCanonVelocity * dirDouble, indexlocal, Global.playerIndexTarget + nearestgamer);
						}
						else
						{
							Vector3 positionDouble = Global.players[indexlocal].Position; positionDouble.Y = 12;
							Vector3 dirDouble = Global.enemies[nearestenemy].Position - Global.players[indexlocal].Position;
							dirDouble.Normalize();

							Global.doubleCanonCollection.Create(positionDouble, Global.playerDoubleCanonVelocity * dirDouble, indexlocal, Global.enemyIndexTarget + nearestenemy);
						}

						// The last shot ends the bonus: bonustime and bonustype go back to 0.
						if (Global.players[indexlocal].bonusmunition == 0)
						{
							Global.players[indexlocal].bonustime = 0;
							Global.players[indexlocal].bonustype = 0;
						}

					}

					// The mine bonus (type 5) drops a mine at the player's position under the same
					// trigger, shot and 500 ms rules.
					if (Global.players[indexlocal].bonustype == 5 && Global.players[indexlocal].bonusmunition > 0 && currentState.IsButtonDown(Buttons.RightTrigger) && controlstime > 500)
					{
						controlstime = 0;
						Global.players[indexlocal].bonusmunition -= 1;

						Global.bombCollection.Create(Global.players[indexlocal].Position, 1, indexlocal);


						if (Global.players[indexlocal].bonusmunition == 0)
						{
							Global.players[indexlocal].bonustime = 0;
							Global.players[indexlocal].bonustype = 0;
						}

					}
				}

			}

			Vector2 thumbvect0 = Vector2.Zero;
			Vector2 thumbvect1 = Vector2.Zero;


			// Outside play the sticks stay at zero, so the player gets no steering. Stick vectors
			// longer than 1 are cut to length 1: (0.9, 0.9), about 1.27 long, becomes about
			// (0.707, 0.707).
			if (gamestate == GameplayState.Playing)
			{
				// on lit les thumbdirs que si la partie a debuté.
				thumbvect0 = currentState.ThumbSticks.Left;
				thumbvect1 = currentState.ThumbSticks.Right;

				if (thumbvect0.Length() > 1) thumbvect0.Normalize();
				if (thumbvect1.Length() > 1) thumbvect1.Normalize();

			}

			Global.players[indexlocal].UpdateLocal(thumbvect0,thumbvect1);
			
			return true;
		}

		/// <summary>
		/// Clear colour for the distortion target RenderTarget2 in Draw.
		/// </summary>
		Color clearCol = new Color(0.5f, 0.5f, 1f, 1f);

		/// <summary>
		/// Score text colour, the same green as the timer's starting colour.
		/// </summary>
		Color color = new Color(203, 254, 28);

		/// <summary>
		/// Origin used when star sprites are drawn at quarter scale.
		/// </summary>
		Vector2 starsize = new Vector2(128,128);

		/// <summary>
		/// Draws the gameplay screen.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			// Renders in a fixed order because later passes read earlier targets: shadow map,
			// scene into colorRT and glowRT, two half-size blur passes of the glow, combine into
			// combineRT, distortion map into RenderTarget2, distorted combineRT to the back
			// buffer, then sprites and HUD.
			GraphicsDevice device = Global.graphicsDevice;

			device.Textures[0] = null;
			device.SamplerStates[0] = SamplerState.LinearWrap;

			device.BlendState = BlendState.Opaque;
			device.DepthStencilState = DepthStencilState.Default;

			SpriteBatch spriteBatch = Global.spriteBatch;


			// Shadow pass. The target is cleared to white, then items, bombs, mines, alive players
			// and enemies, and the map draw into it.
			device.SetRenderTarget(shadowRenderTarget);
			device.Clear(Color.White);

			Global.itemManager.DrawShadow();

			//
			// bombes
			//
			if (Global.bombCollection.nMatrix > 0) bombs.DrawShadowInstance(Matrix.Identity);
			if (Global.bombCollection.nMatrix2 > 0) mines.DrawShadowInstance(Matrix.Identity);

			//
			//vaisseaux
			//
			for (int index = 0; index < Global.players.Length; index++)
			{
				if (Global.players[index].status == 1) Global.players[index].DrawShadow();
			}


			for (int i = 0; i < Global.enemies.Length; i++)
			{
				if (Global.enemies[i].status == 1) Global.enemies[i].DrawShadow();
			}

			map.DrawShadow(Matrix.Identity);


			////////////////////////////////////////////////////////////////////////////////////
			//            Render the scene into the  MRT -1
			////////////////////////////////////////////////////////////////////////////////////
			device.SetRenderTarget(null);
			// Both targets are bound together. The clear effect drawn on a full-screen quad from
			// (-1,-1) to (1,1) resets them, while DepthRead keeps that quad out of the depth
			// buffer.
			device.SetRenderTargets(colorRT, glowRT);
			device.DepthStencilState = DepthStencilState.DepthRead;
			// now clean up the 1st 2 channels
			clearBufferEffect.Techniques[0].Passes[0].Apply();
			Global.quadRenderer.Render(Vector2.One * -1, Vector2.One);



			// restaure states modified by clearing ----------------
			device.DepthStencilState = DepthStencilState.Default;
			// bsChannel1 limits opaque geometry to colorRT, so glowRT keeps what the clear pass
			// wrote.
			device.BlendState = bsChannel1;

			// Draw items

			Global.itemManager.Draw(shadowRenderTarget);

			
			Global.teleportManager.Draw(shadowRenderTarget);


			//
			// bombes
			//
			if (Global.bombCollection.nMatrix > 0) bombs.DrawInstance(Matrix.Identity, shadowRenderTarget);

			if (Global.bombCollection.nMatrix2 > 0) mines.DrawInstance(Matrix.Identity, shadowRenderTarget);
			


			//
			//vaisseaux
			//
			for (int index = 0; index < Global.players.Length; index++)
			{
				if (Global.players[index].status == 1)
				{
					// currentWeapon values 0 to 6 pick the weapon model drawn with the player's
					// weapon matrix; other values draw no weapon.
					switch (Global.players[index].currentWeapon)
					{
					case 0:
						weapon00.Draw(Global.players[index].mtx_weapon, shadowRenderTarget);
						break;
					case 1:
						weapon01.Draw(Global.players[index].mtx_weapon, shadowRenderTarget);
						break;
					case 2:
						weapon02.Draw(Global.players[index].mtx_weapon, shadowRenderTarget);
						break;
					case 3:
						weapon03.Draw(Global.players[index].mtx_weapon, shadowRenderTarget);
						break;
					case 4:
						weapon04.Draw(Global.players[index].mtx_weapon, shadowRenderTarget);
						break;
					case 5:
						weapon05.Draw(Global.players[index].mtx_weapon, shadowRenderTarget);
						break;
					case 6:
						weapon06.Draw(Global.players[index].mtx_weapon, shadowRenderTarget);
						break;
					}

					Global.players[index].Draw(shadowRenderTarget);
				}
			}


			for (int i = 0; i < Global.enemies.Length; i++)
			{
				if (Global.enemies[i].status == 1) Global.enemies[i].Draw(shadowRenderTarget);
			}
			
			map.Draw(Matrix.Identity, shadowRenderTarget);
			map.DrawAlpha(Matrix.Identity);



			Global.itemManager.DrawAlpha();
			Global.teleportManager.DrawAlpha();

			//
			// bombes
			//
			if (Global.bombCollection.nMatrix2 > 0) mines.DrawAlphaInstance(Matrix.Identity);

			// DRAW PARTICLES
			Global.flames.Draw(gameTime);

			// From here on, particles and effects write to both targets, which puts them into the
			// glow.
			device.BlendState = bsChannelAll;

			Global.explosionSmokeParticles.Draw(gameTime, false);
			Global.smokeTrailParticles.Draw(gameTime, false);
			Global.CanonSmokeTrailParticleSystem.Draw(gameTime, false);

			Global.explosionParticles.Draw(gameTime, false);
			Global.canonExplosionParticleSystem.Draw(gameTime, false);
			Global.explosionTrailParticles.Draw(gameTime, false);
			Global.CanonFlameTrailParticleSystem.Draw(gameTime, true);
			
			Global.projectileTrailParticles.Draw(gameTime, true);
			Global.projectileEnemyTrailParticles.Draw(gameTime, true);
			Global.smokePlumeParticles.Draw(gameTime, false);
			

			Global.teleportManager.DrawParticles(gameTime);

			// draw effects
			Global.eclair.Draw(Matrix.Identity,Global.cam.viewprojection);
			Global.laser.Draw(Matrix.Identity,Global.cam.viewprojection);
			device.DepthStencilState = DepthStencilState.Default;

			//
			// glow
			//


			device.SetRenderTargets(null);

			// filter to glow to blurRT2
			device.SetRenderTarget(blurRT1);
			// Horizontal blur: glowRT is scaled into the half-size blurRT1 with a one-texel step
			// of 1/width along X. The vertical pass then reads blurRT1 into blurRT2.
			SetBlurEffectParameters(1.0f / blurRT1.Width, 0);
			spriteBatch.Begin(0, BlendState.Opaque, null, null, null, gaussianBlurEffect);
			spriteBatch.Draw(glowRT, rectblur, Color.White);
			spriteBatch.End();

			SetBlurEffectParameters(0, 1.0f / blurRT1.Height);
			device.SetRenderTarget(blurRT2);
			spriteBatch.Begin(0, BlendState.Opaque, null, null, null, gaussianBlurEffect);
			spriteBatch.Draw(blurRT1, rectblur, Color.White);
			spriteBatch.End();



			//simple_blur
			device.SetRenderTarget(combineRT);
			// colorRT goes on sampler 1 while the blurred glow is the sprite texture.
			// combineEffect draws with both into combineRT at full size.
			device.Textures[1] = colorRT;
			device.SamplerStates[1] = SamplerState.PointClamp;
			spriteBatch.Begin(0, BlendState.Opaque, SamplerState.LinearClamp, null, null, combineEffect);
			spriteBatch.Draw(blurRT2, rectwindow, Color.White);
			spriteBatch.End();

			//
			// distort
			//
	

			device.SetRenderTarget(RenderTarget2);

			// The distortion map is drawn into RenderTarget2 over clearCol from map distorters,
			// heat particles and explosion waves. Depth is tested but not written.
			device.Clear(clearCol);

			device.DepthStencilState = DepthStencilState.DepthRead;

			map.DrawDistorter(Matrix.Identity);
			Global.heatParticles.Draw(gameTime, false);

		

			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

			Global.distortExplosionCollection.Draw(textureExplodeWave);

			spriteBatch.End();

			device.DepthStencilState = DepthStencilState.Default;



			device.SetRenderTarget(null);

			// RenderTarget2 goes on sampler 1, and combineRT is drawn to the back buffer through
			// the Distort technique.
			device.Textures[1] = RenderTarget2;
			distortEffect.CurrentTechnique = distortTechnique;
			spriteBatch.Begin(0, BlendState.Opaque, null, null, null, distortEffect);

			// on va aller chercher l'image depuis combineRT et pas RenderTarget1
			spriteBatch.Draw(combineRT, rectwindow, Color.White);
			spriteBatch.End();

			//
			// moving stars
			//
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

			// Each star is drawn with the texture for its value; a val other than 1, 10 or 50 is
			// not drawn.
			for (int i = 0; i < listmovingStars.Count; i++)
			{
				
				switch (listmovingStars[i].val)
				{ 
					case 1:
						spriteBatch.Draw(star01, listmovingStars[i].position, null, Color.White, 0, starsize, 0.25f, SpriteEffects.None, 0);
						break;
					case 10:
						spriteBatch.Draw(star10, listmovingStars[i].position, null, Color.White, 0, starsize, 0.25f, SpriteEffects.None, 0);
						break;
					case 50:
						spriteBatch.Draw(star50, listmovingStars[i].position, null, Color.White, 0, starsize, 0.25f, SpriteEffects.None, 0);
						break;
				}
			}

			spriteBatch.End();

			//
			// score
			//
			string cadrestar = String.Format("{0}", Global.players[indexlocal].stars);

			// The score text is centred on the score point by using half its measured size as the
			// origin. scoreScale and scoreScale2 come from the pulse in Update.
			Vector2 origin = gameFontOutline.MeasureString(cadrestar) / 2; 
			Vector2 posstars = Vector2.Zero;

			spriteBatch.Begin();
			spriteBatch.Draw(texHUD, new Vector2(Global.SafeArea.X, Global.SafeArea.Y + Global.SafeArea.Height - texHUD.Height - 2), Color.White);

			posstars.X = scorePositionX;
			posstars.Y = scorePositionY;

			spriteBatch.DrawString(gameFontOutline, cadrestar, posstars, color, 0, origin, scoreScale, 0, 0.5f);

			if(scoreScale2 > 0) {
				spriteBatch.DrawString(gameFontOutline, cadrestar, posstars, new Color(scoreAlpha2,scoreAlpha2,scoreAlpha2,scoreAlpha2), 0, origin, scoreScale2, 0, 0.5f);
			}

			//
			// timer
			//
			string cadre = String.Format("{0:00}:{1:00.0}", minutes, seconds);
			// Timer format {0:00}:{1:00.0}: 1 minute and 57.6 seconds shows as 01:57.6.
			spriteBatch.DrawString(gameFontOutline, cadre, new Vector2(Global.SafeArea.X + Global.SafeArea.Width - 290, Global.SafeArea.Y + 8), colorTimer, 0, new Vector2(0, 0), scaleTimer, 0, 0.5f);

			//
			// standings
			//
			for (int i = 0; i < Global.players.Length; i++)
			{
				// playerindices is sorted by ascending score, show the best first
				int index = Global.players.Length - 1 - i;

				cadrestar = Global.players[playerindices[index]].name + " (" + Global.players[playerindices[index]].stars + ")";

				origin = gameFontOutline.MeasureString(cadrestar) / 2.0f;

				// Each standings line sits 20 pixels below the previous one and is placed from the
				// right edge using its measured half width.
				spriteBatch.DrawString(gameFontOutline, cadrestar, new Vector2(Global.SafeArea.X + Global.SafeArea.Width - origin.X , Global.SafeArea.Y + 60 + (20 * i)), Color.GreenYellow, 0, new Vector2(0, 0), 0.50f, 0, 0.5f);
			}

			if (Global.players[indexlocal].status == 1)
			{
				// The energy bar is 144 pixels wide at 2000 energy. Integer math gives 72 pixels
				// at 1000 and 0 at 0.
				int value = (144 * Global.players[indexlocal].energy) / 2000;
				Rectangle barEnergy = new Rectangle(131, 621, value, 18);

				spriteBatch.Draw(energybar, barEnergy, Color.LightSkyBlue);
			}

			if (Global.players[indexlocal].bonustime > 0)
			{
				if (Global.players[indexlocal].bonustype == 4)
				{
					spriteBatch.Draw(bonus_missile, new Vector2(Global.SafeArea.X, Global.SafeArea.Y + Global.SafeArea.Height - texHUD.Height - 2), Color.White);

					Rectangle carreptit = new Rectangle();

					// Remaining shots are drawn as 13x12 squares 16 pixels apart, starting at x
					// 130: one, two or three of them.
					switch (Global.players[indexlocal].bonusmunition)
					{
						case 1:
							carreptit.X = 130;
							carreptit.Y = 606;
							carreptit.Width = 13;
							carreptit.Height = 12;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							break;
						case 2:
							carreptit.X = 130;
							carreptit.Y = 606;
							carreptit.Width = 13;
							carreptit.Height = 12;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							carreptit.X = 146;
							carreptit.Y = 606;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							break;
						case 3:
							carreptit.X = 130;
							carreptit.Y = 606;
							carreptit.Width = 13;
							carreptit.Height = 12;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							carreptit.X = 146;
							carreptit.Y = 606;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							carreptit.X = 162;
							carreptit.Y = 606;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							break;
					}



				}

				if (Global.players[indexlocal].bonustype == 5)
				{
					spriteBatch.Draw(bonus_mine, new Vector2(Global.SafeArea.X, Global.SafeArea.Y + Global.SafeArea.Height - texHUD.Height - 2), Color.White);

					Rectangle carreptit = new Rectangle();

					// Same shot squares as in the missile display.
					switch (Global.players[indexlocal].bonusmunition)
					{
						case 1:
							carreptit.X = 130;
							carreptit.Y = 606;
							carreptit.Width = 13;
							carreptit.Height = 12;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							break;
						case 2:
							carreptit.X = 130;
							carreptit.Y = 606;
							carreptit.Width = 13;
							carreptit.Height = 12;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							carreptit.X = 146;
							carreptit.Y = 606;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							break;
						case 3:
							carreptit.X = 130;
							carreptit.Y = 606;
							carreptit.Width = 13;
							carreptit.Height = 12;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							carreptit.X = 146;
							carreptit.Y = 606;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							carreptit.X = 162;
							carreptit.Y = 606;
							spriteBatch.Draw(energybar, carreptit, Color.OrangeRed);
							break;
					}
				}

				// Names the active bonus at the bottom-right of the safe area.
				if (Global.players[indexlocal].bonustime > 0)
			
				{

					switch (Global.players[indexlocal].bonustype)
					{
						case 0://ralenti
							cadre = "slow";
							break;

						case 1://auto mines

							cadre = "mine auto";
							break;

						case 2://vitesse
							cadre = "speed";
							break;

						case 3://invincibilité

							cadre = "invincible";
							break;

						case 4://super weapon
							cadre = "missile";
							break;

						case 5://super weapon
							cadre = "mine";
							break;

						default: cadre = "unknown";
							break;
					}

					origin = gameFontOutline.MeasureString(cadre) / 2.0f; 

					posstars.X = Global.SafeArea.X + Global.SafeArea.Width - origin.X;
					posstars.Y = Global.SafeArea.Y + Global.SafeArea.Height - origin.Y;

					spriteBatch.DrawString(gameFontOutline, cadre, posstars, Color.GreenYellow, 0, new Vector2(0, 0), 0.50f, 0, 0.5f);
				}

			}

			spriteBatch.End();

			// If the game is transitioning on or off, fade it out to black.
			if (TransitionPosition > 0 || pauseAlpha > 0)
			{
				// The fade mixes the screen transition with half the pause fade. Fully
				// transitioned in (TransitionAlpha 1) with pauseAlpha 1, alpha is 0.5.
				float alpha = MathHelper.Lerp(1f - TransitionAlpha, 1f, pauseAlpha / 2);

				Global.screenManager.FadeBackBufferToBlack(alpha);
			}
		}

		/// <summary>
		/// GameTime with zero times, given to GGgameTime while the screen is inactive, so
		/// everything that reads it then sees no elapsed time.
		/// </summary>
		GameTime gameTime0 = new GameTime();

	}
}
