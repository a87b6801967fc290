/*
 * Vertex of one corner of a particle quad, as the "effects/ParticleEffect" shader reads it: the
 * corner offset, the position and velocity the particle started with, four random bytes that
 * vary its lifetime, colour, rotation and size, and the time it was created (36 bytes).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CYLATO
{
    public struct ParticleVertex : IVertexType
    {
        /// <summary>
        /// Which corner of the quad this vertex is: (-1,-1), (1,-1), (1,1) or (-1,1).
        /// </summary>
        public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        /// <summary>
        /// ParticleSystem time, in seconds, at which the particle was added.
        /// </summary>
        public float Time;

        public const int SizeInBytes = 36;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
        );

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
