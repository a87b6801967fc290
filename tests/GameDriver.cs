/*
 * Test helper: runs the real game, created as Program creates it, one frame at a time on a thread
 * of its own (MonoGame wants every call on the thread that first used it), and presses keys that
 * the controller stand-in reads as player one's pad.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CYLATO;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CYLATO.Tests
{
    internal sealed class GameDriver : IDisposable
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly Thread thread;

        static GameDriver()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Runs f on the game thread and returns its result (rethrowing its exception).</summary>
        public static T Run<T>(Func<T> f)
        {
            if (Thread.CurrentThread == thread)
                return f();
            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
            return result;
        }

        public static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        public readonly string SaveFolder;
        public CylatoGame Game;
        public bool Exited;

        /// <summary>Starts the game with its high scores kept in saveFolder (a new empty folder when null).</summary>
        public GameDriver(string saveFolder = null)
        {
            SaveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "cylato-test-" + Guid.NewGuid().ToString("N"));
            Run(() =>
            {
                Keys.Clear();
                Game = new CylatoGame(SaveFolder);
                Game.Exiting += (sender, e) => Exited = true;
                Game.RunOneFrame();
            });
        }

        static List<Keys> Keys
        {
            get
            {
                FieldInfo keysField = typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);
                List<Keys> keys = (List<Keys>)keysField.GetValue(null);
                if (keys == null)
                {
                    keys = new List<Keys>();
                    keysField.SetValue(null, keys);
                }
                return keys;
            }
        }

        public void Frames(int count)
        {
            Run(() =>
            {
                for (int i = 0; i < count; i++)
                    Game.RunOneFrame();
            });
        }

        /// <summary>Holds the key down for a few frames, then lets it go for a few.</summary>
        public void Press(Keys key, int heldFrames = 3)
        {
            Run(() => Keys.Add(key));
            Frames(heldFrames);
            Run(() => Keys.Remove(key));
            Frames(3);
        }

        public void Hold(Keys key) { Run(() => Keys.Add(key)); }

        public void Release(Keys key) { Run(() => Keys.Remove(key)); }

        public GameScreen[] Screens { get { return Run(() => Global.screenManager.GetScreens()); } }

        public GameScreen Top { get { return Screens.LastOrDefault(); } }

        /// <summary>Runs frames until the condition holds; false when it did not within maxFrames.</summary>
        public bool Until(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (Run(condition))
                    return true;
                Frames(1);
            }
            return Run(condition);
        }

        /// <summary>Starts the game and takes it through the logo and the title to the main menu.</summary>
        public static GameDriver AtMainMenu(string saveFolder = null)
        {
            GameDriver driver = new GameDriver(saveFolder);
            driver.Until(() => driver.Top is BackgroundScreen);
            driver.Press(Microsoft.Xna.Framework.Input.Keys.Enter);
            driver.Until(() => driver.Top is MainMenuScreen && driver.Top.ScreenState == ScreenState.Active);
            return driver;
        }

        public void Dispose()
        {
            Run(() =>
            {
                Keys.Clear();
                Game.Dispose();
            });
        }
    }
}
