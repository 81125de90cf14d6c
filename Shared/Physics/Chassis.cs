using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace Shared.Physics
{
    /// <summary>
    /// The body of a RacingCar: a ChassisBody, which hands each physics step to the car, with one
    /// box skin spanning the chassis dimensions in body space.
    /// </summary>
    public class Chassis
    {
        private ChassisBody body;
        private CollisionSkin skin;
        private Vector3 dimsMin;
        private Vector3 dimsMax;

        public Body Body { get { return body; } }
        public CollisionSkin Skin { get { return skin; } }

        public Chassis(RacingCar car)
        {
            body = new ChassisBody(car);
            skin = new CollisionSkin(body);
            body.CollisionSkin = skin;

            // A 2 by 1 by 2 box until the car sets its own dimensions.
            SetDims(new Vector3(-1, 0, -1), new Vector3(1, 1, 1));
        }

        /// <summary>
        /// Sets the chassis box, from its minimum to its maximum corner in body space.
        /// </summary>
        public void SetDims(Vector3 min, Vector3 max)
        {
            dimsMin = min;
            dimsMax = max;

            skin.RemoveAllPrimitives();
            skin.AddPrimitive(new Box(min, Matrix.Identity, max - min), new MaterialProperties(0.4f, 0.5f, 0.3f));
        }

        public void GetDims(out Vector3 min, out Vector3 max)
        {
            min = dimsMin;
            max = dimsMax;
        }

        /// <summary>
        /// Puts the chassis into the current physics system: the body is stepped and the skin can be
        /// hit by segment queries, such as other cars' wheel rays.
        /// </summary>
        public void EnableChassis()
        {
            body.EnableBody();
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(skin);
        }

        public void DisableChassis()
        {
            body.DisableBody();
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(skin);
        }
    }
}
