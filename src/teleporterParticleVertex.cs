/*
 * Vertex of one corner of a teleporter particle quad, as "Effects\ParticleEffect2" reads it: the
 * corner offset and the particle position, whose W carries the particle's alpha (20 bytes).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CYLATO
{
    public struct teleporterParticleVertex : IVertexType
    {
        public Short2 Corner;
        public Vector4 Position;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4, VertexElementFormat.Vector4, VertexElementUsage.Position, 1)
        );

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
