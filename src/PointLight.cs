/*
 * Holds a light's boolean state, position, range, falloff and colour, with a bounding sphere
 * matching its position and range.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace CYLATO
{
    public struct PointLight
    {
	    public bool state;
	    public float range;
	    public float falloff;
	    public Vector3 position;
	    public Vector3 color;
	    public BoundingSphere bs;

        public PointLight(Vector3 p, float r, float f, Vector3 c)
        {
            state = false;
            // bs is set only here, so later changes to position or range do not move it.
            bs = new BoundingSphere(p, r);
            this.position = p;
	        this.range = r;
	        this.falloff = f;
            this.color = c;
        }
    };
}
