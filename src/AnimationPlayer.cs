/*
 * Plays one looping clip of a non-skinned model part: the counterpart of SkinAnimationPlayer for a
 * single bone. StartAnim stores the clip and takes its first keyframe; Update turns an absolute or
 * relative time into a position inside the clip (wrapping at its end, rewinding to keyframe 0
 * when time moves backwards) and steps forward past every keyframe whose time has gone by. The
 * pose snaps to keyframe values, never blended, and is read back as one matrix through
 * GetBoneTransforms.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public class AnimationPlayer
    {
        #region Variables
        /// <summary>
        /// Clip being played.
        /// </summary>
        Animation CurrentAnim;
        /// <summary>
        /// Current time in the clip.
        /// </summary>
        TimeSpan CurrentTime;
        /// <summary>
        /// Index of the keyframe whose transform is shown.
        /// </summary>
        int currentKeyFrame = 0;
        /// <summary>
        /// Current transform of the part, relative to the model.
        /// </summary>
        Matrix boneTransform;
        /// <summary>
        /// Animated data of this model part.
        /// </summary>
        AnimatedData animatedDataValue;
        #endregion

        #region Function
        public AnimationPlayer(AnimatedData animatedData)
        {
            // Until StartAnim runs, the part stands in its bind pose.
            animatedDataValue = animatedData;
            boneTransform = animatedData != null ? animatedData.BindPose : Matrix.Identity;
        }

        /// <summary>
        /// Begins playback of a clip from its start, showing its first keyframe.
        /// </summary>
        public void StartAnim(Animation anim)
        {
            CurrentAnim = anim;
            CurrentTime = TimeSpan.Zero;
            currentKeyFrame = 0;
            List<KeyFrame> keyframes = CurrentAnim.boneKeyframes;
            if (keyframes != null && keyframes.Count > 0)
                boneTransform = keyframes[0].transform;
        }

        /// <summary>
        /// Advances the clip.
        /// </summary>
        /// <param name="time">New time in the clip, or an offset to the current time.</param>
        /// <param name="relativeToCurrentTime">false = absolute time | true = offset to the current time.</param>
        public void Update(TimeSpan time, bool relativeToCurrentTime)
        {
            if (CurrentAnim == null)
                return;
            List<KeyFrame> keyframes = CurrentAnim.boneKeyframes;
            // A clip without length or keyframes holds its first pose.
            if (keyframes == null || keyframes.Count == 0 || CurrentAnim.Duration <= TimeSpan.Zero)
                return;

            if (relativeToCurrentTime)
            {
                // The offset is added to the last time and wrapped into the clip, so the clip loops.
                time += CurrentTime;
                if (time >= CurrentAnim.Duration)
                    time = TimeSpan.FromTicks(time.Ticks % CurrentAnim.Duration.Ticks);
            }
            if ((time < TimeSpan.Zero) ||
                (time >= CurrentAnim.Duration))
                throw new ArgumentOutOfRangeException("time");

            // Time went back (the clip wrapped): restart the walk from the first keyframe.
            if (time < CurrentTime)
            {
                currentKeyFrame = 0;
                boneTransform = keyframes[0].transform;
            }
            CurrentTime = time;

            // Same rule as SkinAnimationPlayer (a keyframe whose time has been passed gives way to
            // the next one), applied until the clip catches up with CurrentTime.
            while (currentKeyFrame + 1 < keyframes.Count && keyframes[currentKeyFrame].time < CurrentTime)
            {
                currentKeyFrame++;
                boneTransform = keyframes[currentKeyFrame].transform;
            }
        }

        /// <summary>
        /// Gets the transform of the current keyframe.
        /// </summary>
        public Matrix GetBoneTransforms()
        {
            return boneTransform;
        }
        #endregion
    }
}
