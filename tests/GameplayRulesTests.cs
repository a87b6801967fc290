/*
 * The rules the match rests on: paths over the arena grid, the pools, interpolators and timers,
 * the animation of model parts, and the arena data as the match reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYLATO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace CYLATO.Tests
{
    public class GameplayRulesTests
    {
        /// <summary>
        /// Total game time stays zero and only the elapsed part carries the step. Each call
        /// therefore stands for one frame of the given length, and the tests below add up these
        /// lengths to reach their times.
        /// </summary>
        static GameTime Step(double seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void PathFinderGoesAroundWallsWithoutCuttingCornersAndReturnsEndFirst()
        {
            // 5x5, a wall on column 2 with one gap at the bottom row.
            byte[,] grid = new byte[5, 5];
            // Cells with x == 2 and y < 4 are 0 and all others are 1. Column 2 is closed except at
            // (2,4), so a path from (0,0) to (4,0) has to go down to the bottom row and come back
            // up. The checks below treat 1 as passable, since every cell on the path must be 1.
            for (int x = 0; x < 5; x++)
                for (int y = 0; y < 5; y++)
                    grid[x, y] = (byte)(x == 2 && y < 4 ? 0 : 1);
            PathFinder finder = new PathFinder(grid);
            finder.HeuristicEstimate = 8;

            // The list runs backwards: the asserts expect the goal as the first node and the start
            // as the last.
            List<PathReturnNode> path = finder.FindPath(new Point(0, 0), new Point(4, 0));
            Assert.Equal(new Point(4, 0), new Point(path[0].PosX, path[0].PosY));
            Assert.Equal(new Point(0, 0), new Point(path[path.Count - 1].PosX, path[path.Count - 1].PosY));
            // Each pair of neighbouring nodes may differ by at most one cell on each axis, and
            // every node must be on a 1. A diagonal step also needs both cells beside it to be
            // open. For example, a step from (1,3) to (2,4) would need (2,3) and (1,4) to be open.
            // (2,3) is 0, so the path must go through (1,4) first.
            for (int i = 1; i < path.Count; i++)
            {
                int dx = path[i].PosX - path[i - 1].PosX, dy = path[i].PosY - path[i - 1].PosY;
                Assert.True(Math.Abs(dx) <= 1 && Math.Abs(dy) <= 1);
                Assert.Equal(1, grid[path[i].PosX, path[i].PosY]);
                if (dx != 0 && dy != 0)
                {
                    Assert.Equal(1, grid[path[i - 1].PosX + dx, path[i - 1].PosY]);
                    Assert.Equal(1, grid[path[i - 1].PosX, path[i - 1].PosY + dy]);
                }
            }
            // (2,4) is the only open cell in column 2, so every valid path has to pass through it.
            Assert.Contains(path, n => n.PosX == 2 && n.PosY == 4);

            // Closing the gap splits the grid in two, and FindPath must then return null instead
            // of a partial path. This second finder is built without setting HeuristicEstimate.
            grid[2, 4] = 0;
            Assert.Null(new PathFinder(grid).FindPath(new Point(0, 0), new Point(4, 0)));
        }

        [Fact]
        public void PoolReusesItemsThatCleanUpReclaims()
        {
            // The pool starts with a size of 2, but three items are taken, so New must still hand
            // out a third one (ValidCount reaches 3). The predicate is what CleanUp uses to decide
            // whether an item is still in use.
            Pool<Timer> pool = new Pool<Timer>(2, t => t.IsActive);
            Timer[] timers = { pool.New(), pool.New(), pool.New() };
            // Timers 0 and 2 run for 1 s and timer 1 for only 0.1 s. After the single 0.2 s update
            // of timer 1, it is the only one the test expects CleanUp to reclaim.
            timers[0].Reset(1, false, t => { });
            timers[1].Reset(0.1f, false, t => { });
            timers[2].Reset(1, false, t => { });
            Assert.Equal(3, pool.ValidCount);

            timers[1].Update(Step(0.2));
            // After CleanUp the two active timers must be among the first ValidCount slots, in any
            // order.
            pool.CleanUp();
            Assert.Equal(2, pool.ValidCount);
            Assert.Contains(timers[0], Enumerable.Range(0, pool.ValidCount).Select(i => pool[i]));
            Assert.Contains(timers[2], Enumerable.Range(0, pool.ValidCount).Select(i => pool[i]));
            // Assert.Same checks by reference that the next New returns the reclaimed timer object
            // itself.
            Assert.Same(timers[1], pool.New());
        }

        [Fact]
        public void InterpolatorsRunFromStartToEndAndTimersFireOnce()
        {
            InterpolatorCollection interpolators = new InterpolatorCollection();
            float value = -1;
            int completed = 0;
            // The interpolator runs from 0 to 10 over 1 s. After 0.5 s the step callback must have
            // written 5, to three decimal places, and the completion callback must not have run
            // yet.
            interpolators.Create(0, 10, 1, i => value = i.Value, i => completed++);
            interpolators.Update(Step(0.5));
            Assert.Equal(5, value, 3);
            Assert.Equal(0, completed);
            // Two more half-second updates bring the total to 1.5 s, past the end. The value must
            // be exactly 10, and completion must have run once, not once for each update after the
            // end.
            interpolators.Update(Step(0.5));
            interpolators.Update(Step(0.5));
            Assert.Equal(10, value);
            Assert.Equal(1, completed);

            TimerCollection timers = new TimerCollection();
            int ticks = 0;
            // The 0.5 s timer does not fire at 0.3 s and fires when 0.6 s has passed. A further
            // 0.6 s update must not fire it again, so ticks stays at 1.
            timers.Create(0.5f, false, t => ticks++);
            timers.Update(Step(0.3));
            Assert.Equal(0, ticks);
            timers.Update(Step(0.3));
            timers.Update(Step(0.6));
            Assert.Equal(1, ticks);
            // A timer with a length of zero must be rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => timers.Create(0, false, t => ticks++));
        }

        [Fact]
        public void AnimationPlayerStepsThroughTheKeyFramesAndLoops()
        {
            // The animation data types are built by the content reader, through private constructors.
            Func<int, KeyFrame> key = n =>
            {
                // Keyframe n sits at n seconds and translates X by n, so the X of the returned
                // transform shows which keyframe is current.
                KeyFrame frame = (KeyFrame)Activator.CreateInstance(typeof(KeyFrame), true);
                frame.time = TimeSpan.FromSeconds(n);
                frame.transform = Matrix.CreateTranslation(n, 0, 0);
                return frame;
            };
            Animation clip = (Animation)Activator.CreateInstance(typeof(Animation), true);
            clip.Duration = TimeSpan.FromSeconds(3);
            clip.boneKeyframes = new List<KeyFrame> { key(0), key(1), key(2) };
            // An empty AnimatedData is created only because the player's constructor takes one.
            AnimationPlayer player = new AnimationPlayer((AnimatedData)Activator.CreateInstance(typeof(AnimatedData), true));
            player.StartAnim(clip);
            Assert.Equal(0, player.GetBoneTransforms().Translation.X);
            // The updates add up to 0.5, 1.5 and 3.0 s. The expected X values are 1, 2 and then 0:
            // at 3.0 s, the clip's full duration, the player must wrap back to keyframe 0.
            player.Update(TimeSpan.FromSeconds(0.5), true);
            Assert.Equal(1, player.GetBoneTransforms().Translation.X);
            player.Update(TimeSpan.FromSeconds(1), true);
            Assert.Equal(2, player.GetBoneTransforms().Translation.X);
            player.Update(TimeSpan.FromSeconds(1.5), true);
            Assert.Equal(0, player.GetBoneTransforms().Translation.X);
        }

        [Fact]
        public void LightningAndSkinPlayersHoldTheLastKeyFrameUntilTheClipEnds()
        {
            // Keyframes at 0, 1 and 2 s in a 3 s clip: from 2 s to 3 s the last one holds.
            lightningAnimatedData lightningData = (lightningAnimatedData)Activator.CreateInstance(typeof(lightningAnimatedData), true);
            lightningAnimation lightningClip = (lightningAnimation)Activator.CreateInstance(typeof(lightningAnimation), true);
            lightningClip.Duration = TimeSpan.FromSeconds(3);
            lightningClip.Keyframes = new List<lightningKeyframe>();
            for (int n = 0; n < 3; n++)
            {
                lightningKeyframe frame = (lightningKeyframe)Activator.CreateInstance(typeof(lightningKeyframe), true);
                frame.time = TimeSpan.FromSeconds(n);
                frame.pos1 = new Vector3(n, 0, 0);
                lightningClip.Keyframes.Add(frame);
            }
            lightningAnimationPlayer lightning = new lightningAnimationPlayer(lightningData);
            lightning.StartAnim(lightningClip);

            SkinningData skinData = (SkinningData)Activator.CreateInstance(typeof(SkinningData), true);
            // Two bind-pose entries, one for each bone, matching the two keyframe lists built
            // below. GetBoneTransforms()[1] reads the second bone.
            skinData.BindPose = new List<Matrix> { Matrix.Identity, Matrix.Identity };
            SkinAnimation skinClip = (SkinAnimation)Activator.CreateInstance(typeof(SkinAnimation), true);
            skinClip.Duration = TimeSpan.FromSeconds(3);
            skinClip.boneKeyframes = new List<List<KeyFrame>>();
            for (int bone = 0; bone < 2; bone++)
            {
                skinClip.boneKeyframes.Add(new List<KeyFrame>());
                for (int n = 0; n < 3; n++)
                {
                    KeyFrame frame = (KeyFrame)Activator.CreateInstance(typeof(KeyFrame), true);
                    frame.time = TimeSpan.FromSeconds(n);
                    frame.transform = Matrix.CreateTranslation(n, 0, 0);
                    skinClip.boneKeyframes[bone].Add(frame);
                }
            }
            SkinAnimationPlayer skin = new SkinAnimationPlayer(skinData);
            skin.StartAnim(skinClip);

            lightning.Update(TimeSpan.FromSeconds(2.5), false);
            skin.Update(TimeSpan.FromSeconds(2.5), false);
            // The four 0.1 s steps add 0.4 s to the 2.5 s of the first update, which ends short of
            // the 3 s duration. Neither player may wrap to keyframe 0 here.
            for (int i = 0; i < 4; i++)
            {
                lightning.Update(TimeSpan.FromSeconds(0.1), true);
                skin.Update(TimeSpan.FromSeconds(0.1), true);
            }
            Assert.Equal(2, lightning.GetP1().X);
            Assert.Equal(2, skin.GetBoneTransforms()[1].Translation.X);
            // Index 2 is the last of the three keyframes.
            Assert.Equal(2, skin.index);
        }

        [Fact]
        public void APodWithoutSkinnedShadowPartsStillAnimates()
        {
            using (GameDriver driver = new GameDriver())
            {
                GameDriver.Run(() =>
                {
                    ContentManager content = new ContentManager(Global.game.Services, "Content");
                    BELBEDORModel pod = content.Load<BELBEDORModel>("game\\models\\pod01\\pod");
                    ((List<ModelPart>)typeof(BELBEDORModel).GetField("modelPartsShadowSkin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pod)).Clear();
                    pod.Initialize(Global.graphicsDevice);
                    pod.PlayAnim("anim02");
                    pod.Update(Step(0.5));
                    // The expected index follows from the keyframe times of anim02 in the loaded
                    // content.
                    Assert.Equal(3, pod.skinPlayer.index);
                    // Unloading releases the assets that this manager loaded.
                    content.Unload();
                });
            }
        }

        [Fact]
        public void AnEnemyLeavesAJunctionForAWaypointNextToItAndMovesAsSoonAsItGainsSpeed()
        {
            ContentManager content = new ContentManager(new GameServiceContainer(), "Content");
            // Intersection and WayPointMap are static, so these fields must be set before an Enemy
            // is created. They remain set for any later test in the same process.
            Intersection.collisionMAP = content.Load<CollisionMap>("game\\map01\\collision");
            Intersection.grid = new Grid();
            WayPointMap.waypoint = content.Load<WayPointList>("game\\map01\\MapWayPoints");
            // The junction with the fewest paths, where keeping the current path is likeliest.
            WAYPOINT junction = WayPointMap.waypoint.points.Where(w => w.path.Count > 1).OrderBy(w => w.path.Count).First();
            // The junction is the only enemy point. The final assert measures the distance from
            // it, so the test relies on each enemy starting there.
            WayPointMap.enemypoints = new List<Vector3> { junction.pos };
            for (int trial = 0; trial < 40; trial++)
            {
                // Each trial gets a fresh enemy and 120 updates.
                Enemy enemy = new Enemy(0, 0);
                enemy.Initialize();
                bool moving = false;
                for (int step = 0; step < 120; step++)
                {
                    Vector3 before = enemy.Position;
                    enemy.UpdateLocal();
                    // On the first update where the velocity becomes nonzero, the position must
                    // already have changed in that same update. There must be no frame with speed
                    // but no movement.
                    if (!moving && enemy.Velocity != Vector3.Zero)
                    {
                        Assert.NotEqual(before, enemy.Position);
                        moving = true;
                    }
                }
                // After 120 updates the enemy must be more than 10 units away from the junction.
                Assert.True(Vector3.Distance(junction.pos, enemy.Position) > 10, "the enemy stays at the junction");
            }
        }

        /// <summary>
        /// The emitter's facing is fixed and its velocity is zero. Only its position varies, so the
        /// cue's placement depends on position alone.
        /// </summary>
        sealed class Emitter : IAudioEmitter
        {
            public Vector3 Position { get; set; }
            public Vector3 Forward { get { return Vector3.Forward; } }
            public Vector3 Up { get { return Vector3.Up; } }
            public Vector3 Velocity { get { return Vector3.Zero; } }
        }

        [Fact]
        public void A3DSoundStraightToTheListenersSideKeepsPlaying()
        {
            using (GameDriver driver = new GameDriver())
            {
                GameDriver.Run(() =>
                {
                    // The match turns the listener with the pod; an emitter exactly to its side
                    // gives a pan of 1 give or take rounding.
                    for (int i = 1; i <= 50; i++)
                    {
                        // Forward turns around Y away from -X by i*0.0007 radians. For i = 1,
                        // forward ≈ (-1, 0, 0.0007), Cross(Up, forward) ≈ (0.0007, 0, 1), and the
                        // emitter sits at ≈ (-0.07, 0, -100), 100 units square to the listener's
                        // facing. The 50 small angles vary the rounding. The test passes as long
                        // as none of the calls throws.
                        Vector3 forward = Vector3.Normalize(new Vector3(-(float)Math.Cos(i * 0.0007), 0, (float)Math.Sin(i * 0.0007)));
                        Global.audioManager.Listener.Position = Vector3.Zero;
                        Global.audioManager.Listener.Forward = forward;
                        Global.audioManager.Listener.Up = Vector3.Up;
                        Global.audioManager.Play3DCue("laser", new Emitter { Position = -100 * Vector3.Cross(Vector3.Up, forward) });
                        Global.audioManager.Update(Step(0.016));
                    }
                });
            }
        }

        [Fact]
        public void EveryArenaLeadsFromEachSpawnToEachEscapeAlongLinkedWaypoints()
        {
            ContentManager content = new ContentManager(new GameServiceContainer(), "Content");
            // Each arena resets the static collision map, grid and waypoints before its checks, so
            // data from the previous arena is not reused.
            foreach (string map in new[] { "map01", "map02", "map03", "map04", "map05", "map06" })
            {
                Intersection.collisionMAP = content.Load<CollisionMap>("game\\" + map + "\\collision");
                Intersection.grid = new Grid();
                WayPointMap.waypoint = content.Load<WayPointList>("game\\" + map + "\\MapWayPoints");
                List<Vector3> escapes = content.Load<List<Vector3>>("game\\" + map + "\\escape");
                List<Vector3> spawns = content.Load<List<Vector3>>("game\\" + map + "\\MapStartPoints")
                    .Concat(content.Load<List<Vector3>>("game\\" + map + "\\Enemy")).ToList();
                // The start points and enemy points together must come to eight spawns in every
                // arena.
                Assert.Equal(8, spawns.Count);
                Assert.NotEmpty(content.Load<Teleporters>("game\\" + map + "\\teleporter").listTeleporter);
                Assert.NotEmpty(content.Load<Areas>("game\\" + map + "\\items").list);

                WayPointList waypoints = WayPointMap.waypoint;
                // The links must agree both ways: each waypoint listed on path p must itself list
                // p among its paths.
                for (int p = 0; p < waypoints.pathes.Count; p++)
                    foreach (int w in waypoints.pathes[p])
                        Assert.Contains(p, waypoints.points[w].path);

                foreach (Vector3 spawn in spawns)
                {
                    // The closest path and index found for a spawn must point inside that path's
                    // waypoint list.
                    WayPointMap.getClosestPoint(spawn, out int direction, out int path, out int index);
                    Assert.InRange(index, 0, waypoints.pathes[path].Count - 1);
                    foreach (Vector3 escape in escapes)
                        Assert.NotNull(Intersection.grid.FindPath(spawn, escape));
                }
            }
        }
    }
}
