using Microsoft.Xna.Framework;
using Shared.Graphics;

namespace Shared.Physics
{
    /// <summary>
    /// Physics object wrapping a RacingCar; its body and skin are the car chassis's own.
    /// </summary>
    public class CarObject : PhysicsObject
    {
        private RacingCar car;
        private Vector3 centerOfMassOffset;


        public RacingCar Car { get { return car; } }

        /// <summary>
        /// This is the offset in chassis local space that the centre of mass should be offset by. The default is zero meaning the
        /// centre of mass is at the centre of the two extremities of the chasis.
        /// </summary>
        public Vector3 CenterOfMassOffset { get { return centerOfMassOffset; } }

        public CarObject(CarDesc vehicleDesc, float gravity)
        {

            car = new RacingCar(vehicleDesc, gravity);

            centerOfMassOffset = vehicleDesc.CoMOffset;

            body = car.Chassis.Body;
            collision = car.Chassis.Skin;

            var minHeight = vehicleDesc.VisualHeight;

            // Dimensions are set before mass because the mass setup derives inertia from them.
            SetChassisDim(vehicleDesc.ChassisDim, minHeight);
            SetCarMass(vehicleDesc.Mass);
        }

        /// <summary>
        /// Manually changes the size of the chassis - if done often may lead to jumpiness.
        /// </summary>
        /// <param name="minHeight">the height from wheel contact to chassis - usually set to the visual height of the vechicle.</param>
        public void SetChassisDim(Vector3 size, float minHeight)
        {
            // The chassis starts minHeight above the origin, so its box lies above the wheel
            // contact level.
            Vector3 dim0 = new Vector3(-0.5f * size.X, minHeight, -0.5f * size.Z);
            Vector3 dim1 = new Vector3(0.5f * size.X, minHeight + size.Y, 0.5f * size.Z);

            car.Chassis.SetDims(dim0, dim1);
        }

        /// <summary>
        /// Sets the mass to new value and recalculates the moment of inertia from the chassis dimensions.
        /// </summary>
        public override Vector3 SetMass(float mass)
        {
            SetCarMass(mass);
            // Returns the chassis position rather than a computed centre of mass.
            return car.Chassis.Body.Position;
        }

        private void SetCarMass(float mass)
        {
            body.Mass = mass;
            UpdateInertiaMatrix();
        }

        /// <summary>
        /// This is the offset in chassis local space that the centre of mass should be offset in.
        /// </summary>
        public void SetCoMOffset(Vector3 cogOffset)
        {
            centerOfMassOffset = cogOffset;
            UpdateInertiaMatrix();

        }

        /// <summary>
        /// Builds the inertia of a solid box from the chassis extents, then moves it by the
        /// parallel axis rule to the box centre plus the centre of mass offset.
        /// </summary>
        private void UpdateInertiaMatrix()
        {
            Vector3 dim0;
            Vector3 dim1;

            float mass = Body.Mass;
            car.Chassis.GetDims(out dim0, out dim1);
            Vector3 dim = dim1 - dim0;
            // For example mass 1200 and a 2 by 1 by 4 chassis give i0 = 1200 * (1 + 16) / 12 =
            // 1700.
            float i0 = (1.0f / 12.0f) * mass * (dim.Y * dim.Y + dim.Z * dim.Z);
            float i1 = (1.0f / 12.0f) * mass * (dim.X * dim.X + dim.Z * dim.Z);
            float i2 = (1.0f / 12.0f) * mass * (dim.X * dim.X + dim.Y * dim.Y);
            Matrix bodyInertia = Matrix.Identity;
            bodyInertia.M11 = i0;
            bodyInertia.M22 = i1;
            bodyInertia.M33 = i2;

            Vector3 extra = 0.5f * (dim1 + dim0);
            extra += centerOfMassOffset;

            bodyInertia.M11 += mass * (extra.Y * extra.Y + extra.Z * extra.Z);
            bodyInertia.M22 += mass * (extra.Z * extra.Z + extra.X * extra.X);
            bodyInertia.M33 += mass * (extra.X * extra.X + extra.Y * extra.Y);
            // Each off-diagonal pair gets the same product term, keeping the matrix symmetric.
            bodyInertia.M12 = bodyInertia.M21 -= mass * extra.X * extra.Y;
            bodyInertia.M23 = bodyInertia.M32 -= mass * extra.Y * extra.Z;
            bodyInertia.M31 = bodyInertia.M13 -= mass * extra.Z * extra.X;

            car.Chassis.Body.BodyInertia = bodyInertia;

            // Wheels are set up again since they depend on the new mass and inertia.
            car.SetupWheels();
        }

        public Matrix GetWheelWorldTranslation(int wheelIndex)
        {
            // Only indices 0 to 3 are handled; others return identity instead of failing.
            if (wheelIndex < 0 || wheelIndex > 3)
            {
                return Matrix.Identity;
            }
            
            var wheel = car.Wheels[wheelIndex];
            var axisAngle = -wheel.AxisAngle;
            var steerAngle = wheel.SteerAngle;

            // The hub drops along the local up axis by the visual height plus the unused
            // suspension travel.
            var hubMoved = wheel.Pos - (car.VisualHeight + (wheel.Travel - wheel.Displacement)) * wheel.LocalAxisUp;
            var carPosTrans = car.Chassis.Body.Position;

            // Spin, then steer turned half a circle, then hub offset, then the chassis orientation
            // and position, in that order.
            Matrix mat = (Matrix.CreateRotationZ(axisAngle) * Matrix.CreateRotationY(steerAngle + (float)System.Math.PI) * Matrix.CreateTranslation(hubMoved)) * car.Chassis.Body.Orientation * Matrix.CreateTranslation(carPosTrans);
            
            return mat;
        }
	    
	    public override void DebugRender(DrawHelper drawer)
        {
            base.DebugRender(drawer);

            DrawDriftingInfo(drawer);

	        for (var i = 0; i < car.Wheels.Count; ++i)
            {
                var wheel = car.Wheels[i];
                wheel.DebugRender(drawer);
            }
        }
        
        private void DrawDriftingInfo(DrawHelper drawer)
        {
        }
    }
}
