/*
 * Builds a rigid box body with a single box primitive in its collision skin and a mass of volume
 * times 1000. It moves the body to the given position, shifts the skin by the negated centre of
 * mass that SetMass returns, and then enables the body.
 */
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using Shared.Utils;
using Shared.Graphics;

namespace Shared.Physics
{
    public class BoxObject : PhysicsObject
    {
        public BoxObject(Vector3 sideLengths, Matrix orientation, Vector3 position)
        {
            body = new Body();
            collision = new CollisionSkin(body);
            var mp = new MaterialProperties(0.8f, 0.8f, 0.7f);

            var box = new Box(-0.5f * sideLengths, orientation, sideLengths);

            collision.AddPrimitive(box, mp);

            body.CollisionSkin = collision;

            float dim_x = sideLengths.X;
            float dim_y = sideLengths.Y;
            float dim_z = sideLengths.Z;

            // Sides of 1, 2 and 1 give a mass of 2 * 1000 = 2000.
            float mass = dim_x * dim_y * dim_z * 1000.0f;
            Vector3 com = SetMass(mass);

            body.MoveTo(position, Matrix.Identity);
            collision.ApplyLocalTransform(new Transform(-com, Matrix.Identity));
            body.EnableBody();
        }
    }
}
