/*
 * Simulates one turreted combatant, whether a local human, a computer bot or a remote peer,
 * through a pair of TankState values: simulationState holds the authoritative physics and
 * displayState holds what is rendered and heard. Local players pass stick input to UpdateLocal,
 * bots build that input in UpdateLocalBot from waypoints, grid pathfinding and nearby pickups, and
 * remote players are advanced by UpdateRemote from state that ReadNetworkPacket fills, blended
 * over six frames to hide packet gaps. Update runs the per-frame timers, bonus effects, weapon
 * fire, collision-grid registration and model matrices from the display state. Initialize and
 * LoadContent must both run before Update or Draw, because they create the arrays, grid entry,
 * model and effect handles those methods use. status is 0 while waiting to respawn, 1 while active
 * and drawn, and 2 once Damages drains energy to zero.
 */
using System;
using System.Collections.Generic;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace CYLATO
{
    public class Player : IAudioEmitter
    {        
        /// <summary>
        /// Sets the smoothing length for remote players: smoothingDecay is 1/6, so a blend that
        /// starts at 1 when a packet arrives reaches 0 after six UpdateRemote calls.
        /// </summary>
        const float FramesBetweenPackets = 6;
        /// <summary>
        /// Used in two ways. TurnToFace closes 60% of the remaining angle gap per step, and the
        /// bots use it as the length of the moveInput they generate.
        /// </summary>
        const float TurnRate = 0.6f;        
        const float TurretTurnRate = 0.8f;        
        /// <summary>
        /// UpdateState multiplies this by the square of the input component along the facing to get
        /// the acceleration added each step.
        /// </summary>
        const float Speed = 1.6f;        
        /// <summary>
        /// UpdateState multiplies the horizontal velocity by this after every step. With a constant
        /// acceleration a, the stored velocity v settles where v = 0.8·(v + a), which is v = 4a.
        /// </summary>
        const float Friction = 0.8f;
        /// <summary>
        /// Only a local player has its energy reduced in Damages. A remote player's energy arrives
        /// in its packets instead.
        /// </summary>
        public bool isLocal=false;
        public PlayerIndex playerindex;
        int gamerIndex;        
        /// <summary>
        /// profile stays null until the asynchronous fetch started in the gamer constructor
        /// completes.
        /// </summary>
        public Gamer gamer;         GamerProfile profile;        
        public Texture2D icon;        
        public string name;
        /// <summary>
        /// Counts deaths. Damages increments it each time energy reaches zero, and only Initialize
        /// resets it.
        /// </summary>
        public int stat_dead = 0;
        /// <summary>
        /// Remaining bonus time in milliseconds, counted down in Update. bonustype selects the
        /// effect, and bonusmunition counts the shots or mines left for types 4 and 5.
        /// </summary>
        public int bonustime;
        public int bonustype;
        public int bonusmunition;

        /// <summary>
        /// Milliseconds since the bot last used a type 4 or type 5 bonus. Both types share this
        /// counter, which gives at most one use per 500 ms.
        /// </summary>
        int controlstime = 0;

        /// <summary>
        /// Blink toggle used during invincibility. Update flips it every 60 ms or so, and Draw
        /// skips the normal model while it is 1.
        /// </summary>
        int clignote = 0;
        int clignotetime = 0;



        /// <summary>
        /// We store two state structures: one for simulation code to manipulate,
        /// one that represents the last state we displayed. This lets us do
        /// smoothing for networking packet loss.
        /// </summary>
        TankState simulationState;
        /// <summary>
        /// Holds the state being blended away from during remote smoothing. For bots it is also
        /// overwritten with simulationState after each step. Because TankState is a struct, every
        /// assignment between these three fields copies the values instead of sharing them.
        /// </summary>
        TankState previousState;
        TankState displayState;               
        
        /// <summary>
        /// Movement stick in an input plane where x maps to negative world X and y maps to world Z,
        /// matching how UpdateState turns rotation into velocity.
        /// </summary>
        public Vector2 moveInput;       
        public Vector2 turretInput;        
        public int buttonsInput = 0;        
        /// <summary>
        /// Blend weight between the fresh network state (0) and the previously displayed state (1).
        /// ReadNetworkPacket sets it to 1 and UpdateRemote lowers it by smoothingDecay each call.
        /// </summary>
        float currentSmoothing;
        /// <summary>
        /// These three properties read and write the simulation state, not the display state that
        /// the IAudioEmitter members expose.
        /// </summary>
        public Vector3 SimPosition {get{ return simulationState.Position;}  set{ simulationState.Position = value;}}
        public float SimRotation {get{ return simulationState.Rotation; }  set{ simulationState.Rotation = value;}}
        public Vector3 SimVelocity {get{ return simulationState.Velocity; } set{ simulationState.Velocity = value;}}
        protected float smoothingDecay = 1.0f / FramesBetweenPackets;        
        /// <summary>
        /// One 60 Hz frame. ReadNetworkPacket replays UpdateState once for each whole frame of
        /// estimated latency.
        /// </summary>
        protected TimeSpan oneFrame = TimeSpan.FromSeconds(1.0 / 60.0);        
        /// <summary>
        /// Average of the last 100 (receive time minus send time) samples. Only each packet's
        /// deviation from this average is treated as extra lag, so a fixed offset between the two
        /// machines' game clocks cancels out.
        /// </summary>
        RollingAverage clockDelta = new RollingAverage(100);       
        
        /// <summary>
        /// Collision sphere that UpdateState rebuilds on every call, centred at height 6 with
        /// radius 8, and that Intersection.testCollision adjusts.
        /// </summary>
        public BoundingSphere sphere;        
        public bool isBot = false;
        /// <summary>
        /// Bot behaviour: 0 follows waypoint paths, 1 chases the nearest player, and 2 flees toward
        /// escape points.
        /// </summary>
        int botMode = 0;
        /// <summary>
        /// Current waypoint path, the index within it, and the travel direction (0 for increasing
        /// index, 1 for decreasing). Bots only.
        /// </summary>
        int WayPointPath;
        int WayPointDirection;
        int WayPointIndex;
        /// <summary>
        /// Index in path of the node the bot is currently standing on. The bot steers toward the
        /// entry just before it.
        /// </summary>
        int NodePos;
        List<PathReturnNode> path;
       
        
        public Vector3 forward;        
        public Vector3 right;        
        
        /// <summary>
        /// Body transform rebuilt in each Update from the display state. Draw and DrawShadow use
        /// it, and mtx_weapon is built on top of it.
        /// </summary>
        Matrix World;

        /// <summary>
        /// Tracks the animation now playing (0 idle, 1 moving), so that PlayAnim is only called
        /// when this changes.
        /// </summary>
        private int currentAnim = 0;
        
        /// <summary>
        /// Set by Damages so that the next Draw renders the flash effect once and then clears it.
        /// </summary>
        bool hit = false;

        #region IAudioEmitter Membres
        /// <summary>
        /// Speed factor from bonuses, reset to 1 in each Update. UpdateLocal multiplies moveInput
        /// by it, so 0.4 slows the player and 1.5 speeds it up.
        /// </summary>
        float currentspeed = 1.0f;
        /// <summary>
        /// Audio emitter members return display values, so sounds follow the rendered position,
        /// including the smoothed one for remote players.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return displayState.Position;
            }
        }

        public Vector3 Velocity
        {
            get
            {
                return displayState.Velocity;
            }
        }

        public Vector3 Forward
        {
            get
            {
                return displayState.Forward;
            }
        }

        public Vector3 Up
        {
            // Assume players are always standing up.
            get
            {
                return Vector3.Up;
            }
        }

        #endregion
        
        /// <summary>
        /// Constructor for a computer-controlled player.
        /// </summary>
        public Player(int gamerIndex)
        {
            this.gamerIndex = gamerIndex;
            
            gamer = null;
            profile = null;
            icon = null;
            
            isBot = true;
            botMode = 0;
            // Bots have no gamer profile, so a fixed name is built from the slot index, for
            // example slot 2 gives "CPU_2".
            name = "CPU_" + gamerIndex;
        }
        
        /// <summary>
        /// Constructor for a player controlled by the given gamer; the name
        /// and picture are taken from the gamer's profile.
        /// </summary>
        public Player(int gamerIndex, Gamer gamer)
        {
            this.gamerIndex = gamerIndex;
            this.gamer = gamer; 
          
            profile = null;
            icon = null;            
            // Placeholder name until the profile arrives. The callback below then replaces it with
            // the gamertag.
            name = "Player_" + gamerIndex;

            if (gamer != null)
            {
                // Fetches the profile asynchronously and passes the gamer through as the async
                // state, so the callback can finish the request and read the gamertag and picture
                // from the same object. name and icon change whenever this completes.
                gamer.BeginGetProfile((IAsyncResult result) =>
                {                      
                    Gamer gamer2 = result.AsyncState as Microsoft.Xna.Framework.GamerServices.Gamer;
                    profile = gamer2.EndGetProfile(result);

                    name = gamer2.Gamertag;
                    // Disposes the picture stream once the texture has been created from it.
                    using (System.IO.Stream picture = profile.GetGamerPicture())
                        icon = Texture2D.FromStream(Global.graphicsDevice, picture);

                }, gamer);
            }
            isBot = false;
        }

        /// <summary>
        /// Initializes the player's state.
        /// </summary>
        public void Initialize()
        {
            // Resets scores, bearings and timers for a new round. Every array the bot logic and
            // Update index is allocated here, so this must run before UpdateLocalBot or Update.
            stat_dead = 0;
            isLocal = false;
            right = Vector3.Zero;
            forward = Vector3.Zero;

            // One squared distance per player slot, filled outside this class. The player's own
            // slot is set to 0, and UpdateLocalBot skips that slot so the player never picks
            // itself as the nearest.
            sqDistPlayer = new float[4];            
            sqDistPlayer[gamerIndex] = 0;

            sqDistEnemy = new float[4];            

            ptcells = 0;
            // Scratch list of grid cells scanned by UpdateLocalBot. Its 17×17 window needs at most
            // 289 entries, which fits in 512.
            cells = new int[512];

            // Muzzle-flash light. The weapon code in Update moves it, recolours it and switches it
            // on or off.
            weaponlight = new PointLight(Vector3.Zero, 200f, 2.0f, Color.Orange.ToVector3());
            currentWeapon = 0;
            currentAnim = 0;

            invincible = 0;
            status = 0;
            energy = 0;
            stars = 0;
    
            /// Initialize the state.
            
            simulationState.Rotation = 0;
            simulationState.TurretRotation = 0;            
            simulationState.Position = Vector3.Zero;            
            simulationState.Velocity = Vector3.Zero;

            // Grid entry tag: the object type goes in the upper 16 bits and the slot index in the
            // lower 16. UpdateLocalBot decodes grid entries the same way with & 0xFFFF and >> 16.
            valGrid = ((int)EnumTypeObjectGrid.Player << 16) + gamerIndex;

            // Places the player at its slot's start point, then copies that state into the display
            // and previous states so no smoothing runs from the origin.
            simulationState.Position = WayPointMap.startpoints[gamerIndex];
            displayState = simulationState;
            previousState = simulationState; 

            // Converts the world position to a row-major cell index: (x − zonemin.X)·factor gives
            // the column and the Z axis gives the row. For example, column 5 and row 3 on a grid
            // 100 cells wide gives cell 305.
            int gridX = (int)((simulationState.Position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int gridZ = (int)((simulationState.Position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            gridcell = (gridX + gridZ * Intersection.collisionMAP.sX);
            // Matches oldgridcell to gridcell so that the first Update sees no cell change and
            // does not remove an entry that was never added.
            oldgridcell = gridcell;

            Intersection.grid.listObjects[gridcell].Add(valGrid);

            // A bot anchors its patrol on the waypoint path and index nearest to the spawn point.
            if (isBot)
            {
                WayPointMap.getClosestPoint(simulationState.Position, out WayPointDirection, out WayPointPath, out WayPointIndex);
            }
        }

        /// <summary>
        /// Cell-index bookkeeping for the collision grid: gridcell is the current cell, and
        /// oldgridcell is where valGrid is currently listed.
        /// </summary>
        private int valGrid;
        int oldgridcell;
        public int gridcell;
        int ptcells;
        int[] cells;

        public int status;
        public  int stars;
        public  int energy;
        public  int invincible;
        /// <summary>
        /// Squared distances to each player and each enemy, written by other code and read by
        /// UpdateLocalBot to find the nearest targets.
        /// </summary>
        public float[] sqDistPlayer;
        public float[] sqDistEnemy;
        public int teleport;
        public bool lightning_proximity;
        public Vector3 lightning_closestPt;

        BELBEDORModel model;
        /// <summary>
        /// Millisecond accumulators: wait paces weapon shots and their sounds, wait2 paces smoke
        /// puffs, and minetime paces the mines dropped by bonus type 1.
        /// </summary>
        int wait = 0;
        int time;
        /// <summary>
        /// True while a flash timer is pending. The release branch in Update then leaves the light
        /// for that timer to switch off.
        /// </summary>
        private bool timerlight;
        /// <summary>
        /// Alternates between 0 and 1 so that weapon 5 fires from the left and right barrels in
        /// turn.
        /// </summary>
        int doublecanon = 0;
        int wait2 = 0;
        int minetime = 0;

        /// <summary>
        /// Loads the skinned model and the hit-flash effect. The effect parameter handles are kept
        /// so Update and Draw can set them without lookups by name. Call this before Update, which
        /// dereferences model and effectFlashParamAnimIndex.
        /// </summary>
        public void LoadContent(ContentManager content, string name)
        {            
            model = content.Load<BELBEDORModel>(name);
            model.Initialize(Global.graphicsDevice,false);
            model.LoadContent();

            effectFlash = content.Load<Effect>("effects\\BelbedorSkinnedFlash");
            effectFlashParamViewProj = effectFlash.Parameters["ViewProj"];
            effectFlashParamWorld = effectFlash.Parameters["World"];
            effectFlashParamAnimIndex = effectFlash.Parameters["animation"];
            // Passes the skin's animation index and texture to the flash shader. The deltas are
            // one texel step, for example 1/256 = 0.00390625 for a texture 256 wide.
            effectFlashParamAnimIndex.SetValue(model.skinPlayer.index);
            effectFlash.Parameters["AnimationTexture"].SetValue(model.skintexture);
            effectFlash.Parameters["BoneDelta"].SetValue(1f / model.skintexture.Width);
            effectFlash.Parameters["RowDelta"].SetValue(1f / model.skintexture.Height);
        }

        Effect effectFlash;
        public EffectParameter effectFlashParamViewProj;
        EffectParameter effectFlashParamWorld;
        EffectParameter effectFlashParamAnimIndex;


        public PointLight weaponlight;
        public int currentWeapon;

        /// <summary>
        /// Last 3D sound cue started by a weapon, kept so that releasing a continuous weapon can
        /// stop it immediately.
        /// </summary>
        Cue currentCue;

        /// <summary>
        /// Weapon transform: turret yaw relative to the body, then model bone 14, then the body
        /// World matrix.
        /// </summary>
        public Matrix mtx_weapon;

        /// <summary>
        /// lastmove is 1 after a bot has steered toward a pickup, so it re-anchors to the waypoints
        /// on its next patrol step. watchdog counts milliseconds during which lastPosition has not
        /// changed.
        /// </summary>
        int lastmove = 0;
        float watchdog = 0;
        Vector3 lastPosition = Vector3.Zero;

        /// <summary>
        /// Advances per-frame timers and bonus effects, updates the grid cell, plays the movement
        /// animation, fires the selected weapon from turretInput, emits damage smoke, and rebuilds
        /// the World and weapon matrices. Every timer here counts whole milliseconds of elapsed
        /// game time.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            time = gameTime.ElapsedGameTime.Milliseconds;
            wait += time;
            wait2 += time;
            controlstime += time;

            // An exactly unchanged display position counts as stuck. UpdateLocalBot resets a bot
            // to waypoint mode once this exceeds 250 ms.
            if (lastPosition == displayState.Position)
            {
                watchdog += time;
            }
            else
            {
                lastPosition = displayState.Position;
                watchdog = 0;
            }

            // Counts the invincibility time down, clamping at zero. While it runs, clignote flips
            // each time more than 60 ms have passed, which makes the model blink.
            invincible -= time;
            if (invincible < 0)
            {
                invincible = 0;
                clignote = 0;
                clignotetime = 0;
            }
            else
            {
                clignotetime += time;
                if (clignotetime > 60)
                {
                    clignotetime = 0;
                    clignote ^= 1;
                }
            }

            bonustime -= time;
            if (bonustime < 0)
            {
                bonustime = 0;
            }

            // Bonus effects are applied each frame while bonustime > 0. Type 1 drops a mine each
            // time more than 1000 ms have passed.
            currentspeed = 1.0f;
            minetime += time;
            if (bonustime > 0)
            {
                switch(bonustype)
                {
                    case 0:
                        currentspeed = 0.4f;
                        break;

                    case 1:
                        if (minetime > 1000)
                        {
                            minetime = 0;
                            Global.bombCollection.Create(displayState.Position, 0, gamerIndex);
                        }
                        break;

                    case 2:
                        currentspeed = 1.5f;
                        break;
                    // Types 4 and 5 hold bonustime at 5000 each frame, so they never run out by
                    // time. They end when UpdateLocalBot uses up bonusmunition and zeroes
                    // bonustime and bonustype.
                    case 4:
                        bonustime = 5000;
                        break;
                    case 5:
                        bonustime = 5000;
                        break;
                    default:
                        break;
                }
            }            

            // Recomputes the cell from the display position. When it changes, valGrid is moved
            // from the old cell's list to the new one, creating the list if the cell has none yet.
            int gridX = (int)((displayState.Position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int gridZ = (int)((displayState.Position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            gridcell = (gridX + gridZ * Intersection.collisionMAP.sX);

            if (oldgridcell!=gridcell)
            {
                Intersection.grid.listObjects[oldgridcell].Remove(valGrid);
                if (Intersection.grid.listObjects[gridcell] == null) Intersection.grid.listObjects[gridcell] = new List<int>();
                Intersection.grid.listObjects[gridcell].Add(valGrid);
                oldgridcell = gridcell;
            }


            // Input under 0.001 squared length (about 0.03 long) counts as standing still, so
            // small stick drift does not trigger the walk animation.
            if (moveInput.LengthSquared() > 0.001f)
            {
                if (currentAnim != 1)
                {
                    currentAnim = 1;
                    model.PlayAnim("anim02");
                }
            }
            else
            {
                if (currentAnim != 0)
                {
                    currentAnim = 0;
                    model.PlayAnim("anim01");
                }
            }
            // Any non-zero aim fires the current weapon. The field turretInput is normalised in
            // place, and the muzzle sits 8 units out along the aim at height 12. Aim (x, y) maps
            // to the world direction (−x, 0, y), the same mapping UpdateState uses.
            if(turretInput.LengthSquared() > 0)
            {
                
                switch(currentWeapon)
                {
                    
                    case 0 : 
                        Vector3 pos1 = Vector3.Zero;
                        turretInput.Normalize();
                        pos1.X = -8.0f * turretInput.X; pos1.Y = 12.0f; pos1.Z = 8.0f * turretInput.Y;
                        pos1.X += displayState.Position.X; pos1.Y += displayState.Position.Y; pos1.Z += displayState.Position.Z; 
                        // Fires when more than 180 ms have passed since the last shot. A 420-speed
                        // bullet is launched along the aim, the flash is lit, and a short timer
                        // switches it off again.
                        if (wait > 180)
                        {
                            wait = 0;
                            Vector3 v1 = Vector3.Zero;
                            v1.X = -turretInput.X; v1.Z = turretInput.Y;
                            Global.bulletCollection.Create(pos1, 420 * v1, gamerIndex);

                            weaponlight.position.X = pos1.X;
                            weaponlight.position.Y = pos1.Y;
                            weaponlight.position.Z = pos1.Z;
                            weaponlight.bs.Center.X = weaponlight.position.X;
                            weaponlight.bs.Center.Y = weaponlight.position.Y;
                            weaponlight.bs.Center.Z = weaponlight.position.Z;
                            weaponlight.color = Color.Yellow.ToVector3();
                            weaponlight.state = true;
                            Global.timers.Create(0.07f, false, (Timer timer) =>
                            {
                                weaponlight.state = false;
                                timerlight = false;
                            });
                            timerlight = true;

                            currentCue = Global.audioManager.Play3DCue("m16shoot", this);
                        }
                        break;
                    case 1 :
                        Vector3 pos2 = Vector3.Zero;
                        turretInput.Normalize();
                        pos2.X = -8.0f * turretInput.X; pos2.Y = 12.0f; pos2.Z = 8.0f * turretInput.Y;
                        pos2.X += displayState.Position.X; pos2.Y += displayState.Position.Y; pos2.Z += displayState.Position.Z;
                        // Same as weapon 0, but with an 80 ms interval and a different sound.
                        if (wait > 80)
                        {
                            wait = 0;
                            Vector3 v2 = Vector3.Zero;
                            v2.X = -turretInput.X; v2.Z = turretInput.Y;
                            Global.bulletCollection.Create(pos2, 420 * v2, gamerIndex);

                            weaponlight.position.X = pos2.X;
                            weaponlight.position.Y = pos2.Y;
                            weaponlight.position.Z = pos2.Z;
                            weaponlight.bs.Center.X = weaponlight.position.X;
                            weaponlight.bs.Center.Y = weaponlight.position.Y;
                            weaponlight.bs.Center.Z = weaponlight.position.Z;
                            weaponlight.color = Color.Yellow.ToVector3();
                            weaponlight.state = true;
                            Global.timers.Create(0.07f, false, (Timer timer) =>
                            {
                                weaponlight.state = false;
                                timerlight = false;
                            });
                            timerlight = true;
                            currentCue = Global.audioManager.Play3DCue("minigunshoot", this);
                        }
                        break;
                    case 2 :
                        Vector3 pos3 = Vector3.Zero;
                        turretInput.Normalize();
                        pos3.X = -8.0f * turretInput.X; pos3.Y = 12.0f; pos3.Z = 8.0f * turretInput.Y;
                        pos3.X += displayState.Position.X; pos3.Y += displayState.Position.Y; pos3.Z += displayState.Position.Z;
                        // Continuous beam: the laser is generated every frame while aiming, and
                        // the light sits 40 units along the beam and stays on. Only the sound is
                        // paced, restarting when more than 800 ms have passed.
                        Vector3 v3 = Vector3.Zero;
                        v3.X = -turretInput.X; v3.Z = turretInput.Y;
                        Vector2 v3d = Vector2.Zero;
                        v3d.X = -turretInput.X; v3d.Y = -turretInput.Y;
                        Global.laser.Generate(pos3, v3d, gamerIndex);
                        weaponlight.position.X = pos3.X + 40 * v3.X;
                        weaponlight.position.Y = pos3.Y;
                        weaponlight.position.Z = pos3.Z + 40 * v3.Z;
                        weaponlight.bs.Center.X = weaponlight.position.X;
                        weaponlight.bs.Center.Y = weaponlight.position.Y;
                        weaponlight.bs.Center.Z = weaponlight.position.Z;
                        weaponlight.color = Color.OrangeRed.ToVector3();
                        weaponlight.state = true;
                        if(wait>800)
                        {
                            wait = 0;
                            currentCue = Global.audioManager.Play3DCue("laser", this);
                        }
                        break;
                    case 3 :
                        Vector3 pos4 = Vector3.Zero;
                        turretInput.Normalize();
                        pos4.X = -8.0f * turretInput.X; pos4.Y = 12.0f; pos4.Z = 8.0f * turretInput.Y;
                        pos4.X += displayState.Position.X; pos4.Y += displayState.Position.Y; pos4.Z += displayState.Position.Z;
                        // Single heavy shot every 500 ms at speed 400, with a longer 0.1 flash.
                        if (wait > 500)
                        {
                            wait = 0;
                            Vector3 v4 = Vector3.Zero;
                            v4.X = -turretInput.X; v4.Z = turretInput.Y;
                            Global.canonCollection.Create(pos4, 400 * v4,gamerIndex);
                            weaponlight.position.X = pos4.X;
                            weaponlight.position.Y = pos4.Y;
                            weaponlight.position.Z = pos4.Z;
                            weaponlight.bs.Center.X = weaponlight.position.X;
                            weaponlight.bs.Center.Y = weaponlight.position.Y;
                            weaponlight.bs.Center.Z = weaponlight.position.Z;
                            weaponlight.color = Color.OrangeRed.ToVector3();
                            weaponlight.state = true;
                            Global.timers.Create(0.1f, false, (Timer timer) =>
                            {
                                weaponlight.state = false;
                                timerlight = false;
                            });
                            timerlight = true;
                            currentCue = Global.audioManager.Play3DCue("minigunshoot", this);
                        }
                        break;

                    case 4:
                        Vector3 pos5 = Vector3.Zero;
                        turretInput.Normalize();
                        pos5.X = -8.0f * turretInput.X; pos5.Y = 12.0f; pos5.Z = 8.0f * turretInput.Y;
                        pos5.X += displayState.Position.X; pos5.Y += displayState.Position.Y; pos5.Z += displayState.Position.Z;
                        
                        Vector3 v5 = Vector3.Zero;
                        v5.X = -turretInput.X; v5.Z = turretInput.Y;
                        Global.flames.Add(pos5, v5, gamerIndex);
                        weaponlight.position.X = pos5.X + 40 * v5.X;
                        weaponlight.position.Y = pos5.Y;
                        weaponlight.position.Z = pos5.Z + 40 * v5.Z;
                        weaponlight.bs.Center.X = weaponlight.position.X;
                        weaponlight.bs.Center.Y = weaponlight.position.Y;
                        weaponlight.bs.Center.Z = weaponlight.position.Z;
                        weaponlight.color = Color.Orange.ToVector3();
                        weaponlight.state = true;
                        if(wait > 650)
                        {
                            wait = 0;
                            currentCue = Global.audioManager.Play3DCue("flame", this);
                        }
                        break;

                    case 5:
                        Vector3 pos6 = Vector3.Zero;
                        turretInput.Normalize();
                        pos6.X = -8.0f * turretInput.X; pos6.Y = 12.0f; pos6.Z = 8.0f * turretInput.Y;
                        pos6.X += displayState.Position.X; pos6.Y += displayState.Position.Y; pos6.Z += displayState. Position.Z; 
                        if (wait > 250)
                        {
                            wait = 0;
                            Vector3 v6 = Vector3.Zero;
                            v6.X = -turretInput.X; v6.Z = turretInput.Y;
                            v6.Normalize();

                            // v6n is v6 turned a quarter turn in the XZ plane. The shots start 2
                            // units to either side of the muzzle, switching side with doublecanon
                            // on each shot fired every 250 ms.
                            Vector3 v6n = Vector3.Zero;
                            v6n.X = v6.Z;
                            v6n.Z = -v6.X;
                            if (doublecanon == 0)
                                Global.doubleCanonCollection.Create(pos6 - 2 * v6n, Global.playerDoubleCanonVelocity * v6, gamerIndex, 0);
                            else
                                Global.doubleCanonCollection.Create(pos6 + 2 * v6n, Global.playerDoubleCanonVelocity * v6, gamerIndex, 0);
                            doublecanon ^= 1;
                            weaponlight.position.X = pos6.X;
                            weaponlight.position.Y = pos6.Y;
                            weaponlight.position.Z = pos6.Z;
                            weaponlight.bs.Center.X = weaponlight.position.X;
                            weaponlight.bs.Center.Y = weaponlight.position.Y;
                            weaponlight.bs.Center.Z = weaponlight.position.Z;
                            weaponlight.color = Color.Yellow.ToVector3();
                            weaponlight.state = true;
                            Global.timers.Create(0.1f, false, (Timer timer) =>
                            {
                                weaponlight.state = false;
                                timerlight = false;
                            });
                            timerlight = true;
                            currentCue = Global.audioManager.Play3DCue("minigunshoot", this);
                        }
                        break;

                    case 6:
                        Vector3 pos7 = Vector3.Zero;
                        turretInput.Normalize();
                        pos7.X = -8.0f * turretInput.X; pos7.Y = 12.0f; pos7.Z = 8.0f * turretInput.Y;
                        pos7.X += displayState.Position.X; pos7.Y += displayState.Position.Y; pos7.Z += displayState.Position.Z;
                        Vector3 v7 = Vector3.Zero;
                        v7.X = -turretInput.X; v7.Z = turretInput.Y;
                        Vector3 v7d = Vector3.Zero;
                        // Lightning from the muzzle to a point 160 units out along the aim at
                        // height 12. Like the laser it is generated every frame, and its sound is
                        // paced at 1200 ms.
                        v7d.X = -160 * turretInput.X; v7d.Y = 12.0f; v7d.Z = 160 * turretInput.Y;
                        v7d.X += displayState.Position.X; v7d.Y += displayState.Position.Y; v7d.Z += displayState.Position.Z;
                        Global.eclair.Generate(pos7, v7d);

                        weaponlight.position.X = pos7.X + 40 * v7.X;
                        weaponlight.position.Y = pos7.Y;
                        weaponlight.position.Z = pos7.Z + 40 * v7.Z;
                        weaponlight.bs.Center.X = weaponlight.position.X;
                        weaponlight.bs.Center.Y = weaponlight.position.Y;
                        weaponlight.bs.Center.Z = weaponlight.position.Z;
                        weaponlight.color = Color.LightBlue.ToVector3();
                        weaponlight.state = true;
                        if (wait > 1200)
                        {
                            wait = 0;
                            currentCue = Global.audioManager.Play3DCue("Electric", this);
                        }
                        break;

                    default:
                        break;
                }
                
            }
            else if (weaponlight.state == true && timerlight == false)
            {
                // When the aim is released with the light still on and no timer pending, the
                // continuous weapons stop their cue. wait is set to the weapon's sound interval so
                // the sound restarts on the very next press. The flamethrower keeps its glow for a
                // further 0.5 timer before switching off.
                if (currentWeapon == 2)
                {
                    weaponlight.state = false;
                    if(!currentCue.IsDisposed)currentCue.Stop(AudioStopOptions.Immediate);
                    wait = 800;
                }
                if (currentWeapon == 6)
                {
                    weaponlight.state = false;
                    if (!currentCue.IsDisposed)currentCue.Stop(AudioStopOptions.Immediate);
                    wait = 1250;
                }
                if (currentWeapon == 4)
                {
                    timerlight = true;
                    Global.timers.Create(0.5f, false, (Timer timer) =>
                    {
                        weaponlight.state = false;
                        timerlight = false;
                    });
                    if (!currentCue.IsDisposed)currentCue.Stop(AudioStopOptions.Immediate);
                    wait = 650;
                }
            }
            
            // Smoke only below 1000 energy. The interval is lerp(20, 400, energy/2000), for
            // example 500 energy gives s = 0.25 and a puff every 115 ms, so weaker players smoke
            // more often.
            if (energy < 1000)
            {
                float s = energy;
                s /= 2000.0f;
                float v = MathHelper.Lerp(20, 400, s);
                if (wait2 > v)
                {
                    wait2 = 0;
                    Vector3 v2 = Vector3.Zero;
                    v2.Y = 20;
                    Global.smokePlumeParticles.AddParticle(displayState.Position, v2);
                }
             }
            model.Update(gameTime);

            // The extra quarter turn aligns the model with the rotation convention UpdateState
            // uses.
            World = Matrix.CreateRotationY(displayState.Rotation + MathHelper.PiOver2) * Matrix.CreateTranslation(displayState.Position);
            mtx_weapon = Matrix.CreateRotationY(displayState.TurretRotation - displayState.Rotation) * model.Bone[14] * World;

            // Keeps the flash shader on the same animation index as the skinned model after
            // model.Update.
            effectFlashParamAnimIndex.SetValue(model.skinPlayer.index);
        } 
       
        /// <summary>
        /// Clears both sticks so that no further movement or firing comes from stale input once
        /// play stops.
        /// </summary>
        public void EndOfGame()
        {
            turretInput = Vector2.Zero;
            moveInput = Vector2.Zero;
        }

        /// <summary>
        /// Sets status to 0, which hides the player, and schedules reSpawn on a 3.0 timer.
        /// </summary>
        public void Spawn()
        {
            status = 0;
            Global.timers.Create(3.0f, false, (Timer timer) =>
            {
                reSpawn();
            });
        }

        /// <summary>
        /// Restores the start point, full energy (2000) and 3000 ms of invincibility, and sets
        /// status to 1. The display and previous states are copied as well, so a remote blend does
        /// not slide from the death position.
        /// </summary>
        public void reSpawn()
        {
            simulationState.Position = WayPointMap.startpoints[gamerIndex];
            displayState = simulationState;
            previousState = simulationState;     
            if (isBot)
            {
                botMode = 0;
                WayPointMap.getClosestPoint(simulationState.Position, out WayPointDirection, out WayPointPath, out WayPointIndex);
            }
            moveInput = Vector2.Zero;
            turretInput = Vector2.Zero;
            energy = 2000;
            status = 1;
            invincible = 3000;
        }

        /// <summary>
        /// Builds moveInput and turretInput for a bot and then runs the same UpdateLocal step as a
        /// human player. Players that are not bots are left untouched.
        /// </summary>
        public void UpdateLocalBot()
        {
            if (isBot == true)
            {
                moveInput = Vector2.Zero;
                turretInput = Vector2.Zero;
                buttonsInput = 0;

                // Linear scans for the nearest other player and the nearest enemy by the squared
                // distances stored in the arrays. The indices stay 0 if no entry is below
                // float.MaxValue.
                int nearestPlayer = 0;
                float minDistPlayer = float.MaxValue;
                for (int i = 0; i < Global.players.Length; i++)
                {
                    if (i != gamerIndex)
                    {
                        if (minDistPlayer > sqDistPlayer[i])
                        {
                            minDistPlayer = sqDistPlayer[i];
                            nearestPlayer = i;
                        }
                    }
                }

                int nearestEnemy = 0;
                float minDistEnemy = float.MaxValue;
                for (int i = 0; i < Global.enemies.Length; i++)
                {
                    if (minDistEnemy > sqDistEnemy[i])
                    {
                        minDistEnemy = sqDistEnemy[i];
                        nearestEnemy = i;
                    }
                }
                int alea;
                // Mode changes: patrol switches to flee when a player is within 128 units
                // (16·16·64 = 16384 squared). Chase and flee return to patrol beyond 196 units
                // (38416 squared) and re-anchor to the closest waypoint.
                switch (botMode)
                {
                    case 0:
                        if (minDistPlayer < 16 * 16 * 64)
                        {
                            botMode = 2;                            
                            // Keeps drawing random escape points until one differs from the
                            // current one and is more than about 181 units away (32768 squared).
                            while (true)
                            {
                                alea = rand.Next(WayPointMap.escapepoints.Count);
                                if (alea != fuite)
                                {
                                    Vector3 escape1 = displayState.Position - WayPointMap.escapepoints[alea];
                                    float dist1 = escape1.LengthSquared();
                                    if (dist1 > 32768)
                                        break;
                                }
                            }
                            fuite = alea;
                        }                        
                        break;
                    case 1:
                        if (minDistPlayer > 196 * 196)
                        {
                            botMode = 0;
                            WayPointMap.getClosestPoint(displayState.Position, out WayPointDirection, out WayPointPath, out WayPointIndex);
                        }
                        break;
                    case 2:
                        if (minDistPlayer > 196 * 196)
                        {
                            fuite = -1;
                            botMode = 0;
                            WayPointMap.getClosestPoint(displayState.Position, out WayPointDirection, out WayPointPath, out WayPointIndex);
                        }
                        break;
                }
                // A bot that has not moved for 250 ms goes back to patrol on the closest waypoint.
                if (watchdog > 250)
                {
                    watchdog = 0;
                    botMode = 0;
                    WayPointMap.getClosestPoint(displayState.Position, out WayPointDirection, out WayPointPath, out WayPointIndex);
                }

                // Scans a 17×17 cell window centred on the bot, clamped to the grid edges, for
                // pickups and teleports.
                int gridX = (int)((displayState.Position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                int gridZ = (int)((displayState.Position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                ptcells = 0;

                int xcmin = gridX - 8;
                if (xcmin < 0) xcmin = 0;
                int ycmin = gridZ - 8;
                if (ycmin < 0) ycmin = 0;
                int xcmax = gridX + 8;
                if (xcmax >= Intersection.collisionMAP.sX) xcmax = Intersection.collisionMAP.sX - 1;
                int ycmax = gridZ + 8;
                if (ycmax >= Intersection.collisionMAP.sY) ycmax = Intersection.collisionMAP.sY - 1;


                // The row bounds become row offsets (row × sX), so each cell index is column +
                // offset, and cur steps down one row per pass.
                ycmin = (ycmin) * (Intersection.collisionMAP.sX);
                ycmax = (ycmax) * (Intersection.collisionMAP.sX);

                int ptc2;
                int cur = ycmin;
                while (cur <= ycmax)
                {
                    for (int i = xcmin; i <= xcmax; i++)
                    {
                        cells[ptcells++] = i + cur;
                    }
                    cur = cur + Intersection.collisionMAP.sX;
                }
                
                /// Recherche des bonus
                Vector3 closestBonus = Vector3.Zero;
                // Both minimums start at −1, which means nothing was found yet. Only candidates
                // with a clear line (isCollide false) are counted. minDist tracks the nearest item
                // and its position goes to closestBonus.
                float minDist = -1.0f;
                float minDist2 = -1.0f;
                for (ptc2 = 0; ptc2 < ptcells; ptc2++)
                {
                    int rcc = cells[ptc2];

                    for (int ptcContent = 0; ptcContent < Intersection.grid.listObjects[rcc].Count; ptcContent++)
                    {
                        // Decodes each grid entry with the same packing as valGrid: the type is in
                        // the upper 16 bits and the object index in the lower 16.
                        int id_grid = Intersection.grid.listObjects[rcc][ptcContent];
                        int id_objet = id_grid & 0xFFFF;
                        id_grid >>= 16;

                        switch (id_grid)
                        {
                            case 1:
                                // Bullet , olala c'est incolculable tellement ya du monde
                                break;
                            case 2:
                                // Itbullet , pareil
                                break;
                            case 3:
                                float tpDist = Global.teleportManager.sqDistance(id_objet, displayState.Position);
                                Vector2 tpPos = Global.teleportManager.position(id_objet, displayState.Position);
                                Vector3 tpPos3 = Vector3.Zero;
                                tpPos3.X = tpPos.X;
                                tpPos3.Z = tpPos.Y;
                                if (!Intersection.grid.isCollide(displayState.Position, tpPos3))
                                {
                                    if (minDist2 == -1.0f || minDist2 > tpDist)
                                    {
                                        minDist2 = tpDist;
                                    }
                                }                                
                            break;

                            case 4:

                                itemType iTmp;
                                int iBonusTypeTmp;
                                float iDist = Global.itemManager.sqDistance(id_objet, displayState.Position, out iTmp, out iBonusTypeTmp);
                                Vector3 bonusPosTmp = Global.itemManager.position(id_objet);
                                if (!Intersection.grid.isCollide(displayState.Position, bonusPosTmp))
                                {
                                    if (minDist == -1.0f || minDist > iDist)
                                    {
                                        minDist = iDist;
                                        closestBonus = bonusPosTmp;
                                    }
                                }
                            break;

                            default:
                            break;
                        }
                    }
                    
                }
                // A reachable item overrides the mode behaviour: the bot heads straight for it and
                // marks lastmove. It aims at whichever of the nearest player and nearest enemy is
                // closer if that one is visible, and otherwise at the other one if it is visible.
                if (minDist != -1.0f)
                {
                    lastmove = 1;
                    Vector2 v = Vector2.Zero;
                    // Converts a world offset to input space by negating X and using Z as y, the
                    // inverse of UpdateState's mapping.
                    v.X = -(closestBonus.X - displayState.Position.X);
                    v.Y = closestBonus.Z - displayState.Position.Z;
                    v.Normalize();
                    moveInput = v * TurnRate;



                    Vector3 pt;                    
                    if (minDistPlayer < minDistEnemy)
                    {
                        pt = Global.players[nearestPlayer].displayState.Position;
                        if (!Intersection.grid.isCollide(displayState.Position, pt))
                        {
                            v.X = -(pt.X - displayState.Position.X);
                            v.Y = pt.Z - displayState.Position.Z;
                            v.Normalize();
                            turretInput = v;
                        }
                        else
                        {
                            pt = Global.enemies[nearestEnemy].Position;
                        }
                    }
                    else
                    {
                        pt = Global.enemies[nearestEnemy].Position;
                        if (!Intersection.grid.isCollide(displayState.Position, pt))
                        {
                            v.X = -(pt.X - displayState.Position.X);
                            v.Y = pt.Z - displayState.Position.Z;
                            v.Normalize();
                            turretInput = v;
                        }
                        else
                        {
                            pt = Global.players[nearestPlayer].displayState.Position;
                        }
                    }
                    if (!Intersection.grid.isCollide(displayState.Position, pt))
                    {
                        v.X = -(pt.X - displayState.Position.X);
                        v.Y = pt.Z - displayState.Position.Z;
                        v.Normalize();
                        turretInput = v;
                    }
                }
                else
                {
                    if (botMode == 0)
                    {
                        // After a detour to a pickup, the index is re-anchored to the closest
                        // waypoint. The path and direction are replaced only if the closest
                        // waypoint lies on a different path.
                        if (lastmove == 1)
                        {
                            lastmove = 0;
                            int WayPointDirection2;
                            int WayPointPath2;
                            WayPointMap.getClosestPoint(displayState.Position, out WayPointDirection2, out WayPointPath2, out WayPointIndex);
                            if (WayPointPath2 != WayPointPath)
                            {
                                WayPointPath = WayPointPath2;
                                WayPointDirection = WayPointDirection2;
                            }
                        }

                        int pos = WayPointMap.waypoint.pathes[WayPointPath][WayPointIndex];
                        Vector2 v = Vector2.Zero;
                        v.X = -(WayPointMap.waypoint.points[pos].pos.X - displayState.Position.X);
                        v.Y = WayPointMap.waypoint.points[pos].pos.Z - displayState.Position.Z;
                        // Reaching within 1 unit of the current waypoint advances the target.
                        // Points shared by several paths may first switch to another path.
                        if (v.LengthSquared() < 1.0f)
                        {                        
                            if (WayPointMap.waypoint.points[pos].path.Count > 1)
                            {                               
                                // The ++ here only probes whether this point is the end of the
                                // path. At the end a different path is required, and otherwise the
                                // index is restored and a random path, possibly the same one, is
                                // taken.
                                if (WayPointDirection == 0)
                                {
                                    WayPointIndex++;
                                    if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count)
                                    {
                                        int newpath;
                                        do
                                        {
                                            float r = (float)rand.NextDouble();
                                            // The 0.999 factor keeps n below the list count even
                                            // when r is close to 1. For example, 3 paths and r =
                                            // 0.9995 give p = 2.997 and n = 2.
                                            float p = 0.999f * r * (float)WayPointMap.waypoint.points[pos].path.Count;
                                            int n = (int)p;
                                            newpath = WayPointMap.waypoint.points[pos].path[n];
                                        }
                                        while (newpath == WayPointPath);
                                        
                                        WayPointPath = newpath;
                                        
                                        // On the new path the bot continues forward from the
                                        // junction, unless the junction is that path's last point,
                                        // in which case it must go backward.
                                        WayPointIndex = WayPointMap.waypoint.pathes[WayPointPath].IndexOf(pos);
                                        {
                                            WayPointDirection = 0;
                                            if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count-1) WayPointDirection = 1;
                                        }
                                    }
                                    else
                                    {
                                        WayPointIndex--; // the step below moves on along this path
                                        float r = (float)rand.NextDouble();
                                        float p = 0.999f * r * (float)WayPointMap.waypoint.points[pos].path.Count;
                                        int n = (int)p;
                                        int newpath = WayPointMap.waypoint.points[pos].path[n];
                                        if (newpath != WayPointPath)
                                        {
                                            WayPointPath = newpath;                                            
                                            WayPointIndex = WayPointMap.waypoint.pathes[WayPointPath].IndexOf(pos);
                                            {
                                                WayPointDirection = 0;
                                                if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count - 1) WayPointDirection = 1;
                                            }
                                        }
                                    }   
                                }
                                else
                                {
                                    // Mirror of the forward case: stepping below 0 forces a switch
                                    // to another path, and otherwise the step is undone and a
                                    // random switch is offered.
                                    WayPointIndex--;
                                    if (WayPointIndex < 0)
                                    {
                                        int newpath;
                                        do
                                        {
                                            float r = (float)rand.NextDouble();
                                            float p = 0.999f * r * (float)WayPointMap.waypoint.points[pos].path.Count;
                                            int n = (int)p;
                                            newpath = WayPointMap.waypoint.points[pos].path[n];
                                        }
                                        while (newpath == WayPointPath);
                                        WayPointPath = newpath;
                                        
                                        WayPointIndex = WayPointMap.waypoint.pathes[WayPointPath].IndexOf(pos);
                                        {
                                            WayPointDirection = 0;
                                            if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count - 1) WayPointDirection = 1;
                                        }
                                    }
                                    else
                                    {
                                        WayPointIndex++; // the step below moves on along this path
                                        float r = (float)rand.NextDouble();
                                        float p = 0.999f * r * (float)WayPointMap.waypoint.points[pos].path.Count;
                                        int n = (int)p;
                                        int newpath = WayPointMap.waypoint.points[pos].path[n];
                                        if (newpath != WayPointPath)
                                        {
                                            WayPointPath = newpath;
                                            
                                            WayPointIndex = WayPointMap.waypoint.pathes[WayPointPath].IndexOf(pos);
                                            {
                                                WayPointDirection = 0;
                                                if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count - 1) WayPointDirection = 1;
                                            }
                                        }
                                    }   
                                }
                            }   


                            // Ordinary advance with a bounce at the ends. For a 5-point path
                            // heading forward from index 4, the index becomes 5, which equals
                            // Count, so it turns to index 3 with direction 1. Heading back from 0
                            // gives −1, which becomes 1 with direction 0.
                            if (WayPointDirection == 0)
                            {
                                 WayPointIndex++;
                                 if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count)
                                 {
                                     WayPointDirection = 1;
                                     WayPointIndex -= 2;
                                 }
                            }
                            else
                            {
                                WayPointIndex--;
                                if (WayPointIndex < 0)
                                {
                                    WayPointDirection = 0;
                                    WayPointIndex += 2;
                                }
                            }
                            // Retargets the steering vector at the new waypoint in the same frame,
                            // so the bot does not stall on the point it has just reached.
                            pos = WayPointMap.waypoint.pathes[WayPointPath][WayPointIndex];
                            v.X = -(WayPointMap.waypoint.points[pos].pos.X - displayState.Position.X);
                            v.Y = WayPointMap.waypoint.points[pos].pos.Z - displayState.Position.Z;
                        }
                        v.Normalize();
                        moveInput = v * TurnRate;
                    }
                

                    // Chase: with a clear line the bot aims at the nearest player and drives
                    // toward it until within 64 units, where it holds position but keeps aiming.
                    // Without a clear line it follows a grid path.
                    if (botMode == 1)
                    {
                        Vector2 v = Vector2.Zero;
                        Vector3 pt = Global.players[nearestPlayer].displayState.Position;
                        if (!Intersection.grid.isCollide(displayState.Position, pt))
                        {
                            v.X = -(pt.X - displayState.Position.X);
                            v.Y = pt.Z - displayState.Position.Z;
                            v.Normalize();
                            if (minDistPlayer > 64 * 64)
                            {
                                moveInput = v * TurnRate;
                            }
                            turretInput = v;
                        }
                        else
                        {
                            // The bot steers toward the path entry just before the last one. Node
                            // coordinates become world positions at the centre of a 20-unit cell
                            // (index·20 + 10 + zonemin). If there is no path or it has only one
                            // node, v stays zero and the bot stops.
                            path = Intersection.grid.FindPath(displayState.Position, pt);
                            if (path != null)
                            {
                                NodePos = path.Count - 1;
                                if (NodePos > 0)
                                {
                                    v.X = -(path[NodePos - 1].PosX * 20 + 10 + Intersection.collisionMAP.zonemin.X - displayState.Position.X);
                                    v.Y = (path[NodePos - 1].PosY * 20 + 10 + Intersection.collisionMAP.zonemin.Z - displayState.Position.Z);
                                    v.Normalize();
                                }
                            }
                            moveInput = v * TurnRate;
                        }
                    }
                    // Flee: within about 45 units (2048 squared) of the current escape point a new
                    // one is chosen, and the bot pathfinds toward it while still aiming at
                    // targets.
                    if(botMode == 2)
                    {
                        Vector3 pt = Global.players[nearestPlayer].displayState.Position;

                        Vector3 escape = displayState.Position - WayPointMap.escapepoints[fuite];
                        float dist = escape.LengthSquared();
                        if (dist < 2048)
                        {
                            while (true)
                            {
                                alea = rand.Next(WayPointMap.escapepoints.Count);
                                if (alea != fuite)
                                {
                                    Vector3 escape1 = displayState.Position - WayPointMap.escapepoints[alea];
                                    float dist1 = escape1.LengthSquared();
                                    if (dist1 > 32768)
                                        break;
                                }
                            }
                            fuite = alea;                            
                        }
                        Vector2 a = Vector2.Zero;   
                        path = Intersection.grid.FindPath(displayState.Position, WayPointMap.escapepoints[fuite]);
                        if (path != null)
                        {
                            NodePos = path.Count - 1;
                            if (NodePos > 0)
                            {
                                a.X = -(path[NodePos - 1].PosX * 20 + 10 + Intersection.collisionMAP.zonemin.X - displayState.Position.X);
                                a.Y = (path[NodePos - 1].PosY * 20 + 10 + Intersection.collisionMAP.zonemin.Z - displayState.Position.Z);
                                a.Normalize();
                            }
                        }
                        moveInput = a * TurnRate;

                        
                        if (bonustime > 0)
                        {

                            if (bonustype == 4)
                            {
                                if (bonusmunition > 0)
                                {
                                    // Bonus 4 fires one homing shot at the nearer target every 500
                                    // ms. The target is encoded as a base index plus the player or
                                    // enemy slot. When the ammunition runs out, the bonus is
                                    // cleared.
                                    if (controlstime > 500)
                                    {
                                        controlstime = 0;
                                        bonusmunition--;
                                        if (minDistPlayer < minDistEnemy)
                                        {
                                            Vector3 v3 = Position;
                                            v3.Y = 12;
                                            Vector3 v4 = Global.players[nearestPlayer].Position - Position;
                                            v4.Normalize();

                                            Global.doubleCanonCollection.Create(v3, Global.playerDoubleCanonVelocity * v4, gamerIndex, Global.playerIndexTarget + nearestPlayer);
                                        }
                                        else
                                        {
                                            Vector3 v3 = Position;
                                            v3.Y = 12;
                                            Vector3 v4 = Global.enemies[nearestEnemy].Position - Position;
                                            v4.Normalize();
                                            Global.doubleCanonCollection.Create(v3, Global.playerDoubleCanonVelocity * v4, gamerIndex, Global.enemyIndexTarget + nearestEnemy);
                                        }
                                        if (bonusmunition == 0)
                                        {
                                            bonustime = 0;
                                            bonustype = 0;
                                        }
                                    }
                                }
                            }
                            // Bonus 5 drops one mine of type 1 every 500 ms until bonusmunition
                            // reaches zero, then clears the bonus.
                            if (bonustype == 5)
                            {
                                // lachemine
                                if (bonusmunition>0)
                                {
                                    if (controlstime > 500)
                                    {
                                        controlstime = 0;
                                        bonusmunition--;
                                        Global.bombCollection.Create(Position, 1, gamerIndex);
                                        if (bonusmunition == 0)
                                        {
                                            bonustime = 0;
                                            bonustype = 0;
                                        }
                                    }
                                }
                            }
                        }


                        if (minDistPlayer < minDistEnemy)
                        {
                            pt = Global.players[nearestPlayer].displayState.Position;
                            if (!Intersection.grid.isCollide(displayState.Position, pt))
                            {
                                a.X = -(pt.X - displayState.Position.X);
                                a.Y = pt.Z - displayState.Position.Z;
                                a.Normalize();
                                turretInput = a;
                            }
                            else
                            {
                                pt = Global.enemies[nearestEnemy].Position;
                            }
                        }
                        else
                        {
                            pt = Global.enemies[nearestEnemy].Position;
                            if (!Intersection.grid.isCollide(displayState.Position, pt))
                            {
                                a.X = -(pt.X - displayState.Position.X);
                                a.Y = pt.Z - displayState.Position.Z;
                                a.Normalize();
                                turretInput = a;
                            }
                            else
                            {
                                pt = Global.players[nearestPlayer].displayState.Position;
                            }
                        }
                        if (!Intersection.grid.isCollide(displayState.Position, pt))
                        {
                            a.X = -(pt.X - displayState.Position.X);
                            a.Y = pt.Z - displayState.Position.Z;
                            a.Normalize();
                            turretInput = a;
                        }                        
                        
                    }
                }



                // Applies the generated input through the same path a human's input takes,
                // including the currentspeed scaling. The previous state is then kept equal to the
                // simulation state, since bots are never blended.
                UpdateLocal(moveInput, turretInput, buttonsInput);                
                previousState = simulationState;
            }
        }

        /// <summary>
        /// Local step: stores the input, scaled by the bonus speed, then advances the simulation.
        /// The display state takes the result directly with no smoothing.
        /// </summary>
        public void UpdateLocal(Vector2 moveInput, Vector2 turretInput, int buttonsInput = 0)
        {
                this.moveInput = moveInput * currentspeed;
                this.turretInput = turretInput;
                this.buttonsInput = buttonsInput;

                UpdateState(ref simulationState);
                displayState = simulationState;
        }

        public void UpdateRemote()
        {
            // Lowers the blend weight by 1/6 per call down to 0, then advances the simulation
            // using the last received inputs.
            currentSmoothing -= smoothingDecay;
            if (currentSmoothing < 0)
                currentSmoothing = 0;

            UpdateState(ref simulationState);

            /// Client interpolation
            if (currentSmoothing > 0)
            {
                // Previous state is advanced with the same inputs, so both states move forward and
                // the blend fades between two moving states. For example, at weight 0.5 the
                // displayed position is halfway between them.
                UpdateState(ref previousState);
                displayState.Position = Vector3.Lerp(simulationState.Position, previousState.Position, currentSmoothing);
                displayState.Velocity = Vector3.Lerp(simulationState.Velocity, previousState.Velocity, currentSmoothing);
                displayState.Rotation = MathHelper.Lerp(simulationState.Rotation, previousState.Rotation, currentSmoothing);
                displayState.TurretRotation = MathHelper.Lerp(simulationState.TurretRotation, previousState.TurretRotation, currentSmoothing);
            }
            else
            {
                // Once the blend reaches 0 the display follows the simulation exactly.
                displayState = simulationState;
            }
        }

        /// <summary>
        /// One physics step for the given state, using the current moveInput and turretInput. The
        /// body and turret turn toward their sticks, then acceleration, collision and friction are
        /// applied. ref lets the same code advance the simulation, previous or replayed state.
        /// </summary>
        void UpdateState(ref TankState state)
        {
            /// Turn towards the direction of the left analog stick
            state.Rotation = TurnToFace(state.Rotation, moveInput, TurnRate);

            /// Turn turret
            state.TurretRotation = TurnToFace(state.TurretRotation, turretInput, TurretTurnRate);

            /// turn towards the left analog stick.
            Vector2 rotationVector = Vector2.Zero;
            // (cos, sin) of the rotation is the facing in input space. In world space it becomes
            // (−x, 0, y) for both velocity and Forward.
            rotationVector.X = (float)Math.Cos(state.Rotation);
            rotationVector.Y = (float)Math.Sin(state.Rotation);

            /// Accelerate the player along the direction of movement.
            float parallel = Vector2.Dot(rotationVector, moveInput);
            // Only input with a component along the current facing accelerates, and the push grows
            // with its square. For example, aligned input of length 0.6 gives 0.36·1.6 = 0.576.
            if (parallel > 0)
            {
                float accel = parallel * parallel * Speed;
                state.Velocity.X -= rotationVector.X * accel;
                state.Velocity.Z += rotationVector.Y * accel;
            }
            
            state.Forward = Vector3.Zero;
            state.Forward.X = -rotationVector.X;
            state.Forward.Z = rotationVector.Y;
            
            state.Forward.Normalize();

            /// Update tank physics
            sphere.Center = state.Position;            
            // The sphere is rebuilt each step at a fixed height of 6 and radius 8. Only X and Z
            // are copied back after collision, so the state's Y is kept.
            sphere.Center.Y = 6.0f;
            sphere.Radius = 8.0f;

            Intersection.testCollision(ref sphere, ref state.Velocity, ref state.Forward);
            
            state.Position.X = sphere.Center.X;
            state.Position.Z = sphere.Center.Z;

            // Friction
            state.Velocity.X *= Friction;
            state.Velocity.Z *= Friction;
        }

        const float rayon=8;
        const float rayonSq=64;
        /// <summary>
        /// Writes the fields in a fixed order that ReadNetworkPacket reads back: time, packed
        /// energy and stars, position, velocity, body rotation, turret rotation, move input, aim
        /// input and buttons.
        /// </summary>
        public void WriteNetworkPacket(PacketWriter packetWriter, GameTime gameTime)
        {
            /// Write the game time so the server can do latency						
            packetWriter.Write((float)gameTime.TotalGameTime.TotalSeconds);
            // Packs two integers into one: energy in the low 16 bits and stars above them. For
            // example, stars 3 and energy 2000 give 3·65536 + 2000 = 198608. Energy must stay
            // within 0..65535 to survive the round trip.
            int s = energy + (stars << 16);
            packetWriter.Write(s);

            /// Write position
            packetWriter.Write(simulationState.Position);
            packetWriter.Write(simulationState.Velocity);
            packetWriter.Write(simulationState.Rotation);
            packetWriter.Write(simulationState.TurretRotation);
            packetWriter.Write(moveInput);
            packetWriter.Write(turretInput);
            packetWriter.Write(buttonsInput);

        }
        /// <summary>
        /// Replaces the simulation state with the received values and starts a new blend from
        /// whatever was on screen. It then replays whole 60 Hz frames to cover the packet's transit
        /// time plus any lag above the usual clock difference.
        /// </summary>
        public virtual void ReadNetworkPacket(PacketReader packet, GameTime gameTime, TimeSpan latency)
        {
            /// Preserve last in case of packet loss
            previousState = displayState;

            /// Start interpolation based on how delayed the packet was
            /// i.e., the time to transit the network / server sync diff + update interval
            currentSmoothing = 1.0f;

            float timeSent = packet.ReadSingle();
            int s = packet.ReadInt32();
            // Unpacks the value written by WriteNetworkPacket: 198608 >> 16 gives 3 stars, and
            // 198608 & 65535 gives 2000 energy.
            stars = (s >> 16);
            energy = s & 65535;
            simulationState.Position = packet.ReadVector3();
            simulationState.Velocity = packet.ReadVector3();
            simulationState.Rotation = packet.ReadSingle();
            simulationState.TurretRotation = packet.ReadSingle();
            // The sender's inputs are kept so that UpdateRemote and the replay below extrapolate
            // the movement between packets.
            moveInput = packet.ReadVector2();
            turretInput = packet.ReadVector2();
            buttonsInput = packet.ReadInt32();
            /// Lag multiplier accounts for natural order
            /// and latency jitter in the local clock diff
            float now = (float)gameTime.TotalGameTime.TotalSeconds;
            float networkDiff = now-timeSent; // may cause us to fast forward
            clockDelta.AddValue(networkDiff);
            // Lag is this packet's deviation from the averaged clock difference. For example, an
            // average of 10.05 and a sample of 10.08 add 0.03 s. A negative deviation shortens the
            // replay.
            float lag = networkDiff - (clockDelta.AverageValue);

            // Steps the simulation once per whole 1/60 s of total delay. For example, 50 ms of
            // latency replays about three frames.
            latency += TimeSpan.FromSeconds(lag);

            /// Bring local tank back in sync based on how long packet was in transit
            for (; latency >= oneFrame; latency -= oneFrame)
                UpdateState(ref simulationState);
        }
        
        /// <summary>
        /// Draws only active players. A pending hit draws the flash variant once and clears the
        /// flag, and during invincibility the normal model is skipped on blink frames. Returns the
        /// sum of what the model draw calls return.
        /// </summary>
        public int Draw(RenderTarget2D shadowmap)
        {
            int n = 0;
            if (status == 1)
            {
                if (hit == false)
                {
                    if (clignote == 0)
                    {
                        n += model.Draw(World, shadowmap);
                    }
                }
                else
                {
                    n += model.Draw2(World, shadowmap, effectFlash);
                    hit = false;
                }
            }
            return n;
        }
        
        public int DrawShadow()
        {
            int n = 0;
            if (status == 1)
            {               
                n += model.DrawShadow(World);                
            }
            return n;
        }

        
        
        /// <summary>
        /// Ignores zero damage and any damage during invincibility. Otherwise it marks a hit flash,
        /// reduces energy only for the locally simulated player, and gives a human controller
        /// rumble scaled to the damage.
        /// </summary>
        public void Damages(int points)
        {
            if (points == 0) return;
            if (invincible > 0) return;
            hit = true;
            if (isLocal)
            {
                energy -= points;

                if (isBot == false)
                {
                    if (energy > 0)
                    {
                        // Stronger hits give longer and stronger rumble, up to 0.5 strength for
                        // 0.5 beyond 800 points. A fatal hit rumbles for 2.
                        if (points <= 50)
                        {
                            VibrationManager.Vibrate(playerindex, 0.125f, 0.125f, 0.05f);
                        }
                        else if (points <= 200)
                        {
                            VibrationManager.Vibrate(playerindex, 0.25f, 0.25f, 0.1f);
                        }
                        else if (points <= 400)
                        {
                            VibrationManager.Vibrate(playerindex, 0.35f, 0.35f, 0.2f);
                        }
                        else if (points <= 600)
                        {
                            VibrationManager.Vibrate(playerindex, 0.5f, 0.5f, 0.3f);
                        }
                        else if (points <= 800)
                        {
                            VibrationManager.Vibrate(playerindex, 0.5f, 0.5f, 0.4f);
                        }
                        else
                        {
                            VibrationManager.Vibrate(playerindex, 0.5f, 0.5f, 0.5f);
                        }
                    }
                    else
                    {
                        VibrationManager.Vibrate(playerindex, 0.5f, 0.5f, 2f);
                    }
                }         
            }

            // Death clamps energy at 0, sets status 2 so the player is no longer drawn, counts the
            // death, and resets the weapon, bot mode and flash light.
            if (energy <= 0)
            {
                stat_dead++;
                energy = 0;
                status = 2;
                currentWeapon = 0;
                botMode = 0;
                weaponlight.state = false;
            }
        }

        public void Explode()
        {
            Global.audioManager.Play3DCue("explosion1", this);
            Global.explosionCollection.Create(displayState.Position);
            Global.distortExplosionCollection.Create(displayState.Position);            
        }

        /// <summary>
        /// Moves the display position to the given point first, so both the sound cue and the
        /// effects use it.
        /// </summary>
        public void Explode(Vector3 pos)
        {
            displayState.Position = pos;
            Global.audioManager.Play3DCue("explosion1", this);
            Global.explosionCollection.Create(displayState.Position);
            Global.distortExplosionCollection.Create(displayState.Position);
        }

        public void soundTeleport()
        {
            Global.audioManager.Play3DCue("teleport", this);
        }
        
        /// <summary>
        /// Returns a rotation stepped toward the direction of target, or the same rotation if
        /// target is zero. The gap is wrapped into [−π, π] and the step is turnRate times its size,
        /// so with the rates here each call closes a fixed fraction of the gap. For example, from 0
        /// toward π/2 with 0.6 the result is about 0.942.
        /// </summary>
        static float TurnToFace(float rotation, Vector2 target, float turnRate)
        {
            if (target == Vector2.Zero)
                return rotation;

            /// Work out the angle for the target direction
            float angle = (float)Math.Atan2(target.Y, target.X);

            /// Subtract to get the angle between them
            float diff = rotation - angle;

            /// Get it in the range [-Pi, Pi]
            while (diff > MathHelper.Pi) { diff -= MathHelper.TwoPi; }
            while (diff < -MathHelper.Pi) { diff += MathHelper.TwoPi; }

            /// Multiply by turn rate to get final turn
            turnRate *= Math.Abs(diff);
                       
            // Math.Min keeps the step from passing the target angle. With turnRate below 1 the
            // proportional step is always the smaller one.
            if (diff < 0)
                return rotation + Math.Min(turnRate, -diff);
            else
                return rotation - Math.Min(turnRate, diff);

        }       
        // turn the character to face the given direction
        static float TurnToFace2(Vector3 position, Vector3 faceThis,float currentAngle, float turnSpeed)
        {
            // consider this diagram:
            //         C
            //        /|
            //      /  |
            //    /    |
            //  A------B
            // A is your position, B is faceThis, C is that position plus 1 in the Z axis. 
            // we need to find angle A. we know the length of all sides of the triangle,
            // since AC = 1 (one unit long), and AB and BC we can find by subtracting the 
            // points.

            // first, find the length of AB and BC
            float Opposite = (faceThis.X - position.X);
            float Adjacent = (faceThis.Z - position.Z);

            // use atan2 to find the angle
            float desiredangle = (float)Math.Atan2(Adjacent, Opposite);

            // find the difference between our current rotation and the desired one
            float difference = WrapAngle(desiredangle - currentAngle);

            // so that we rotate over time, not instantly, our CHANGE in rotation 
            // is either going to be turnSpeed, if difference is positive, or
            // -turnSpeed, if it's negative. 
            difference = MathHelper.Clamp(difference, -turnSpeed, turnSpeed);

            // return the new angle, wrapped to [-Pi, Pi]
            return WrapAngle(currentAngle + difference);
        }
        // angle va de -pi a pi
        static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi) radians += MathHelper.TwoPi;
            while (radians > MathHelper.Pi) radians -= MathHelper.TwoPi;
            // For example, 4 radians becomes 4 − 2π ≈ −2.283.
            return radians;
        }

        /// <summary>
        /// One random source per player, used for escape-point picks and waypoint path switches.
        /// </summary>
        private Random rand=new Random();
        #region TankState struct
        
        /// <summary>
        /// Plain value type, so copying a TankState copies every field. That is what lets the
        /// simulation, display and previous states evolve separately.
        /// </summary>
        struct TankState
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Vector3 Forward;
            public float Rotation;
            public float TurretRotation;
        }
        #endregion

        /// <summary>
        /// Index into WayPointMap.escapepoints of the point the bot is fleeing toward. −1 means
        /// none has been chosen, and it is reset to −1 when the flee ends.
        /// </summary>
        int fuite = -1;
    }
}
