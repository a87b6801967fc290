/*
 * Simulates, fires and draws one enemy, either in the locally run game or as a remote copy kept in
 * step over the network. Initialize places it at its spawn point, registers it in the collision
 * grid and picks its nearest waypoint. LoadContent must also run before Update or Draw, since both
 * use the model. Each frame, Update keeps the grid entry current and fires at the nearest player
 * in sight. UpdateLocal steers along waypoint paths, or UpdateRemote blends toward the latest
 * packet, and both advance one fixed step through UpdateState. Damages, Spawn and reSpawn drive
 * status and energy, which Draw and the projectile code read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

namespace CYLATO
{
    /// <summary>
    /// Implements IAudioEmitter through Position, Velocity, Forward and Up, so Explode can play
    /// positioned sounds from the enemy.
    /// </summary>
    public class Enemy : IAudioEmitter
    {
        // allow the enemy to smooth over corrections in its position

        private const float FramesBetweenPackets = 6;
        /// <summary>
        /// Fraction of the remaining angle gap that TurnToFace closes per step.
        /// </summary>
        private const float TurnRate = .6f;
        /// <summary>
        /// Multiplies the squared alignment of facing and moveInput to give the acceleration per
        /// step.
        /// </summary>
        private const float Speed = 1.6f;
        /// <summary>
        /// Velocity is multiplied by this after each step's move.
        /// </summary>
        private const float Friction = .8f;
        private const float rayon = 8f;
        private const float rayonSq = 64f;
        private const float deltaangle = 0.09817477f;

        // Component pieces.
        int Index;
        public int Type;
        Matrix World;
        BELBEDORModel model;

        /// <summary>
        /// Set by Damages and cleared by the next Draw, so the flash effect shows for a single
        /// drawn frame.
        /// </summary>
        bool hit = false;
        Effect effectFlash;
        public EffectParameter effectFlashParamViewProj;
        EffectParameter effectFlashParamWorld;

        // A structure holding all the simulation state ("state as sent across the network")
        private Random rand = new Random();
        /// <summary>
        /// The fields UpdateState reads and writes. Forward is computed here, but the Forward
        /// property returns a fixed direction.
        /// </summary>
        struct State
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Vector3 Forward;
            public float Rotation;
        }

        // Three states.  The actual state is "simulation state".  The "display state" is used when we
        // blend between two network updates.  We blend between PreviousState and SimulationState.
        State simulationState;
        State previousState;
        State displayState;
        /// <summary>
        /// Blend weight from previousState (1) to simulationState (0). ReadNetworkPacket sets it to
        /// 1 and each UpdateRemote lowers it.
        /// </summary>
        float currentSmoothing;
        /// <summary>
        /// Six UpdateRemote calls take the weight from 1 to 0.
        /// </summary>
        protected float smoothingDecay = 1.0f / 6.0f;

        // Duration of one simulation frame.
        protected TimeSpan oneFrame = TimeSpan.FromSeconds(1.0 / 60.0);

        // compute clock skew.  For remote players only
        RollingAverage clockDelta = new RollingAverage(100);

        // actual speed
        protected Vector2 moveInput;

        /// <summary>
        /// Unit 2D direction to the chosen player in the (-X, Z) convention, or zero when the line
        /// of sight is blocked.
        /// </summary>
        private Vector2 shot;
        /// <summary>
        /// Milliseconds built up toward the next shot phase.
        /// </summary>
        private int timeshot;
        /// <summary>
        /// Starting angle of the next Type 0 ring, and the beam angle Type 1 uses while no player
        /// is in sight.
        /// </summary>
        private float angleshot;
        /// <summary>
        /// Type 0 counts the volleys in the current burst; Type 1 uses 0 and 1 to mark its two
        /// alternating phases.
        /// </summary>
        private int nshot;

        protected BoundingSphere sphere;

        /// <summary>
        /// This enemy's grid entry: EnumTypeObjectGrid.Enemy in the high bits and Index in the low
        /// 16 bits, matching what canon decodes.
        /// </summary>
        private int valGrid;
        /// <summary>
        /// Cell that currently holds valGrid, so Update can remove the entry there before adding it
        /// to the new cell.
        /// </summary>
        private int oldgridcell;
        public int gridcell;

        /// <summary>
        /// Id of the path being followed.
        /// </summary>
        private int WayPointPath;
        /// <summary>
        /// 0 walks forward through the path list, 1 walks backward.
        /// </summary>
        private int WayPointDirection;
        /// <summary>
        /// Position, within the current path, of the point being steered toward.
        /// </summary>
        private int WayPointIndex;

        /// <summary>
        /// Running total of all points received since Initialize.
        /// </summary>
        public int damages;
        /// <summary>
        /// Draw and DrawShadow render only status 1; reSpawn sets 1 and Damages sets 2.
        /// </summary>
        public int status; // 0:undefined - 1:alive - 2:dead
        public int energy;

        /// <summary>
        /// Squared distances to each player, filled outside this class; Update picks the smallest.
        /// Initialize sizes it for four players.
        /// </summary>
        public float[] sqDistPlayer;

        /// <summary>
        /// All public state reads from displayState, so other code sees the smoothed position on
        /// remote copies.
        /// </summary>
        public Vector3 Position { get { return displayState.Position; } }
        public Vector3 Velocity { get { return displayState.Velocity; } }
        public Vector3 Forward { get { return Vector3.Backward; } }
        public Vector3 Up { get { return Vector3.Up; } }



        public Enemy(int Index, int Type)
        {
            this.Index = Index;
            this.Type = Type;
        }

        /// <summary>
        /// Must run before the first Update. It allocates sqDistPlayer, sets status 0 so the enemy
        /// is neither drawn nor hit until reSpawn, and adds valGrid to the starting grid cell.
        /// </summary>
        public void Initialize()
        {
            sqDistPlayer = new float[4];
            damages = 0;
            status = 0;
            energy = 0;

            timeshot = 0;
            angleshot = 0;
            nshot = 0;

            simulationState.Rotation = 0;
            simulationState.Position = Vector3.Zero;
            simulationState.Velocity = Vector3.Zero;

            valGrid = (int)EnumTypeObjectGrid.Enemy << 16;
            valGrid += Index;
            // Index also selects the spawn point from WayPointMap.enemypoints.
            simulationState.Position = WayPointMap.enemypoints[Index];
            displayState = simulationState;
            previousState = simulationState;

            // Same world-to-cell mapping as canon.Update.
            int x = (int)((simulationState.Position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int z = (int)((simulationState.Position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            gridcell = x + z * Intersection.collisionMAP.sX;
            oldgridcell = gridcell;

            Intersection.grid.listObjects[gridcell].Add(valGrid);

            // Fills direction, path and index from the waypoint nearest the spawn point, so
            // UpdateLocal starts steering from there.
            WayPointMap.getClosestPoint(simulationState.Position, out WayPointDirection, out WayPointPath,out WayPointIndex);
        }

        public void LoadContent(ContentManager content)
        {
            effectFlash = content.Load<Effect>("effects\\BelbedorFlash");
            effectFlashParamViewProj = effectFlash.Parameters["ViewProj"];
            effectFlashParamWorld = effectFlash.Parameters["World"];

            // Only Types 0, 1 and 2 assign a model, each loading its own.
            switch (Type)
            {
                case 0:
                    model = content.Load<BELBEDORModel>("game\\models\\enemy01\\enemy01");
                    break;
                case 1:
                    model = content.Load<BELBEDORModel>("game\\models\\enemy02\\enemy02");
                    break;
                case 2:
                    model = content.Load<BELBEDORModel>("game\\models\\enemy03\\enemy03");
                    break;
            }
            model.Initialize(Global.graphicsDevice, false);
            model.LoadContent();
        }

        /// <summary>
        /// Sets status 0 so the enemy is neither drawn nor hit, and asks Global.timers to call
        /// reSpawn later.
        /// </summary>
        public void Spawn()
        {
            status = 0;
            Global.timers.Create(10, false, delegate(Timer timer)
            {
                reSpawn();
            });
        }

        /// <summary>
        /// Moves the simulation state back to the spawn point and restores 400 energy and status 1.
        /// displayState catches up at the next UpdateLocal or UpdateRemote.
        /// </summary>
        public void reSpawn()
        {
            simulationState.Position = WayPointMap.enemypoints[Index];
            WayPointMap.getClosestPoint(simulationState.Position, out WayPointDirection, out WayPointPath, out WayPointIndex);
            energy = 400;
            status = 1;
        }

        /// <summary>
        /// Uses displayState throughout, so the grid cell, the aim and the world matrix all match
        /// what is drawn.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            model.Update(gameTime);

            int x = (int)((displayState.Position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int z = (int)((displayState.Position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            gridcell = x + z * Intersection.collisionMAP.sX;

            // The grid lists are touched only when the cell changes.
            if (oldgridcell != gridcell)
            {
                Intersection.grid.listObjects[oldgridcell].Remove(valGrid);
                Intersection.grid.listObjects[gridcell].Add(valGrid);
                oldgridcell = gridcell;
            }

            // Picks the player with the smallest sqDistPlayer entry. Ties keep the lower index,
            // and when every entry is zero, as right after Initialize, player 0 is chosen.
            int n = 0;
            float min = float.MaxValue;
            for (int i = 0; i < Global.players.Length; i++)
            {
                if (min > sqDistPlayer[i])
                {
                    min = sqDistPlayer[i];
                    n = i;
                }
            }
            Vector3 posPlayer = Global.players[n].Position;

            shot = Vector2.Zero;
            // Leaves shot at zero when the grid reports something between the enemy and the
            // player.
            if (!Intersection.grid.isCollide(displayState.Position, posPlayer))
            {
                // X is negated to match UpdateState, where a 2D vector (x, y) moves the enemy by
                // (-x, z) in the world.
                shot.X = -(posPlayer.X - displayState.Position.X);
                shot.Y = posPlayer.Z - displayState.Position.Z;
                shot.Normalize();
            }

            // ElapsedGameTime.Milliseconds is the milliseconds component of the frame time, added
            // once per frame.
            timeshot += gameTime.ElapsedGameTime.Milliseconds;

            if (shot.LengthSquared() > 0)
            {
                if (Type == 0)
                {
                    // Type 0 fires in bursts: one volley whenever over 80 ms has built up, three
                    // volleys, then a wait of over 700 ms. Subtracting instead of zeroing keeps
                    // the remainder; for example, 95 ms becomes 15 toward the next volley.
                    if (nshot == 3)
                    {
                        if (timeshot > 700)
                        {
                            timeshot -= 700;
                            nshot = 0;
                        }
                    }
                    else
                    {
                        if (timeshot > 80)
                        {
                            timeshot -= 80;

                            // Volleys start 12 units above the enemy.
                            Vector3 op = Vector3.Zero;
                            op.X = displayState.Position.X;
                            op.Y = displayState.Position.Y + 12f;
                            op.Z = displayState.Position.Z;
                            Vector3 nop = Vector3.Zero;
                            float angle = angleshot;
                            // Twelve bullets spaced Pi/6 apart cover a full circle. Each gets
                            // speed 200 and this enemy's Index.
                            float delta = (float)(Math.PI / 6.0);
                            for (int i = 0; i < 12; i++)
                            {
                                nop.X = (float)Math.Cos(angle);
                                nop.Z = (float)Math.Sin(angle);
                                Global.bulletEnemyCollection.Create(op, 200* nop, Index);
                                angle += delta;
                            }
                            // Turning the start angle by deltaangle after every volley offsets
                            // each ring from the one before.
                            angleshot += deltaangle;
                            nshot++;
                        }
                    }
                }
                // With a player in sight, Type 1 calls Generate3 every frame from 8 to 80 units
                // along shot, at height 12. Its timer is not touched here.
                if (Type == 1)
                {
                    Vector3 p1 = Vector3.Zero, p2 = Vector3.Zero;
                    p1.X = (-8f * shot.X);
                    p1.Y = 12f;
                    p1.Z = (8f * shot.Y);
                    p1.X += displayState.Position.X;
                    p1.Y += displayState.Position.Y;
                    p1.Z += displayState.Position.Z;
                    p2.X = (-80f * shot.X);
                    p2.Y = 12f;
                    p2.Z = (80f * shot.Y);
                    p2.X += displayState.Position.X;
                    p2.Y += displayState.Position.Y;
                    p2.Z += displayState.Position.Z;
                    Global.eclair.Generate3(p1, p2);
                }
            }
            else
            {
                // Losing sight resets Type 0, so its next burst starts with a fresh 80 ms wait.
                if (Type == 0)
                {
                    timeshot = 0;
                    nshot = 0;
                }
                // Out of sight, Type 1 alternates two 250 ms phases. With nshot 0 it calls
                // Generate each frame along angleshot, from 8 to 60 units out; with nshot 1 it
                // pauses, then picks a new random angle.
                if (Type == 1)
                {
                    if (nshot == 1)
                    {
                        if (timeshot > 250)
                        {
                            timeshot -= 250;
                            nshot = 0;
                            angleshot = (float)(rand.NextDouble() * 2 * Math.PI);
                        }
                    }
                    else
                    {
                        // The frame that ends the active phase still generates once.
                        if (timeshot > 250)
                        {
                            timeshot -= 250;
                            nshot = 1;
                        }
                        Vector3 p1 = Vector3.Zero, p2 = Vector3.Zero;
                        float angle = angleshot;
                        float x1 = (float)Math.Cos(angle);
                        float z1 = (float)Math.Sin(angle);
                        p1.X = (-8f * x1);
                        p1.Y = 12f;
                        p1.Z = (8f * z1);
                        p1.X += displayState.Position.X;
                        p1.Y += displayState.Position.Y;
                        p1.Z += displayState.Position.Z;
                        p2.X = (-60f * x1);
                        p2.Y = 12f;
                        p2.Z = (60f * z1);
                        p2.X += displayState.Position.X;
                        p2.Y += displayState.Position.Y;
                        p2.Z += displayState.Position.Z;
                        Global.eclair.Generate(p1, p2);
                    }
                }
            }

            // Adds a quarter turn to displayState.Rotation before translating to the display
            // position.
            World = Matrix.CreateRotationY(displayState.Rotation + MathHelper.PiOver2) * Matrix.CreateTranslation(displayState.Position);
        }

        /// <summary>
        /// Steers toward the current waypoint, switching paths at shared points, then runs one
        /// simulation step and copies it to the display state.
        /// </summary>
        public void UpdateLocal()
        {
            moveInput = Vector2.Zero;

            // Current target point, measured in the same (-X, Z) vector convention as UpdateState.
            int index = WayPointMap.waypoint.pathes[WayPointPath][WayPointIndex];
            Vector2 vector = Vector2.Zero;
            vector.X = -(WayPointMap.waypoint.points[index].pos.X - displayState.Position.X);
            vector.Y = (WayPointMap.waypoint.points[index].pos.Z - displayState.Position.Z);

            // Arrival means being within 1 unit of the point.
            if (vector.LengthSquared() < 1f)
            {
                // path lists the paths that pass through this point; more than one means a
                // junction where the route may change.
                if (WayPointMap.waypoint.points[index].path.Count > 1)
                {
                    if (WayPointDirection == 0)
                    {
                        WayPointIndex++;
                        // At the end of the path, a different path is required. The loop retries
                        // until the draw differs, which needs at least two distinct ids in the
                        // list.
                        if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count)
                        {
                            int newpath;

                            do
                            {
                                float random = (float)rand.NextDouble();
                                // Maps a uniform draw to an index from 0 to Count - 1; the 0.999
                                // factor keeps the result below Count. Example: Count 3 and a draw
                                // of 0.9 give 2.6973, so index 2.
                                float scale = 0.999f * random * (float)WayPointMap.waypoint.points[index].path.Count;
                                int val = (int)scale;
                                newpath = WayPointMap.waypoint.points[index].path[val];
                            } while (newpath == WayPointPath);

                            WayPointPath = newpath;
                            // Resumes on the new path at this point's position. If that is the
                            // path's last entry, the walk reverses.
                            WayPointIndex = WayPointMap.waypoint.pathes[WayPointPath].IndexOf(index);
                            WayPointDirection = 0;
                            if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count - 1)
                            {
                                WayPointDirection = 1;
                            }
                        }
                        else
                        {
                            WayPointIndex--; // the step below moves on along this path
                            float random = (float)rand.NextDouble();
                            float scale = 0.999f * random * (float)WayPointMap.waypoint.points[index].path.Count;
                            int val = (int)scale;
                            int newpath = WayPointMap.waypoint.points[index].path[val];
                            // Mid-path, the draw may return the current path, and then the route
                            // simply stays on it.
                            if (newpath != WayPointPath)
                            {
                                WayPointPath = newpath;
                                WayPointIndex = WayPointMap.waypoint.pathes[WayPointPath].IndexOf(index);
                                WayPointDirection = 0;
                                if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count - 1)
                                {
                                    WayPointDirection = 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Mirrors the forward branch for a backward walk: passing index 0 forces a
                        // different path, and elsewhere switching is optional.
                        WayPointIndex--;
                        if (WayPointIndex < 0)
                        {
                            int newpath;

                            do
                            {
                                float random = (float)rand.NextDouble();
                                float scale = 0.999f * random * (float)WayPointMap.waypoint.points[index].path.Count;
                                int val = (int)scale;
                                newpath = WayPointMap.waypoint.points[index].path[val];
                            } while (newpath == WayPointPath);

                            WayPointPath = newpath;
                            WayPointIndex = WayPointMap.waypoint.pathes[WayPointPath].IndexOf(index);
                            WayPointDirection = 0;
                            if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count - 1)
                            {
                                WayPointDirection = 1;
                            }
                        }
                        else
                        {
                            WayPointIndex++; // the step below moves on along this path
                            float random = (float)rand.NextDouble();
                            float scale = 0.999f * random * (float)WayPointMap.waypoint.points[index].path.Count;
                            int val = (int)scale;
                            int newpath = WayPointMap.waypoint.points[index].path[val];
                            if (newpath != WayPointPath)
                            {
                                WayPointPath = newpath;
                                WayPointIndex = WayPointMap.waypoint.pathes[WayPointPath].IndexOf(index);
                                WayPointDirection = 0;
                                if (WayPointIndex == WayPointMap.waypoint.pathes[WayPointPath].Count - 1)
                                {
                                    WayPointDirection = 1;
                                }
                            }
                        }
                    }
                }

                // Every arrival advances one point in the current direction, after any path
                // change. At either end the walk bounces: with Count 5, going forward to 5 becomes
                // index 3 walking backward, and going backward to -1 becomes index 1.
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
                // Retargets in the same frame, so moveInput already points at the new waypoint.
                index = WayPointMap.waypoint.pathes[WayPointPath][WayPointIndex];
                vector.X = -(WayPointMap.waypoint.points[index].pos.X - displayState.Position.X);
                vector.Y = (WayPointMap.waypoint.points[index].pos.Z - displayState.Position.Z);
            }

            vector.Normalize();
            // An input length of 0.4 caps the acceleration in UpdateState.
            moveInput = 0.4f * vector;

            // Run the simulation forward one step.
            UpdateState(ref simulationState);

            // Our display state is the same as our simulation state, unless we're smoothing.
            displayState = simulationState;
        }

        /// <summary>
        /// Used for copies driven by network packets; moveInput comes from the last packet.
        /// </summary>
        public void UpdateRemote()
        {
            currentSmoothing -= smoothingDecay;
            if (currentSmoothing < 0)
                currentSmoothing = 0;

            // While smoothing, both states are stepped with the same input, so the blend is
            // between two moving predictions.
            UpdateState(ref simulationState);

            if (currentSmoothing > 0)
            {
                UpdateState(ref previousState);

                // A weight of 1 gives previousState and 0 gives simulationState; after three calls
                // the weight is 0.5 and the display sits halfway. Only Position, Velocity and
                // Rotation are blended.
                displayState.Position = Vector3.Lerp(simulationState.Position, previousState.Position, currentSmoothing);
                displayState.Velocity = Vector3.Lerp(simulationState.Velocity, previousState.Velocity, currentSmoothing);
                displayState.Rotation = MathHelper.Lerp(simulationState.Rotation, previousState.Rotation, currentSmoothing);
            }
            else
                displayState = simulationState;
        }


        /// <summary>
        /// Takes one fixed step, not scaled by elapsed time. ReadNetworkPacket relies on this when
        /// it replays whole 1/60 s frames.
        /// </summary>
        private void UpdateState(ref State state)
        {
            // facing is built from the rotation after turning, so acceleration uses the new
            // heading.
            state.Rotation = TurnToFace(state.Rotation, moveInput, TurnRate);

            Vector2 facing = Vector2.Zero;
            facing.X = (float)Math.Cos(state.Rotation);
            facing.Y = (float)Math.Sin(state.Rotation);

            // Apply acceleration.
            float accelerationAmount = Vector2.Dot(facing, moveInput);

            // Only the part of the input along facing accelerates. Input pointing away gives no
            // push, and friction alone slows the enemy.
            if (accelerationAmount > 0) // do not decelerate
            {
                // Example at full alignment: 0.4 squared times 1.6 gives 0.256. With friction 0.8,
                // speed settles where v = 0.8 (v + 0.256), so v = 1.024 after friction and each
                // step moves 1.28 units.
                float acc = accelerationAmount * accelerationAmount * Speed;
                state.Velocity.X -= facing.X * acc;
                state.Velocity.Z += facing.Y * acc;
            }

            state.Forward = Vector3.Zero;
            state.Forward.X = -facing.X;
            state.Forward.Z = facing.Y;
            state.Forward.Normalize();

            // Y never changes, so the enemy stays at its spawn height.
            state.Position.X += state.Velocity.X;
            state.Position.Z += state.Velocity.Z;

            state.Velocity.X *= Friction;
            state.Velocity.Z *= Friction;
        }

        /// <summary>
        /// The field order here must match ReadNetworkPacket exactly.
        /// </summary>
        public void WriteNetworkPacket(PacketWriter packetWriter, GameTime gameTime)
        {
            // Send time in seconds, which the reader uses to estimate clock offset plus delay.
            packetWriter.Write((float)gameTime.TotalGameTime.TotalSeconds);
            packetWriter.Write(simulationState.Position);
            packetWriter.Write(simulationState.Velocity);
            packetWriter.Write(simulationState.Rotation);
            packetWriter.Write(moveInput);
        }



        public virtual void ReadNetworkPacket(PacketReader packet,
                                       GameTime gameTime, TimeSpan latency)
        {
            // Save the previous state (for smoothing)
            previousState = displayState;
            // Smoothing restarts from the display state at the moment the packet arrives, so the
            // visible position does not jump.
            currentSmoothing = 1.0f;

            // Read the state from the network.
            float timeSent = packet.ReadSingle();

            // Every received packet sets energy to 4000.
            energy = 4000;

            simulationState.Position = packet.ReadVector3();
            simulationState.Velocity = packet.ReadVector3();
            simulationState.Rotation = packet.ReadSingle();
            moveInput = packet.ReadVector2();

            float now = (float)gameTime.TotalGameTime.TotalSeconds;
            // The raw difference includes both the clock offset between the machines and the
            // delivery delay.
            float delta = now - timeSent;

            // keep a rolling average of the clock delta.
            clockDelta.AddValue(delta);
            // The average over up to 100 samples stands in for the steady clock offset; how far
            // this packet differs from it is added as extra delay.
            float averageClockDelta = clockDelta.AverageValue;

            float extraTime = delta - averageClockDelta;

            latency += TimeSpan.FromSeconds(extraTime);

            // Replays whole frames only and drops the remainder. Example: 40 ms of latency gives
            // two 16.7 ms steps and drops about 6.7 ms. Negative extra time can reduce the steps
            // or cancel them.
            while (latency >= oneFrame)
            {
                UpdateState(ref simulationState);
                latency -= oneFrame;
            }
        }

        public void Damages(int points)
        {
            // Zero points leave hit unset, so there is no flash.
            if (points == 0)
                return;

            damages += points;
            hit = true;
            energy -= points;

            // Example: 400 energy and an 800-point hit give -400, so status becomes 2 and energy
            // is clamped to 0.
            if (energy <= 0)
            {
                status = 2;
                energy = 0;
            }
        }

        /// <summary>
        /// Plays the sound with this enemy as the emitter and starts both explosion effects at the
        /// display position.
        /// </summary>
        public void Explode()
        {
            Global.audioManager.Play3DCue("ExplosionMed02", this);
            Global.explosionCollection.Create(displayState.Position);
            Global.distortExplosionCollection.Create(displayState.Position);
        }

        public void Explode(Vector3 pos)
        {
            // Overwrites the display position first so the sound and effects use pos. Position
            // then reports pos until the next state copy.
            displayState.Position = pos;
            Global.audioManager.Play3DCue("ExplosionMed02", this);
            Global.explosionCollection.Create(displayState.Position);
            Global.distortExplosionCollection.Create(displayState.Position);
        }

        /// <summary>
        /// Returns the sum of what the model's draw calls report; nothing is drawn unless status is
        /// 1.
        /// </summary>
        public int Draw(RenderTarget2D shadowmap)
        {
            int num = 0;

            if (status == 1)
            {
                if (!hit)
                    num += model.Draw(World, shadowmap);
                else
                {
                    num += model.Draw2(World, shadowmap, effectFlash);
                    // Clearing hit here limits the flash to one drawn frame.
                    hit = false;
                }
            }

            return num;
        }

        public int DrawShadow()
        {
            int num = 0;

            if (status == 1)
                num += model.DrawShadow(World);

            return num;
        }

        /// <summary>
        /// Closes a fixed share of the gap each step, because turnRate is multiplied by the size of
        /// the difference; with TurnRate 0.6 the step is 60 percent of the gap. Example: rotation 0
        /// and a target angle of 1 give a difference of -1 and a result of 0.6. The result is not
        /// wrapped.
        /// </summary>
        private static float TurnToFace(float rotation, Vector2 target, float turnRate)
        {
            // A zero target has no direction, so the rotation is kept.
            if (target == Vector2.Zero)
                return rotation;

            float angle = (float)Math.Atan2(target.Y, target.X);
            float difference = rotation - angle;

            // Wraps the gap into -Pi..Pi so the turn takes the shorter way round.
            while (difference > MathHelper.Pi)
                difference -= MathHelper.TwoPi;

            while (difference < -MathHelper.Pi)
                difference += MathHelper.TwoPi;

            turnRate *= Math.Abs(difference);

            if (difference < 0)
                return rotation + Math.Min(turnRate, -difference);
            else
                return rotation - Math.Min(turnRate, difference);
        }

        /// <summary>
        /// Turns toward a world point by at most turnSpeed per call. It measures the angle with
        /// world X directly, not in the (-X, Z) convention used by TurnToFace's callers.
        /// </summary>
        private static float TurnToFace2(Vector3 position, Vector3 faceThis, float currentAngle, float turnSpeed)
        {
            float cx = faceThis.X - position.X;
            float cz = faceThis.Z - position.Z;

            float angle = (float)Math.Atan2(cz, cx);

            // Wrap the difference into the -Pi to Pi range.
            float difference = WrapAngle(angle - currentAngle);

            // Limit the change of angle to -turnSpeed..turnSpeed.
            difference = MathHelper.Clamp(difference, -turnSpeed, turnSpeed);

            // Wrap again, since adding the difference may leave the -Pi to Pi range.
            return WrapAngle(currentAngle + difference);
        }

        /// <summary>
        /// Adds or subtracts 2 Pi until the angle lies in -Pi..Pi; for example, 4 becomes about
        /// -2.283.
        /// </summary>
        private static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            return radians;
        }
    }
}
