/*
 * Holds a look-at camera and the matrices derived from it. Initialize sets a 45-degree perspective
 * projection once; Update must run after position or target changes so the view, view-projection
 * and frustum match them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace CYLATO
{
    public class CAMERA
    {
        public Vector3 position;
        public Vector3 target;

        public Matrix view;
        public Matrix projection;
        public Matrix viewprojection;
        public BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);

       
        public CAMERA()
        {
            // Starts 290 units up and 80 units back along negative Z, looking down at the origin.
            position = new Vector3(0, 290, -80);
            target = Vector3.Zero;        
        }

        public void Initialize(float aspectRatio,float Znear,float Zfar)
        {
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, Znear, Zfar);
            view = Matrix.CreateLookAt(position, target, Vector3.Up);
            viewprojection = view * projection;
            frustum.Matrix = viewprojection;
        }

        


        public void Update()
        {
            view = Matrix.CreateLookAt(position, target, Vector3.Up);
            viewprojection = view * projection;
            frustum.Matrix = viewprojection;
        }
    }
}
