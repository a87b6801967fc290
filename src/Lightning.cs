using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EasyStorage;

namespace CYLATO
{
    /// <summary>
    /// Lightning structure
    /// </summary>
    public class Lightning
    {
        #region Attributes
        /// <summary>
        /// Effet delay time before starting
        /// </summary>
        public TimeSpan start;
        /// <summary>
        /// Effect total duration
        /// </summary>
        public TimeSpan duration;
        /// <summary>
        /// Current time
        /// </summary>
        [ContentSerializerIgnore]
        public TimeSpan current;
        /// <summary>
        /// Current effect status
        /// </summary>
        [ContentSerializerIgnore]
        public bool active;
        /// <summary>
        /// For ray update offset
        /// </summary>
        public float step;
        /// <summary>
        /// Effet randomness offset
        /// </summary>
        public float rand;
        /// <summary>
        /// Lightning beam width
        /// </summary>
        public float size;
        /// <summary>
        /// Lightning beam texture id saved in a texture manager
        /// </summary>
        public int tex_id;
        /// <summary>
        /// Lightning start point
        /// </summary>
        public Vector3 pstart;
        /// <summary>
        /// Lightning end point
        /// </summary>
        public Vector3 pend;
        /// <summary>
        /// Reference to the animation datas
        /// </summary>
        [ContentSerializer]
        public lightningAnimatedData animData;
        /// <summary>
        /// Reference to the animation player
        /// </summary>
        [ContentSerializerIgnore]
        public lightningAnimationPlayer animPlayer;
        /// <summary>
        /// Reference to the animation clip
        /// </summary>
        [ContentSerializerIgnore]
        public lightningAnimation animclip;
        #endregion
    }
}
