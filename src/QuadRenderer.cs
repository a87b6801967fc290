/*
 * Draws one screen-aligned quad in clip space with whatever effect pass was applied last, as the
 * full-screen passes need (clearing the G-buffer, combining glow). The quad spans v1 to v2 at
 * depth 0, with texture coordinate (0,1) at v1 and (1,0) at v2, so (-1,-1) to (1,1) covers the
 * whole target with the picture upright.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public sealed class QuadRenderer
    {
        #region Variables
        readonly GraphicsDevice device;
        readonly VertexPositionTexture[] vertices;
        readonly short[] indices = { 0, 1, 2, 2, 3, 0 };
        #endregion

        #region Function
        public QuadRenderer(GraphicsDevice device)
        {
            this.device = device;
            // Corners in the order v2.x,v1.y / v1 / v1.x,v2.y / v2; the texture coordinates stay fixed.
            vertices = new VertexPositionTexture[]
            {
                new VertexPositionTexture(Vector3.Zero, new Vector2(1, 1)),
                new VertexPositionTexture(Vector3.Zero, new Vector2(0, 1)),
                new VertexPositionTexture(Vector3.Zero, new Vector2(0, 0)),
                new VertexPositionTexture(Vector3.Zero, new Vector2(1, 0))
            };
        }

        /// <summary>
        /// Draws the quad from v1 (bottom left) to v2 (top right), in clip-space coordinates.
        /// </summary>
        public void Render(Vector2 v1, Vector2 v2)
        {
            vertices[0].Position.X = v2.X;
            vertices[0].Position.Y = v1.Y;

            vertices[1].Position.X = v1.X;
            vertices[1].Position.Y = v1.Y;

            vertices[2].Position.X = v1.X;
            vertices[2].Position.Y = v2.Y;

            vertices[3].Position.X = v2.X;
            vertices[3].Position.Y = v2.Y;

            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, 4, indices, 0, 2);
        }
        #endregion
    }
}
