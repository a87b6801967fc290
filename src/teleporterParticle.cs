/*
 * Per-particle state for the teleporter effect: position, gravity, rayon, angle, angular velocity
 * and alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;
using CYLATO.Object3D;

namespace CYLATO
{
    public struct teleporterParticle
    {
        public Vector3 Position;
        public float gravity;
        public float rayon;
        public float angle;
        public float angularVelocity;
        public float alpha;
    }
}
