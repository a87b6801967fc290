/*
 * Holds keyframe data for lightning bolts, non-skinned models and skinned models, plus two players
 * that step through it. The data classes only carry public fields. lightningAnimationPlayer and
 * SkinAnimationPlayer share one flow: StartAnim stores a clip and loads its first pose. Each
 * Update then turns an absolute or relative time into a position inside the clip, rewinds to
 * keyframe 0 when time moves backwards, and steps forward at most one keyframe. Poses are snapped
 * to keyframe values, never blended, and are read back through GetP1, GetP2 or GetBoneTransforms.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

namespace CYLATO
{
	#region Animation Classes

	/// <summary>
	/// A keyframe that specifies the two positions
	/// of a lightning bolt at a point in time.
	/// </summary>
	public class lightningKeyframe
	{
		/// <summary>
		/// Gets the time at which this keyframe
		/// takes place.
		/// </summary>
		public TimeSpan time;
		/// <summary>
		/// Gets the first position for this keyframe.
		/// </summary>
		public Vector3 pos1;
		/// <summary>
		/// Gets the second position for this keyframe.
		/// </summary>
		public Vector3 pos2;

		/// <summary>
		/// Being private, this constructor stops outside code from calling new; instances can still
		/// be created through reflection, which is how XNA's reflective content reader builds such
		/// types, and the same holds for the other data classes here.
		/// </summary>
		private lightningKeyframe()
		{
		}
	}

	/// <summary>
	/// An animation clip used for a lightning
	/// bolt effect, which contains the duration and active keyframes
	/// for each of the bones in the current
	/// animation.
	/// </summary>
	public class lightningAnimation
	{
		/// <summary>
		/// Gets the duration of this animation.
		/// </summary>
		public TimeSpan Duration;
		/// <summary>
		/// Gets the list of keyframes for this animation.
		/// </summary>
		public List<lightningKeyframe> Keyframes;

		private lightningAnimation()
		{
		}
	}

	/// <summary>
	/// Content Pipleine component for animated lightning bolts.
	/// </summary>
	public class lightningAnimatedData
	{
		/// <summary>
		/// Gets the animation for this AnimatedData.
		/// </summary>
		public IDictionary<string, lightningAnimation> Animation;
		
		/// <summary>
		/// Gets the first bind position for this AnimatedData,
		/// as stored within the FBX.
		/// </summary>
		public Vector3 p1;
		/// <summary>
		/// Gets the second bind position for this AnimatedData,
		/// as stored within the FBX.
		/// </summary>
		public Vector3 p2;

		private lightningAnimatedData()
		{
		}
	}
	#endregion
	#region Support Classes
	/// <summary>
	/// A keyframe that specifies the scale, orientiaton,
	/// and position for an individual bone at a single
	/// point in time.
	/// </summary>
	public class KeyFrame
	{
		/// <summary>
		/// Gets the time that the keyframe takes place.
		/// </summary>
		public TimeSpan time;
		/// <summary>
		/// Gets the position at this keyframe.
		/// </summary>
		public Vector3 position;
		/// <summary>
		/// Gets the scale at this keyframe.
		/// </summary>
		public Vector3 scale;
		/// <summary>
		/// Gets the quaternion orientation at this keyframe.
		/// </summary>
		public Quaternion quaternion;
		/// <summary>
		/// Gets the matrix transform at this keyframe.
		/// </summary>
		public Matrix transform;
		/// <summary>
		/// Gets the inverse absolute transform of this keyframe.
		/// </summary>
		public Matrix inversetransform;

		private KeyFrame()
		{
		}
	}

	/// <summary>
	/// An animation clip used for a non-skinned model, which
	/// contains the duration and active keyframes for each
	/// of the bones in the current animation.
	/// </summary>
	public class Animation
	{
		/// <summary>
		/// Gets the duration of this animation.
		/// </summary>
		public TimeSpan Duration;
		/// <summary>
		/// Gets the list of keyframes for this animation.
		/// </summary>
		public List<KeyFrame> boneKeyframes;

		private Animation()
		{
		}
	}

	/// <summary>
	/// Content Pipleine component for animated models.
	/// </summary>
	public class AnimatedData
	{
		/// <summary>
		/// Gets the animation for this AnimatedData.
		/// </summary>
		public IDictionary<string, Animation> Animation;
		/// <summary>
		/// Gets the bind pose for this AnimatedData, as
		/// stored within the FBX.
		/// </summary>
		public Matrix BindPose;
		/// <summary>
		/// Gets the inverse bind pose for this AnimatedData.
		/// </summary>
		public Matrix InverseBindPose;

		private AnimatedData()
		{
		}
	}

	/// <summary>
	/// Animation clip used for a skinned model, this contains
	/// similar information to the Animation clip, but contains
	/// 3 additional data values.
	/// </summary>
	public class SkinAnimation
	{
		/// <summary>
		/// Gets the amount of time that this animation clip lasts.
		/// </summary>
		public TimeSpan Duration;
		/// <summary>
		/// A collection of the keyframes for the animation.
		/// </summary>
		public List<List<KeyFrame>> boneKeyframes;
		/// <summary>
		/// Value for saving the starting index if the animation
		/// is sharing keyframe datas (example : fire fighter)
		/// </summary>
		public int startindex;

		private SkinAnimation()
		{
		}
	}

	/// <summary>
	/// Content Pipleine component for skinned models.
	/// </summary>
	public class SkinningData
	{
		/// <summary>
		/// Gets the animations for this SkinningData.
		/// </summary>
		public IDictionary<string, SkinAnimation> Animation;
		/// <summary>
		/// Gets the bind pose for this SkinningData, as
		/// stored within the FBX.
		/// </summary>
		public IList<Matrix> BindPose;
		/// <summary>
		/// Gets the inverse bind pose for this SkinningData.
		/// </summary>
		public IList<Matrix> InverseBindPose;
		/// <summary>
		/// Gets the skeleton hierarchy (aka bone parents).
		/// </summary>
		public IList<int> SkeletonHierarchy;

		private SkinningData()
		{
		}
	}
	#endregion
	#region Animation Managers
	/// <summary>
	/// Component for managing the lightning effect animation of
	/// a single bone chain for a single model.
	/// </summary>
	public class lightningAnimationPlayer
	{
		/// <summary>
		/// Information about the currently playing animation.
		/// </summary>
		lightningAnimation CurrentAnim;
		/// <summary>
		/// Current time in the animation.
		/// </summary>
		TimeSpan CurrentTime;
		/// <summary>
		/// Count for the current scanned key frame in the
		/// current time line.
		/// </summary>
		int currentKeyFrame = 0;
		/// <summary>
		/// Current first animated position.
		/// </summary>
		Vector3 p1;
		/// <summary>
		/// Current second animated position.
		/// </summary>
		Vector3 p2;
		/// <summary>
		/// Model datas that stores the non animated bones
		/// of the chain.
		/// </summary>
		lightningAnimatedData animatedDataValue;
		/// <summary>
		/// For creation of the animation
		/// player it requires are animated data file.
		/// </summary>
		/// <param name="animatedData">A constructed
		/// AnimatedData containing the animation assoiciated
		/// with this AnimationPlayer.</param>
		public lightningAnimationPlayer(lightningAnimatedData animatedData)
		{
			// Only the reference is kept; Update reads CurrentAnim, so StartAnim has to run first.
			animatedDataValue = animatedData;
		}
		/// <summary>
		/// Begins or resumes playback of a lightning animation. Reset
		/// timer and store the current animation clip in memory.
		/// </summary>
		/// <param name="anim">The animation to begin.</param>
		public void StartAnim(lightningAnimation anim)
		{
			// store the known animation
			CurrentAnim = anim;
			// reset the animation datas
			CurrentTime = TimeSpan.Zero;
			// start position in the timeline
			currentKeyFrame = 0;
			// store the animation initial transform state
			p1 = animatedDataValue.p1;
			// Until the first keyframe is passed, the player reports these bind positions rather
			// than any keyframe's positions.
			p2 = animatedDataValue.p2;
		}
		/// <summary>
		/// Advances the current time position and calculates the current bone
		/// positions and transform matrices required for the current animation.
		/// </summary>
		/// <param name="time">Direct new TimeSpan or Time offset to the current time .</param>
		/// <param name="relativeToCurrentTime">0 = absolute time in Timespan | 1 = offset to the current time.</param>
		public void Update(TimeSpan time, bool relativeToCurrentTime)
		{
			// if we are on a relative time scale we got an offset
			// to the current animation time
			if (relativeToCurrentTime)
			{
				// A relative time is an offset from the last time seen, wrapped into the clip.
				// A negative offset is not wrapped, so one that lands below zero fails the
				// range check below.
				time += CurrentTime;
				// wrao around the time loop if the end is passed
				while (time >= CurrentAnim.Duration) time -= CurrentAnim.Duration;
			}
			// if the time is passed the current animation
			// an exception occurs
			if ((time < TimeSpan.Zero) ||
				(time >= CurrentAnim.Duration))
				throw new ArgumentOutOfRangeException("time");
			// if the time came back to zero
			// reset the animation to first key frame time
			if (time < CurrentTime)
			{
				// Keyframes are only walked forward, so a wrap or backward seek restarts the walk
				// from keyframe 0 and the bind positions, and later calls catch up from there.
				currentKeyFrame = 0;
				p1 = animatedDataValue.p1;
				p2 = animatedDataValue.p2;
			}
			// apply the edited time to the current animation time
			CurrentTime = time;
			List<lightningKeyframe> keyframes = CurrentAnim.Keyframes;
			// if the next key frame was due pass it by one time frame
			//and change the animation transform states
			if (currentKeyFrame + 1 < keyframes.Count && keyframes[currentKeyFrame].time < CurrentTime)
			{
				// Once the current keyframe's time has passed, the player moves to the next
				// keyframe, if there is one, and takes its positions at once. Only
				// one step is taken per call, so a jump over several keyframes is caught up over
				// later calls.
				currentKeyFrame++;
				lightningKeyframe kf = keyframes[currentKeyFrame];
				p1 = kf.pos1;
				p2 = kf.pos2;
			}
		}
		/// <summary>
		/// Gets the first bone position.
		/// </summary>
		public Vector3 GetP1()
		{
			// Returns the value last set by StartAnim or Update.
			return p1;
		}
		/// <summary>
		/// Gets the second bone position.
		/// </summary>
		public Vector3 GetP2()
		{
			return p2;
		}
	}
	/// <summary>
	/// Component for managing the animation of a single
	/// clip from a skinned model.
	/// </summary>
	public class SkinAnimationPlayer
	{
		#region Variables
		/// <summary>
		/// Information about the currently playing animation.
		/// </summary>
		SkinAnimation CurrentAnim;
		/// <summary>
		/// Current animation position that is sarting or restarting the animation
		/// </summary>
		TimeSpan CurrentTime;
		/// <summary>
		/// Count of the bone
		/// </summary>
		int nBones;
		/// <summary>
		/// Current timeline key frame of the animation
		/// </summary>
		int currentKeyFrame = 0;
		/// <summary>
		/// Current bone transform matrices, relative to their parent bones.
		/// </summary>
		Matrix[] boneTransforms;
		/// <summary>
		/// Checks if the current bone was modifed
		/// </summary>
		bool[] IsBoneModif;
		/// <summary>
		/// Store the bone modifications
		/// </summary>
		Matrix[] boneModif;
		/// <summary>
		/// Animated data for this model instance.
		/// </summary>
		SkinningData skinningDataValue;
		#endregion
		#region Properties
		/// <summary>
		/// Get the current key frame index
		/// </summary>
		public int index
		{ get { return currentKeyFrame + CurrentAnim.startindex; } }
		#endregion
		#region InstanciateAnimation
		/// <summary>
		/// Constructs a new animation player.
		/// </summary>
		public SkinAnimationPlayer(SkinningData skinningData)
		{
			// The bone count comes from the bind pose, and every clip played later is indexed up
			// to it, so each clip needs at least that many bone lists.
			skinningDataValue = skinningData;
			nBones = skinningData.BindPose.Count;
			boneTransforms = new Matrix[nBones];
			// boneModif and IsBoneModif act as a pending-edit slot per bone: UpdateBoneModif fills
			// it and the next keyframe advance uses it up.
			boneModif = new Matrix[nBones];
			IsBoneModif = new bool[nBones];
		}
		#endregion
		#region StartUpdateAnimation
		/// <summary>
		/// Begins or resumes the animation playback
		/// </summary>
		/// <param name="anim">The current animated data anim struct</param>
		public void StartAnim(SkinAnimation anim)
		{
			// Reset member values
			CurrentAnim = anim;
			CurrentTime = TimeSpan.Zero;
			// currentKeyFrame restarts at 0, so the index property reports the clip's startindex
			// until the first advance.
			currentKeyFrame = 0;
			List<List<KeyFrame>> boneKeyframes = CurrentAnim.boneKeyframes;
			// foreach bone set the modification flag to false
			// store the key frame time and initial bone transform
			for (int bone = 0; bone < nBones; bone++)
			{
				// Clearing the flags drops any edit left pending from the previous clip.
				IsBoneModif[bone] = false;
				// Each bone starts on its own keyframe 0 transform, so every bone list must hold
				// at least one keyframe.
				boneTransforms[bone] = boneKeyframes[bone][0].transform;
			}
		}
		/// <summary>
		/// For quick bone updates by program
		/// </summary>
		/// <param name="idx">Index of the bone to modify</param>
		/// <param name="mat">Modification applied on the next key frame</param>
		public void UpdateBoneModif(int idx, Matrix mat)
		{
			// The edit is not applied now: it waits until Update advances a keyframe and is
			// applied to that keyframe only. A second call before then replaces the first, and idx
			// must lie in [0, nBones) or the array access throws.
			IsBoneModif[idx] = true;
			boneModif[idx] = mat;
		}
		/// <summary>
		/// Advances the current time position and calculates the current bone
		/// transforms for the active skinned model for that time.
		/// </summary>
		/// <param name="time">Direct time or offset to the current time frame.</param>
		/// <param name="relativeToCurrentTime">0 = Direct time | 1 = offset to current animation time.</param>
		public void Update(TimeSpan time, bool relativeToCurrentTime)
		{
			// if we are on a relative time scale we got an offset
			// to the current animation time
			if (relativeToCurrentTime)
			{
				// Same wrapping as the lightning player: the offset is added to the last time and
				// reduced by whole durations until it falls below Duration.
				time += CurrentTime;
				// wrao around the time loop if the end is passed
				while (time >= CurrentAnim.Duration) time -= CurrentAnim.Duration;
			}
			// if the time is passed the current animation
			// an exception occurs
			if ((time < TimeSpan.Zero) ||
				(time >= CurrentAnim.Duration))
				throw new ArgumentOutOfRangeException("time");
			List<List<KeyFrame>> boneKeyframes = CurrentAnim.boneKeyframes;
			// if the time came back to zero
			// reset the animation to first key frame time
			if (time < CurrentTime)
			{
				// Rewinding resets the transforms to keyframe 0 but leaves pending bone edits in
				// place, so they still apply on the next advance.
				currentKeyFrame = 0;
				for (int bone = 0; bone < nBones; bone++)
				{
					boneTransforms[bone] = boneKeyframes[bone][0].transform;
				}
			}
			// apply the edited time to the current animation time
			CurrentTime = time;
			// if the next key frame was due pass it by one time frame
			//and change the bone transform states
			if (currentKeyFrame + 1 < boneKeyframes[0].Count && boneKeyframes[0][currentKeyFrame].time < CurrentTime)
			{
				// Only bone 0's keyframe times decide when the step happens; every other bone
				// takes its keyframe at the same index, whatever its own times say.
				currentKeyFrame++;
				for (int bone = 0; bone < nBones; bone++)
				{
					KeyFrame kf = boneKeyframes[bone][currentKeyFrame];
					if (IsBoneModif[bone])
					{
						// The flag is cleared here, so a one-off edit lasts only until the next
						// keyframe replaces the transform.
						IsBoneModif[bone] = false;
						// In XNA's row-vector convention the edit acts first, in the bone's own
						// space, and the keyframe transform after it. For example, a rotation edit
						// turns the bone about its own origin before the keyframe places it
						// relative to its parent.
						boneTransforms[bone] = boneModif[bone] * kf.transform;
					}
					else boneTransforms[bone] = kf.transform;
				}
			}
		}
		/// <summary>
		/// Gets the current bone transform.
		/// </summary>
		public Matrix[] GetBoneTransforms()
		{
			// The internal array is returned, not a copy, so callers see later updates. Any write
			// to it changes the pose until the next advance or rewind overwrites it.
			return boneTransforms;
		}
		#endregion
	}
	#endregion
}
