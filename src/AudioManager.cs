/*
 * Plays sound-bank cues and keeps each playing cue in a small wrapper that pairs it with an
 * optional 3D emitter. PlayCue and Play3DCue take a wrapper from the pool or make a new one, start
 * the cue and add it to the active list. Update then walks that list every frame, re-applying 3D
 * positions to running cues and disposing stopped ones so their wrappers return to the pool. Music
 * is an ordinary cue whose handle is kept in CueMusic so StopMusic can cut it, and the in-game
 * tracks rotate through four cue names.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace CYLATO
{
    public class AudioManager : GameComponent
    {
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        public Cue CueMusic;
        /// <summary>
        /// Index of the next in-game track, from 0 to 3; Initialize seeds it randomly so a session
        /// can start anywhere in the rotation.
        /// </summary>
        public int ingame=0;

        /// <summary>
        /// A single listener is shared by every 3D cue; callers move it through this reference, and
        /// Apply3D reads it each frame.
        /// </summary>
        public AudioListener Listener
        {
            get { return listener; }
        }


        AudioListener listener = new AudioListener();
        /// <summary>
        /// One emitter object is reused for every cue: Apply3D copies a source's position,
        /// orientation and velocity into it just before applying, so its contents only matter
        /// during that call.
        /// </summary>
        AudioEmitter emitter = new AudioEmitter();

        List<Cue3D> activeCues = new List<Cue3D>();
        /// <summary>
        /// Wrappers of stopped cues wait here to be reused by the next PlayCue or Play3DCue instead
        /// of being allocated again.
        /// </summary>
        Stack<Cue3D> cuePool = new Stack<Cue3D>();
        Random rand = new Random();

        public AudioManager(Game game) : base(game){}

        public override void Initialize()
        {
            // The engine is created first because both banks are constructed on it.
            audioEngine = new AudioEngine(@"Content/audio/Cylato.xgs");
            waveBank = new WaveBank(audioEngine, @"Content/audio/Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content/audio/Sound Bank.xsb");
            // Next(4) yields 0 to 3, matching the four cases of PlayMusicIngame.
            ingame = rand.Next(4);
            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Disposal runs in reverse order of creation, so the banks are released before
                    // the engine they were built on.
                    soundBank.Dispose();
                    waveBank.Dispose();
                    audioEngine.Dispose();
                }
            }
            finally { base.Dispose(disposing); }
        }

        class Cue3D
        {
            public Cue Cue;
            public IAudioEmitter Emitter;
        }


        public override void Update(GameTime gameTime)
        {
            // i advances only when the current entry stays, because RemoveAt shifts the next entry
            // into slot i; with three cues where the first has stopped, the loop removes it and
            // then examines the former second cue at index 0.
            for (int i = 0; i < activeCues.Count; )
            {
                Cue3D cue3D = activeCues[i];
                if (cue3D.Cue.IsStopped)
                {
                    // The finished cue is disposed and only its wrapper is recycled; on reuse a
                    // fresh cue is fetched from the sound bank.
                    cue3D.Cue.Dispose();
                    cuePool.Push(cue3D);
                    activeCues.RemoveAt(i);
                }
                else
                {
                    Apply3D(cue3D);
                    i++;
                }

            }
            // Update the audio engine
            audioEngine.Update();

            base.Update(gameTime);
        }

        public Cue PlayMusicIngame()
        {
            // Each call plays the track for the current value and then advances it, wrapping after
            // the fourth: starting from 2, successive calls play ingame3, ingame4, ingame1,
            // ingame2.
            switch (ingame)
            {
                case 0:
                    CueMusic = PlayCue("ingame1");
                    ingame = 1;
                    break;
                case 1:
                    CueMusic = PlayCue("ingame2");
                    ingame = 2;
                    break;
                case 2:
                    CueMusic = PlayCue("ingame3");
                    ingame = 3;
                    break;
                case 3:
                    CueMusic = PlayCue("ingame4");
                    ingame = 0;
                    break;
            }
            return CueMusic;

        }
        public Cue PlayMusic(string cueName)
        {
            this.CueMusic = PlayCue(cueName);
            return CueMusic;
        }
        public void StopMusic()
        {
            // Update disposes cues once they stop, so a finished track can leave a disposed handle
            // here; the IsDisposed check keeps Stop from being called on it.
            if (this.CueMusic != null) { if (!CueMusic.IsDisposed) CueMusic.Stop(AudioStopOptions.Immediate); }
        }

        public Cue PlayCue(string cueName)
        {
            Cue3D cue3D;
            if (cuePool.Count > 0)
                cue3D = cuePool.Pop();
            else
                cue3D = new Cue3D();

            cue3D.Cue = soundBank.GetCue(cueName);
            // A null emitter marks a plain 2D cue, which Apply3D skips on every frame.
            cue3D.Emitter = null;
            cue3D.Cue.Play();
            activeCues.Add(cue3D);
            return cue3D.Cue;
        }

        public Cue Play3DCue(string cueName, IAudioEmitter emitter)
        {
            Cue3D cue3D;
            if (cuePool.Count > 0)
                cue3D = cuePool.Pop();
            else
                cue3D = new Cue3D();

            cue3D.Cue = soundBank.GetCue(cueName);
            cue3D.Emitter = emitter;
            // Positioning is applied before Play so the first audible frame already uses the
            // emitter's location.
            Apply3D(cue3D);
            cue3D.Cue.Play();
            activeCues.Add(cue3D);
            return cue3D.Cue;
        }

        void Apply3D(Cue3D cue3D)
        {
            if (cue3D.Emitter != null)
            {
                emitter.Position = cue3D.Emitter.Position;
                emitter.Forward = cue3D.Emitter.Forward;
                emitter.Up = cue3D.Emitter.Up;
                emitter.Velocity = cue3D.Emitter.Velocity;
                // MonoGame throws when rounding puts the pan a hair past 1 (an emitter straight to
                // the listener's side); the cue keeps its last pan for that frame.
                try { cue3D.Cue.Apply3D(listener, emitter); } catch (ArgumentOutOfRangeException) { }
            }
        }
    }

}
