/*
 * Links the JigLibX physics step to a RacingCar. A Body subclass passes its per-step hooks on to
 * the car it was built with.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Collision;
using JigLibX.Physics;


namespace Shared.Physics
{
    public class ChassisBody : Body
    {
        private RacingCar car;
        


        public RacingCar Car
        {
            get
            {
                return car;
            }

        }


        public ChassisBody(RacingCar car)
        {
            this.car = car;
        }

        public override void AddExternalForces(float dt)
        {
            if (car == null)
                return;

            // The forces are cleared first so that last step's forces don't carry over, and
            // gravity is added before the car adds its own forces.
            this.ClearForces();
            AddGravityToExternalForce();


            car.AddExternalForces(dt);
        }


        public override void PrePhysics(float dt)
        {
            if (car == null)
                return;
            
            car.PrePhysics(dt);
        }

    
       
        public override void PostPhysics(float dt)
        {
            // The body's own post-step work runs before the car's.
            base.PostPhysics(dt);
            car.PostPhysics(dt);            
        }
    }
}
