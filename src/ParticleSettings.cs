/*
 * Holds the tunable values of one particle effect as public fields with defaults. Unless changed,
 * an effect has up to 100 particles living one second, white colour, size 100 from start to end,
 * no velocity, rotation or gravity, and non-premultiplied blending.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace CYLATO
{
    public class ParticleSettings
    {
        public string TextureName;
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness = 0;
        public float EmitterVelocitySensitivity = 1;
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;
        public Vector3 Gravity = Vector3.Zero;
        public float EndVelocity = 1;
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;
        public float MinStartSize = 100;
        public float MaxStartSize = 100;
        public float MinEndSize = 100;
        public float MaxEndSize = 100;
        /// <summary>
        /// NonPremultiplied blending treats the texture's colour as not yet multiplied by its
        /// alpha.
        /// </summary>
        public BlendState BlendState = BlendState.NonPremultiplied;
    }
}
