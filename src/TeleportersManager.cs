/*
 * Loads a map's teleporter pairs, registers both ends of each pair in the shared collision grid,
 * answers proximity queries and draws the effect at every end the camera can see. Each endpoint is
 * a Vector2 whose Y holds world Z, and world Y is taken as 0 throughout. A single TeleporterObj
 * and a single model are shared by all endpoints and moved into place by a translation matrix
 * before each draw. LoadContent must run after Intersection's collision map and grid exist, and
 * before any query or draw.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace CYLATO
{
    public class TeleportersManager
    {
        /// <summary>
        /// Added to r to form the threshold compared with the squared XZ distance; with r of 0, a
        /// point within 5 units (squared distance 25) triggers.
        /// </summary>
        private const float squareRayon = 25.0f;

        ContentManager content;
        GraphicsDevice GraphicsDevice;

        private Teleporters teleporters;
        private TeleporterObj obj;
        private BELBEDORModel obj2;
        /// <summary>
        /// Culling sphere of radius 20, reused for every endpoint by moving its X and Z; its Y
        /// stays 0.
        /// </summary>
        BoundingSphere bs;

        public TeleportersManager(ContentManager content, GraphicsDevice GraphicsDevice)
        {
            this.content = content;
            this.GraphicsDevice = GraphicsDevice;
        }

        public void Initialize()
        {
            bs = new BoundingSphere(Vector3.Zero, 20.0f);
        }

        public void LoadContent(string name)
        {
            teleporters = content.Load<Teleporters>(name);

            for (int i = 0; i < teleporters.listTeleporter.Count; i++)
            {
                // Both ends of a pair are stored in the grid under the same id, 196608 plus the
                // teleporter's position in the list.
                int index = 196608 + i;

                // map zone 1
                int i1 = (int)((teleporters.listTeleporter[i].p1.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                int j1 = (int)((teleporters.listTeleporter[i].p1.Y - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                // Row-major cell index, with sX cells per row.
                int index1 = i1 + j1 * Intersection.collisionMAP.sX;
                Intersection.grid.listObjects[index1].Add(index);

                // map zone 2
                i1 = (int)((teleporters.listTeleporter[i].p2.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                j1 = (int)((teleporters.listTeleporter[i].p2.Y - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                index1 = i1 + j1 * Intersection.collisionMAP.sX;
                Intersection.grid.listObjects[index1].Add(index);
            }

            // One particle object serves every endpoint; Initialize bakes its frames once here.
            obj = new TeleporterObj(content, GraphicsDevice);
            obj.Initialize();

            // One model instance is drawn at every endpoint.
            obj2 = content.Load<BELBEDORModel>("game/models/teleport01/TELE");
            obj2.Initialize(GraphicsDevice, false);

            obj2.LoadContent();
        }

        /// <summary>
        /// Returns 1 and sets np to the opposite endpoint's X and Z (Y 0) when p is near either
        /// end, otherwise -1 with np zero. p1 is tested first, so a point near both ends goes to
        /// p2.
        /// </summary>
        public int checkCollision(int index, Vector3 p, float r, out Vector3 np)
        {
            np = Vector3.Zero;            
            Vector3 v = Vector3.Zero;

            v.X = teleporters.listTeleporter[index].p1.X - p.X;
            v.Z = teleporters.listTeleporter[index].p1.Y - p.Z;
            float d = v.X * v.X + v.Z * v.Z;
            if (d <= r + squareRayon)
            {
                np.X = teleporters.listTeleporter[index].p2.X;
                np.Z = teleporters.listTeleporter[index].p2.Y;
                return 1;
            }

            v.X = teleporters.listTeleporter[index].p2.X - p.X;
            v.Z = teleporters.listTeleporter[index].p2.Y - p.Z;
            d = v.X * v.X + v.Z * v.Z;
            if (d <= r + squareRayon)
            {
                np.X = teleporters.listTeleporter[index].p1.X;
                np.Z = teleporters.listTeleporter[index].p1.Y;
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Smallest squared XZ distance from p to either end of the pair; height is ignored.
        /// </summary>
        public float sqDistance(int index, Vector3 p)
        {            
            Vector3 v = Vector3.Zero;

            v.X = teleporters.listTeleporter[index].p1.X - p.X;
            v.Z = teleporters.listTeleporter[index].p1.Y - p.Z;
            float d = v.X * v.X + v.Z * v.Z;

            v.X = teleporters.listTeleporter[index].p2.X - p.X;
            v.Z = teleporters.listTeleporter[index].p2.Y - p.Z;
            float d2 = v.X * v.X + v.Z * v.Z;

            if (d < d2) return d;

            return d2;
        }

        /// <summary>
        /// Returns the nearer endpoint as stored (world X, world Z); on a tie p2 is returned.
        /// </summary>
        public Vector2 position(int index, Vector3 p)
        {
            Vector3 v = Vector3.Zero;

            v.X = teleporters.listTeleporter[index].p1.X - p.X;
            v.Z = teleporters.listTeleporter[index].p1.Y - p.Z;
            float d = v.X * v.X + v.Z * v.Z;

            v.X = teleporters.listTeleporter[index].p2.X - p.X;
            v.Z = teleporters.listTeleporter[index].p2.Y - p.Z;
            float d2 = v.X * v.X + v.Z * v.Z;

            if (d < d2) return teleporters.listTeleporter[index].p1;

            return teleporters.listTeleporter[index].p2;
        }

        public void Update(GameTime gameTime)
        {
            // Advances the shared spark loop and the shared model, so every endpoint shows the
            // same animation frame.
            obj.Update(gameTime);
            obj2.Update(gameTime);
        }

        public void DrawParticles(GameTime gameTime)
        {
            // View-projection is set once per call; only the world matrix changes per endpoint.
            obj.effectViewProjParameter.SetValue(Global.cam.viewprojection);

            for (int i = 0; i < teleporters.listTeleporter.Count; i++)
            {
                bs.Center.X = teleporters.listTeleporter[i].p1.X;
                bs.Center.Z = teleporters.listTeleporter[i].p1.Y;
                // An endpoint is skipped only when the sphere lies wholly outside the frustum.
                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    Matrix local = Matrix.CreateTranslation(bs.Center);
                    obj.effectWorldParameter.SetValue(local);
                    obj.Draw(gameTime);
                }

                bs.Center.X = teleporters.listTeleporter[i].p2.X;
                bs.Center.Z = teleporters.listTeleporter[i].p2.Y;
                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    Matrix local = Matrix.CreateTranslation(bs.Center);
                    obj.effectWorldParameter.SetValue(local);
                    obj.Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// Sums obj2.Draw's return values over every visible endpoint and returns the total.
        /// </summary>
        public int Draw(RenderTarget2D shadowmap)
        {
            int nr = 0;

            for (int i = 0; i < teleporters.listTeleporter.Count; i++)
            {
                bs.Center.X = teleporters.listTeleporter[i].p1.X;
                bs.Center.Z = teleporters.listTeleporter[i].p1.Y;
                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    Matrix local = Matrix.CreateTranslation(bs.Center);
                    nr += obj2.Draw(local, shadowmap);
                }

                bs.Center.X = teleporters.listTeleporter[i].p2.X;
                bs.Center.Z = teleporters.listTeleporter[i].p2.Y;
                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    Matrix local = Matrix.CreateTranslation(bs.Center);
                    nr += obj2.Draw(local, shadowmap);
                }
            }

            return nr;
        }

        /// <summary>
        /// Same culling as Draw, but calls the model's alpha pass and returns the sum of its return
        /// values.
        /// </summary>
        public int DrawAlpha()
        {
            int nr = 0;

            for (int i = 0; i < teleporters.listTeleporter.Count; i++)
            {
                bs.Center.X = teleporters.listTeleporter[i].p1.X;
                bs.Center.Z = teleporters.listTeleporter[i].p1.Y;
                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    Matrix local = Matrix.CreateTranslation(bs.Center);
                    nr += obj2.DrawAlpha(local);
                }

                bs.Center.X = teleporters.listTeleporter[i].p2.X;
                bs.Center.Z = teleporters.listTeleporter[i].p2.Y;
                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    Matrix local = Matrix.CreateTranslation(bs.Center);
                    nr += obj2.DrawAlpha(local);
                }
            }

            return nr;
        }
    }
}
