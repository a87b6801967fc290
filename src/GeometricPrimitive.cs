using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CYLATO
{
    public abstract class GeometricPrimitive2: IDisposable
    {
        #region Fields

        readonly List<VertexPositionNormal2> vertices = new List<VertexPositionNormal2>();
        readonly List<ushort> indices = new List<ushort>();

        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        BasicEffect basicEffect;

        #endregion

        /// <summary>
        /// Adds a new vertex to the primitive model. This should only be called
        /// during the initialization process, before InitializePrimitive.
        /// </summary>
        protected void AddVertex(Vector3 position, Vector3 normal, Vector3 wave)
        {
            vertices.Add(new VertexPositionNormal2(position, normal, wave));
        }

        protected void AddIndex(int index)
        {
            if (index > ushort.MaxValue)
                throw new ArgumentOutOfRangeException("index");

            indices.Add((ushort)index);
        }

        protected int CurrentVertex
        {
            get { return vertices.Count; }
        }


        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            //create buffers and set data
            vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormal2), vertices.Count, BufferUsage.None);
            vertexBuffer.SetData(vertices.ToArray());

            indexBuffer = new IndexBuffer(graphicsDevice, typeof(ushort), indices.Count, BufferUsage.None);
            indexBuffer.SetData(indices.ToArray());

            //create a basic effect for drawing this primitive
            basicEffect = new BasicEffect(graphicsDevice);
            basicEffect.EnableDefaultLighting();
            basicEffect.PreferPerPixelLighting = true;
        }

        /// <summary>
        /// Finalizes an instance of the GeometricPrimitive class.
        /// </summary>
        ~GeometricPrimitive2()
        {
            Dispose(false);
        }


        /// <summary>
        /// Frees resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Frees resources used by this object,
        /// either because the user called Dispose, or because the Finalizer ran.
        /// When disposing=true, this method disposes all the GraphicsResource
        /// objects that this object references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (vertexBuffer != null)
                    vertexBuffer.Dispose();

                if (indexBuffer != null)
                    indexBuffer.Dispose();

                // The effect was created in the InitializePrimitive method,
                // so it must be disposed here.
                if (basicEffect != null)
                    basicEffect.Dispose();
            }
        }

        /// <summary>
        /// Draws this primitive model, using the specified effect. Unlike the other
        /// Draw overload where you just specify the world/view/projection matrices
        /// and color, this method does not set any renderstates, so you must make
        /// sure all states are set to sensible values before you call it.
        /// </summary>
        public void Draw(Effect effect)
        {
            GraphicsDevice graphicsDevice = effect.GraphicsDevice;

            graphicsDevice.SetVertexBuffer(vertexBuffer);
            graphicsDevice.Indices = indexBuffer;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                int primitiveCount = indices.Count / 3;
                graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices.Count, 0, primitiveCount);
            }
        }

        /// <summary>
        /// Draws this primitive model, using the default BasicEffect shader
        /// with its default lighting.
        /// </summary>
        public void Draw(Matrix world, Matrix view, Matrix projection, Color color)
        {
            basicEffect.World = world;
            basicEffect.View = view;
            basicEffect.Projection = projection;
            basicEffect.DiffuseColor = color.ToVector3();
            basicEffect.Alpha = color.A / 255.0f;

            GraphicsDevice graphicsDevice = basicEffect.GraphicsDevice;

            graphicsDevice.DepthStencilState = DepthStencilState.Default;

            if (color.A < 255)
            {
                graphicsDevice.BlendState = BlendState.AlphaBlend;
            }
            else
            {
                graphicsDevice.BlendState = BlendState.Opaque;
            }

            Draw(basicEffect);
        }
    }

    public class HexaPrimitive : GeometricPrimitive2
    {
        /// <summary>
        /// Constructs a new hexagon field primitive, using default settings.
        /// </summary>
        public HexaPrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1.0f)
        {
        }


        /// <summary>
        /// Constructs a new hexagon field primitive, with the specified size.
        /// </summary>
        public HexaPrimitive(GraphicsDevice graphicsDevice, float size)
        {
            Vector3[] p = new Vector3[6 * 3];

            // create hexagon
            for (int i = 0; i < 6; i++)
            {
                float ang = i * MathHelper.TwoPi / 6;

                float xcomp = (float)Math.Cos(ang);
                float zcomp = (float)Math.Sin(ang);
                p[i] = new Vector3(xcomp, -1, zcomp) * size;
                p[i + 6] = new Vector3(xcomp, 0.85f, zcomp) * size;
                p[i + 12] = new Vector3(xcomp, 4f / 3f, zcomp) * size * 0.75f;
            }


            // add quads & normals
            float big_row = (float)Math.Cos(MathHelper.TwoPi / 6) * size;
            float small_row = (float)Math.Sin(MathHelper.TwoPi / 6) * size;

            float posx = -10 * (size + big_row);
            float posz = -20 * small_row;


            for (int zi = 0; zi < 20; zi++)
            {
                for (int xi = 0; xi < 20; xi++)
                {
                    float offset = 0;
                    if ((xi & 1) == 1)
                        offset = small_row;

                    Vector3 offs = new Vector3(xi * (size + big_row) + posx, -2 * size, -(offset + 2 * small_row * zi) - posz);
                    Vector3 hexInfo = new Vector3(xi, zi, 1);

                    addquad0(p[0], p[1], p[6], p[7], offs, hexInfo);
                    addquad0(p[1], p[2], p[7], p[8], offs, hexInfo);
                    addquad0(p[2], p[3], p[8], p[9], offs, hexInfo);
                    addquad0(p[3], p[4], p[9], p[10], offs, hexInfo);
                    addquad0(p[4], p[5], p[10], p[11], offs, hexInfo);
                    addquad0(p[5], p[0], p[11], p[6], offs, hexInfo);
                    addquad(p[6], p[7], p[12], p[13], offs, hexInfo);
                    addquad(p[7], p[8], p[13], p[14], offs, hexInfo);
                    addquad(p[8], p[9], p[14], p[15], offs, hexInfo);
                    addquad(p[9], p[10], p[15], p[16], offs, hexInfo);
                    addquad(p[10], p[11], p[16], p[17], offs, hexInfo);
                    addquad(p[11], p[6], p[17], p[12], offs, hexInfo);

                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + 1);
                    AddIndex(CurrentVertex + 2);
                    AddVertex(p[12] + offs, Vector3.Up, hexInfo);
                    AddVertex(p[13] + offs, Vector3.Up, hexInfo);
                    AddVertex(p[17] + offs, Vector3.Up, hexInfo);

                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + 1);
                    AddIndex(CurrentVertex + 2);
                    AddVertex(p[13] + offs, Vector3.Up, hexInfo);
                    AddVertex(p[14] + offs, Vector3.Up, hexInfo);
                    AddVertex(p[17] + offs, Vector3.Up, hexInfo);

                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + 1);
                    AddIndex(CurrentVertex + 2);
                    AddVertex(p[14] + offs, Vector3.Up, hexInfo);
                    AddVertex(p[16] + offs, Vector3.Up, hexInfo);
                    AddVertex(p[17] + offs, Vector3.Up, hexInfo);

                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + 1);
                    AddIndex(CurrentVertex + 2);
                    AddVertex(p[14] + offs, Vector3.Up, hexInfo);
                    AddVertex(p[15] + offs, Vector3.Up, hexInfo);
                    AddVertex(p[16] + offs, Vector3.Up, hexInfo);
                }
            }

            InitializePrimitive(graphicsDevice);
        }

        void addquad0(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 offset, Vector3 info)
        {
            Vector3 normal = Vector3.Zero;
            // maak een hoek vector van de 2 vectoren

            Vector3 vector = p2 - p1;
            Vector3 vector2 = p2 - p3;
            normal = Vector3.Cross(vector, vector2);
            normal.Normalize();

            AddIndex(CurrentVertex + 0);
            AddIndex(CurrentVertex + 1);
            AddIndex(CurrentVertex + 2);
            AddVertex(p1 + offset, normal, Vector3.Zero);
            AddVertex(p2 + offset, normal, Vector3.Zero);
            AddVertex(p3 + offset, normal, info);

            AddIndex(CurrentVertex + 0);
            AddIndex(CurrentVertex + 1);
            AddIndex(CurrentVertex + 2);
            AddVertex(p2 + offset, normal, Vector3.Zero);
            AddVertex(p4 + offset, normal, info);
            AddVertex(p3 + offset, normal, info);
        }

        void addquad(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 offset, Vector3 info)
        {
            Vector3 normal = Vector3.Zero;
            // maak een hoek vector van de 2 vectoren

            Vector3 vector = p2 - p1;
            Vector3 vector2 = p2 - p3;
            normal = Vector3.Cross(vector, vector2);
            normal.Normalize();


            AddIndex(CurrentVertex + 0);
            AddIndex(CurrentVertex + 1);
            AddIndex(CurrentVertex + 2);
            AddVertex(p1 + offset, normal, info);
            AddVertex(p2 + offset, normal, info);
            AddVertex(p3 + offset, normal, info);

            AddIndex(CurrentVertex + 0);
            AddIndex(CurrentVertex + 1);
            AddIndex(CurrentVertex + 2);
            AddVertex(p2 + offset, normal, info);
            AddVertex(p4 + offset, normal, info);
            AddVertex(p3 + offset, normal, info);
        }

    }
}
