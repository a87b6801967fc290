/*
 * Defines a compact vertex with a position, a normal and an extra per-vertex vector. Each is
 * packed into 8 bytes, so a vertex takes 24 bytes, and the static declaration describes this
 * layout to the graphics device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CYLATO
{
    public struct VertexPositionNormal2 :IVertexType
    {
        public HalfVector4 Position;
        public NormalizedShort4 Normal;
        public HalfVector4 Wave;

        public VertexPositionNormal2(Vector3 position, Vector3 normal, Vector3 wave)
        {
            // The fourth component is fixed at 1 in all three fields. Half precision keeps only
            // about three significant digits.
            Position = new HalfVector4(position.X, position.Y, position.Z, 1.0f);
            Normal = new NormalizedShort4(normal.X, normal.Y, normal.Z, 1.0f);
            Wave = new HalfVector4(wave.X, wave.Y, wave.Z, 1.0f);
        }

        #region IVertexType Members

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        public static readonly VertexDeclaration VertexDeclaration =
            new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.HalfVector4, VertexElementUsage.Position, 0),
                new VertexElement(8, VertexElementFormat.NormalizedShort4, VertexElementUsage.Normal, 0),
                new VertexElement(16, VertexElementFormat.HalfVector4, VertexElementUsage.BlendWeight, 0)
            );
        #endregion
    }
}
