/*
 * Base of every screen: a layer the screen manager updates, hands input to when it is on top,
 * and draws. A screen transitions on when added, transitions off when covered or exiting, and is
 * removed once it has finished exiting. TransitionPosition runs from 1 (off) to 0 (fully on).
 */
using System;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public abstract class GameScreen
    {
        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }
        public float TransitionPosition { get; protected set; } = 1;
        public float TransitionAlpha { get { return 1f - TransitionPosition; } }
        public ScreenState ScreenState { get; protected set; } = ScreenState.TransitionOn;
        public bool IsExiting { get; protected internal set; }
        /// <summary>A popup leaves the screens beneath it drawn and transitioning on.</summary>
        public bool IsPopup { get; protected set; }

        bool otherScreenHasFocus;

        /// <summary>True while the screen is on top and not transitioning off.</summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(GameTime gameTime) { }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    Global.screenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1)
                    ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1)
                    ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>Moves TransitionPosition one frame towards 0 (direction -1) or 1; false once there.</summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = time == TimeSpan.Zero ? 1
                : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            TransitionPosition += delta * direction;
            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        /// <summary>Transitions the screen off and then removes it (at once when it has no off time).</summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                Global.screenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }
}
