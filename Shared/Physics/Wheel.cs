using System;
using System.Linq;
using JigLibX.Physics;
using Segment = JigLibX.Geometry.Segment;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Geometry;
using Shared.Graphics;
using Shared.Utils;
using MathUtils = Shared.Utils.MathUtils;

namespace Shared.Physics
{
    /// <summary>
    /// One wheel of a RacingCar: casts a ray down the suspension axis each step, and when it hits
    /// ground applies spring, drive and side forces to the chassis at the contact point. Setup must
    /// run before any other member, since most of them read car.
    /// </summary>
    public class Wheel
    {
        RacingCar car;

        #region WheelIntersectionStuff
        float wheelRayCastFraction;
        CollisionSkin groundSkin;
        Vector3 groundPosition;
        Vector3 groundNormal;
        Segment wheelRay;
        WheelPred wheelRayCastPredicate;
        #endregion

        Vector3 pos;
        Vector3 axisUp;

        /// <summary>
        /// Each wheel assumes it carries a quarter of the chassis mass, so spring, damping and
        /// weightSupported are sized for four wheels.
        /// </summary>
        public void Setup(RacingCar car, Vector3 pos, Vector3 axisUp, WheelDesc desc, float wheelMass)
        {
            desc.CheckFunctionsHaveValidValues();

            this.car = car;
            this.pos = pos;
            this.axisUp = axisUp;
            
            // extract properties from descriptor
            radius = desc.Radius;
            travel = desc.SpringTravel;
            slipRatioCurve = desc.SlipRatioCurve;
            slipAngleCurve = desc.SlipAngleCurve;

            handBrakeGripReduction = desc.HandBrakeGripReduction;
            backwardsLateralPercentageForceLost = desc.BackwardsLateralForcePercentageLost;
            gripFactorWhenNotAccelerating = desc.MaxGripFactorWhenNotAccelerating;
            slipAngleFactorVsSpeed = desc.SlipAngleFactorVsSpeed;
            gripFactorVsTimeSinceDrift = desc.GripFactorVsTimeSinceFinishDrifting;

            float mass = car.Chassis.Body.Mass;
            float sprungMass = 0.25f * mass;

            // setup suspension based on descriptor
            spring = (sprungMass * car.Gravity) / (desc.SpringRestingFraction * desc.SpringTravel);
            // Critical damping for this spring and mass, 2*sqrt(k*m); the following scalings bring
            // it down to the descriptor's damping fraction.
            damping = 2.0f * (float)Math.Sqrt(spring * mass);

            damping *= 0.25f; // by trial and error found this satifies the desc damping fraction to be 1.0f, why??
            damping *= desc.SpringDampingFraction;




            // The wheel ray must skip the car's own collision skin, otherwise it would hit the
            // chassis it starts inside.
            wheelRayCastPredicate = new WheelPred(car.Chassis.Body.CollisionSkin);

            // do this last since it depends on many other properties
            inertia = 0.5f * wheelMass * radius * radius;
            
            // Supported weight is a quarter of the car's weight, e.g. 1200 kg * 9.81 gives about
            // 2943 N, and it scales both grip values.
            weightSupported = 0.25f * car.Chassis.Body.Mass * car.Gravity;

            // Reset overwrites per-step state, including weightSupported with the same
            // quarter-weight value.
            Reset();  
        }

        public float Spring { get { return spring; } }
        public float Travel { get { return travel; } }
        public float Inertia { get { return inertia; } }
        public float Radius { get { return radius; } }
        public float Damping { get { return damping; } }

        public float DriveTorque { get { return driveTorque; } set { driveTorque = value; } }
        public float BrakeTorque { get { return brakeTorque; } set { brakeTorque = value; } }
        public float TractionTorque { get { return tractionTorque; } }
        public float TotalTorque { get { return totalTorque; } }
        public float SlipRatio { get { return slipRatio; } }
        public float SlipAngle { get { return slipAngle; } }
        public float LongitudinalGrip { get { return longitudinalGrip; } }
        public float SideGrip { get { return sideGrip; } }
        public Vector2 GroundForceBeforeLimiting { get { return groundForceBeforeLimiting; } }
        public Vector2 GroundForce { get { return groundForce; } }
        public float WeightSupported { get { return weightSupported; } set { weightSupported = value; } }
        public float TimeSinceLastDrift { get { return timeSinceLastDrift; } }
        public float SteerAngle { get { return steerAngle; } set { steerAngle = value; } }
        public float AngVel { get { return angVel; } }
        public float UpSpeed { get { return upSpeed; } }
        public bool Lock { get { return locked; } set { locked = value; } }
        public float HandBrake { get { return handBrake; } set { handBrake = value; } }

        public Vector3 Pos { get { return pos; } }
        
        /// <summary>
        /// Wheels own position in the world. This is the suspension top point + dispacement + rayDown*radius, all without steer rotation
        /// </summary>
        public Vector3 WorldPos
        {
            get
            {
                Body carBody = car.Chassis.Body;
                Vector3 worldAxis = Vector3.Transform(axisUp, carBody.Orientation);
                // The offset uses the last ray-cast fraction scaled by travel only, so it follows
                // the most recent AddForcesToCar call.
                Vector3 wheelOrigin = carBody.Position + Vector3.Transform(pos, carBody.Orientation) - worldAxis * wheelRayCastFraction * travel;

                return wheelOrigin;
            }
        }


        /// <summary>
        /// The up dir (in the car body frame) that defines the body position of the top of the suspension.
        /// </summary>
        public Vector3 LocalAxisUp { get { return axisUp; } }

        

        public Vector3 GroundFwd { get { return groundFwd; } }
        public Vector3 GroundLeft { get { return groundLeft; } }

    

        public Vector3 WheelVelocity { get { return wheelVelocity; } }

        public Vector3 LastSpringForce { get { return lastSpringForce; } }
        public Vector3 LastSideForce { get { return lastSideForce; } }
        public Vector3 LastFwdForce { get { return lastFwdForce; } }

        public Vector3 DriftingForce { get { return driftingForce; } set { driftingForce = value; } }

        public float Displacement { get { return displacement; } }

        public float AxisAngle { get { return axisAngle; } }

        public bool OnFloor { get { return lastOnFloor; } }

        /// <summary>
        /// Sliding is only reported while touching the ground, because isSliding keeps its last
        /// value once the wheel leaves it.
        /// </summary>
        public bool IsSliding { get { return isSliding && lastOnFloor; } }

        public IPointsCurve SlipRatioCurve { get { return slipRatioCurve; } }
        public IPointsCurve SlipAngleCurve { get { return slipAngleCurve; } }

        Vector3 lastSpringForce = Vector3.Zero;
        Vector3 lastSideForce = Vector3.Zero;
        Vector3 lastFwdForce = Vector3.Zero;
        Vector3 driftingForce = Vector3.Zero;

        Vector3 wheelUp = Vector3.UnitY;
        Vector3 wheelLeft = Vector3.UnitZ;
        Vector3 wheelFwd = Vector3.UnitX;
        Vector3 groundFwd = Vector3.UnitX;
        Vector3 groundLeft = Vector3.UnitZ;
        Vector3 wheelVelocity = Vector3.Zero;
        

        /// <summary>
        /// Reset leaves timeSinceLastDrift and driftingForce as they are.
        /// </summary>
        public void Reset()
        {
            groundPosition = Vector3.Zero;
            groundNormal = Vector3.Zero;

            driveTorque = 0.0f;
            brakeTorque = 0.0f;
            tractionTorque = 0.0f;
            totalTorque = 0.0f;
            handBrake = 0.0f;
            longitudinalGrip = 0.0f;
            sideGrip = 0.0f;
            groundForceBeforeLimiting = Vector2.Zero;
            groundForce = Vector2.Zero;
            // car is still null when Reset runs before Setup, so weight falls back to zero.
            weightSupported = car != null ? 0.25f * car.Gravity * car.Chassis.Body.Mass : 0f;
            steerAngle = 0.0f;
            angVel = 0.0f;
            axisAngle = 0.0f;
            displacement = 0.0f;
            upSpeed = 0.0f;
            locked = false;
            lastDisplacement = 0.0f;
            lastOnFloor = false;

            lastSpringForce = Vector3.Zero;
            lastSideForce = Vector3.Zero;
            lastFwdForce = Vector3.Zero;

            wheelUp = Vector3.UnitY;
            wheelLeft = Vector3.UnitZ;
            wheelFwd = Vector3.UnitX;
            groundFwd = Vector3.UnitX;
            groundLeft = Vector3.UnitZ;
            wheelVelocity = Vector3.Zero;
            isSliding = false;
        }

        public void DebugRender(DrawHelper drawer)
        {
            Vector3 wheelCenter = WorldPos;
            
            float totalMass = car.Chassis.Body.Mass;
            float invMass = 1.0f / totalMass;

            Vector3 center = wheelCenter;
            Vector3 axis = wheelLeft;

            // front part and back part of wheel
            drawer.DrawCircle(center, axis, radius, 12, Color.White);
            Matrix rot = Matrix.CreateFromAxisAngle(axis, axisAngle);
            // draw steering fwd arrow
            drawer.DrawLine(center, center + radius*rot.Right, Color.White);
            drawer.DrawLine(center, center + radius*rot.Up, Color.White);
            drawer.DrawLine(center, center + radius*rot.Left, Color.White);
            drawer.DrawLine(center, center + radius*rot.Down, Color.White);

            

            // Draw normalized total force vector
            drawer.DrawArrow(wheelCenter, wheelCenter + invMass * (lastSideForce + lastFwdForce) , Color.Black, 0.2f);

            // Draw Drifting Vector
            if (driftingForce.LengthSquared() > 0.1f)
            {
                drawer.DrawArrow(wheelCenter, wheelCenter + invMass * driftingForce, Color.Yellow, 0.2f);
            }


            // Draw last contact
            if (lastOnFloor)
            {
                drawer.DrawPoint(groundPosition, 0.5f, Color.Brown);
            }

            // Draw velocity of wheel
            drawer.DrawArrow(wheelCenter, wheelCenter + wheelVelocity, Color.LightGreen, 0.2f);

            // This second arrow is drawn over the same segment as the green one.
            drawer.DrawArrow(wheelCenter, wheelCenter + wheelVelocity, Color.LightGray, 0.2f);
        }

        float lastDisplacement;
        bool lastOnFloor;

        /// <summary>
        /// Call once per physics step before Update: this computes totalTorque, which Update then
        /// turns into wheel spin.
        /// </summary>
        public void AddForcesToCar(float dt)
        {
            if (dt <= 0.0f)
                return;


            Body carBody = car.Chassis.Body;
            Vector3 worldAxis = Vector3.Transform(axisUp, carBody.Orientation);

            lastSpringForce = Vector3.Zero;
            lastSideForce = Vector3.Zero;
            lastFwdForce = Vector3.Zero;
            Matrix carOrientation = carBody.Orientation;
            Vector3 wheelOrigin = carBody.Position + Vector3.Transform(pos, carOrientation);
            // Kept so that CalculateSpringForce can derive the suspension speed from this step's
            // change.
            lastDisplacement = displacement;

            displacement = 0.0f;
            
            // calculate steering axis
            CalculateOrientationOfWheel(carBody, worldAxis);

            // The ray runs from the suspension top down through the full travel plus the tyre
            // radius, so a fraction of 1 means the wheel is hanging free.
            float rayLength = radius + travel;

            wheelRay = new Segment(wheelOrigin, -rayLength * worldAxis);

            CollisionSystem collision = PhysicsSystem.CurrentPhysicsSystem.CollisionSystem;


            lastOnFloor = collision.SegmentIntersect(out wheelRayCastFraction, out groundSkin, 
                                                 out groundPosition, out groundNormal, 
                                                 wheelRay, wheelRayCastPredicate);

            float tempFraction;
            Vector3 tempNormal;
            Vector3 tempPosition;
            Segment testRay;
            bool wheelRayTestIntersects;
            Vector3 velAtWheel;

            // An airborne wheel only gets the anti-flip push and skips all grip and drive work, so
            // its torque values stay from the last grounded step.
            if (!lastOnFloor)
            {
                // if at least two wheels are on floor, then do an inverted spring force in order
                // to counter the flipping of the car
                if (car.NumWheelsOnFloor >= 2)
                {

                    
                    // do another ray intersection between 
                    testRay = new Segment(wheelRay.GetEnd(), -Vector3.UnitY);
                    wheelRayTestIntersects = collision.SegmentIntersect(out tempFraction, out groundSkin,
                                             out tempPosition, out tempNormal,
                                             testRay, wheelRayCastPredicate);

                    if (!wheelRayTestIntersects)
                    {
                        tempFraction = 0.0f;
                    }

                    velAtWheel = carBody.GetVelocity(Vector3.Transform(pos, carOrientation));
                    lastSpringForce = CalculateInverseSpringForce(worldAxis, tempFraction, velAtWheel);


                    // apply forces at the radius of the wheel
                    carBody.AddWorldForce(lastSpringForce, wheelRay.GetEnd());
                }
                return;

            }

            // small hack: if the ground normal doesnt have enough dir magnitude we set it to UnitY
            if (groundNormal.LengthSquared() < 1.0E-4f)
                groundNormal = Vector3.Up;

            // Ground frame: left is perpendicular to the normal and the steered forward, and fwd
            // is rebuilt so that fwd, left and normal are orthogonal.
            groundLeft = Vector3.Cross(groundNormal, wheelFwd);
            groundLeft.Normalize();
            groundFwd = Vector3.Cross( groundLeft, groundNormal );

            // Velocity of the suspension mount point, body velocity plus angular velocity crossed
            // with the world offset.
            wheelVelocity = carBody.Velocity +
                            Vector3.Cross(carBody.AngularVelocity, Vector3.Transform(pos, carBody.Orientation));
        
   
            lastSpringForce = CalculateSpringForce(worldAxis, rayLength, dt);
            

            // sum forces
            Vector3 totalForceRestrained = Vector3.Zero;
            totalForceRestrained += lastSpringForce;

            // calculate longitudinal and sideways grip coefs
            longitudinalGrip = CalcForwardFriction(dt);
            sideGrip = CalcSideFriction(dt);

            // if the wheel is yet spinning, but we are inverting the direction of the movement
            // then we block the wheel
            if (angVel > 0.0f && brakeTorque > 0.0f ||
                angVel < 0 && brakeTorque < 0.0f)
            {
                brakeTorque = -brakeTorque;
            }

            // calculate Motor driving forces
            groundForceBeforeLimiting.Y = CalcDriveForce(carBody, dt); // forward part
            groundForceBeforeLimiting.X = CalcSideForce(carBody, dt); // lateral part


            // Limit forces acting on surface (to prevent wheel sliding)
            groundForce = LimitDriveForce(groundForceBeforeLimiting, longitudinalGrip, sideGrip);

            // Drifting reductoion of grip
            if (isSliding)
            {
                // -1 marks an active drift, and CalcSideFriction skips the recovery curve while
                // the value is negative.
                timeSinceLastDrift = -1.0f;
            }
            else
            {
                // The step after a drift ends starts counting from -1+dt, clamped to 0, so
                // recovery time starts at zero.
                timeSinceLastDrift = Math.Max(timeSinceLastDrift + dt, 0); // we start counting time since drift, so that in snow or mud you loose drive more quickly
            }



            // apply allowable drive forces
            lastFwdForce = groundFwd * groundForce.Y;
            lastSideForce = groundLeft * groundForce.X;

            // accelerate wheel - dampen wheel if spinning too fast ( without wheel hitting ground in these cases)
            totalTorque = driveTorque + brakeTorque + tractionTorque;

            // Torque that would stop the current spin within a single step.
            float stoppingTorque = angVel * inertia / dt;

            // this is where we clip the brake torque is it is overbraking (blocking the wheel before it is time to)
            if (Math.Abs(brakeTorque) > Math.Abs(stoppingTorque))
            {
                totalTorque = 0.0f;
                angVel = 0.0f;
            }

            // apply forces to car chassis
            totalForceRestrained += lastFwdForce;
            totalForceRestrained += lastSideForce;
            

            totalForceRestrained += driftingForce;


            // The force is applied at a point raised by the compressed travel instead of at the
            // ray hit point.
            groundPosition.Y -= wheelRayCastFraction * travel;

            carBody.AddWorldForce(totalForceRestrained, groundPosition);
        }

       


        public void Update(float dt)
        {
            if (dt <= 0.0f)
                return;

            // A locked wheel drops all spin and torque for this step, and its orientation angle
            // freezes.
            if (locked)
            {
                // this is a hack so that the if the wheel is locked,
                // then it percieves no angular velocity
                // BUT, wait for the tyres real angular velocity to catch up with the
                // the ground velocity
                angVel = 0.0f;
                totalTorque = 0;
                return;
            }

            angVel += totalTorque * dt / inertia;
            // Caps the spin to ±200 rad/s so that a large torque on a wheel off the ground cannot
            // make it run away.
            angVel = MathHelper.Clamp(angVel, -200, +200);
            totalTorque = 0.0f;

            // Update the wheels orientation, used to render it
            axisAngle += dt * angVel;
            axisAngle = MathUtils.ClampAngleToPositive(axisAngle);
        }
        
        private void CalculateOrientationOfWheel(Body carBody, Vector3 worldAxis)
        {
            // update wheel rotation axis
            Matrix rot = Matrix.CreateFromAxisAngle(worldAxis, steerAngle);
            wheelFwd = Vector3.Transform(carBody.Orientation.Right, rot);
            wheelUp = worldAxis;
            wheelLeft = Vector3.Cross(wheelUp, wheelFwd);
            wheelLeft.Normalize();

            // Rebuilt from fwd and left so that the wheel frame stays orthogonal after steering.
            wheelUp = Vector3.Cross(wheelFwd, wheelLeft);
        }

        /// <summary>
        /// This method can only represent the minimal of what a real world spring would do, but that is usually enough, excpet when we want the car to flip over...
        /// </summary>
        /// <param name="worldAxis"></param>
        /// <param name="rayLength"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private Vector3 CalculateSpringForce(Vector3 worldAxis, float rayLength, float dt)
        {
            // spring
            displacement = rayLength * (1.0f - wheelRayCastFraction);
            // Compression is kept within the spring travel; contact that falls inside the tyre
            // radius alone gives zero.
            displacement = MathHelper.Clamp(displacement, 0.0f, travel);

            // simple linear spring
            float springForce = displacement * spring;
            // The spring force fades as the ground tilts away from the suspension axis.
            springForce *= Vector3.Dot(groundNormal, worldAxis);

            // upSpeed is the wheel up velocity in local space
            float dampingForce = upSpeed * damping;
            // The result is clamped at zero so the suspension only pushes, never pulls the car
            // down to the ground.
            float totalForce = Math.Max(springForce + dampingForce, 0);
            Vector3 returnForce = totalForce * worldAxis;

            // uspeed is the value that we feed back into the dampingforce for next iteration
            upSpeed = (displacement - lastDisplacement) / dt;

            return returnForce;
        }

        /// <summary>
        /// This method is used in cases the side of car sides had contact with the ground, and we want to flip it back
        /// </summary>
        /// <param name="worldAxis"></param>
        /// <param name="distToGround"></param>
        /// <param name="velAtWheel"></param>
        /// <returns></returns>
        private Vector3 CalculateInverseSpringForce(Vector3 worldAxis, float distToGround, Vector3 velAtWheel)
        {
            // Scales with the wheel's vertical speed as well as half the gap under the wheel, and
            // is clamped so that it never pulls.
            float inverseDisplacement = 0.1f * velAtWheel.Y;
            float constantDisplacement = 0.5f * distToGround;

            // simple linear spring
            float springForce = (inverseDisplacement + constantDisplacement) * spring;
            springForce = Math.Max(0, springForce);
            
            springForce *= Vector3.Dot(Vector3.UnitY, worldAxis);

            if (springForce < 0) springForce = 0;


            // Points down the suspension axis, pushing a raised wheel back toward the ground.
            Vector3 returnForce = - springForce * worldAxis;

            return returnForce;
        }

        /// <summary>
        /// This is called G*W
        /// </summary>
        private float CalcForwardFriction(float dt)
        {
            // calculate the ideal rolling speed
            float rollingSpeed = Vector3.Dot(groundFwd, wheelVelocity);

            // calcualte the different between the actual spped of the spinning wheel
            float absRollingSpeed = Math.Abs(rollingSpeed);
            // The divisor is kept at 1 or more so the slip ratio stays bounded near standstill.
            if (absRollingSpeed < 1f)
                absRollingSpeed = 1f;

            // For example a rim speed of 12 m/s against a ground speed of 10 m/s gives a slip
            // ratio of 0.2.
            slipRatio = (angVel * radius - rollingSpeed) / absRollingSpeed;

            float grip = slipRatioCurve.GetValue(slipRatio);

            // if the angular velocity is negative (moving backwards) and brake torque is active, then
            // we are braking and we dont want to loose grip
            if (slipRatio < 0 && brakeTorque < 0.0f)
                grip *= 2;

            grip *= weightSupported;

            return grip;
        }

        

        /// <summary>
        /// The slip angle is the angle between the lateral speed and the contact patch direction.
        /// Tires can handle up to a combined 7% sliding at a time.
        /// Use SAE J670 for this corresponds to a slip angle of 19 degrees, which gives close to 7% slip according to our experiments
        /// 
        /// Improved gaming model of slip angle: Coefficient curve is created with a few samples, 
        /// (0 deg, 0%),(2,0%),(3.5,50%),(6,80%),(8,90%),(10,98%),(12,100%),(15,110%),(30,0%)
        /// The: 110% value counters balance overdrive that changes to understeer
        /// 
        /// Play with the sliding curve in order to make a good approximation
        /// </summary>
        private float CalcSideFriction(float dt)
        {
                        
            // calculate how the angle between the moving direction of the wheel and the fwddir
            Vector3 fwdSpeed = wheelVelocity;
            // A wheel at rest has no direction of movement and so no slip: it counts as moving
            // straight ahead. The clamp keeps rounding from taking Acos past 1.
            if (fwdSpeed.LengthSquared() > 0.0f)
                fwdSpeed.Normalize();
            else
                fwdSpeed = groundFwd;

            float cos = MathHelper.Clamp(Vector3.Dot(fwdSpeed, groundFwd), -1.0f, 1.0f);
            // The slip angle is unsigned, from 0 to pi, so curve samples cover left and right slip
            // alike.
            slipAngle = (float)Math.Acos(cos);

            // here we get the grip value for this slip angle
            float grip = slipAngleCurve.GetValue(slipAngle);


            // if the car is not accelerating or stopping the wheel its grip diminishes, right now a 20% reduction is
            // the curve factor equivalent
            float linearFactor = Math.Max(0, 1 - Math.Abs(car.Brake + car.Throttle));
            float notAccelerateFactor = (linearFactor * (gripFactorWhenNotAccelerating)) + ((1 - linearFactor) * 1.0f);
            grip *= notAccelerateFactor;

            

            // reduction of grip according to speed of the car
            float currentSpeed = Vector3.Dot(groundFwd, wheelVelocity);
            float absSpeed = Math.Abs(currentSpeed);
            float absSpeedInKilometer = MathUtils.ToKmh(absSpeed);
            float factor = slipAngleFactorVsSpeed.GetValue(absSpeedInKilometer);

            grip *= factor;

            // dampen when hand breaking, this is used in rallying/drifting games
            float handBrakeDampening = 1.0f - handBrake * handBrakeGripReduction;
            // The clamp keeps a large reduction from turning grip negative.
            handBrakeDampening = MathHelper.Clamp(handBrakeDampening, 0, 1);
            grip *= handBrakeDampening;


            // Drifting reductoion of grip
            if (timeSinceLastDrift >= 0)
            {
                float gripFactor = gripFactorVsTimeSinceDrift.GetValue(timeSinceLastDrift);
                grip *= gripFactor;
            }


            // return the grip factor with which to multiply the forward vector that goes agains the direction of tyre movement
            return grip * weightSupported;
        }

        /// <summary>
        /// Calculates and return the drive force in Newtons
        /// </summary>
        /// <returns></returns>
        public float CalcDriveForce(Body carBody, float dt)
        {
            // this is torque at the wheel derived from the engine ( forward and backwards)
            // get the scalar forward speed of wheel, read from current velocity
            float rollingSpeed = Vector3.Dot(groundFwd, wheelVelocity);

            // however, the wheel ( by itself ) might also independently be spinning at some
            // other rate than this, this is stored we the inertia values of the wheel
            // so here we compare wheel's current rolling speed, and where it will naturally be
            // according to its angular velocity, the car wheel will accelerate to the desired velocity,
            // a damping the velocity is also applied
            float equivalentAngVel = rollingSpeed / radius;
            float angVelDiff = angVel - equivalentAngVel;

            // The force is what would match the wheel spin to ground speed within one step;
            // LimitDriveForce caps it afterwards.
            float angAccel = angVelDiff / dt;

            tractionTorque = -angAccel * inertia;

            float forwardForce = -tractionTorque / radius;

            return forwardForce;

        }

        /// <summary>
        /// Calcs the lateral force to apply on a tyre to simulate the tyre rolling in circles
        /// </summary>
        /// <param name="carBody"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public float CalcSideForce(Body carBody, float dt)
        {
            float lateralVel = Vector3.Dot(groundLeft, wheelVelocity);

            // mass of the tyre
            float massOfTyre = weightSupported / car.Gravity;

            // assume that lateral velocity is curWheelVel
            float lateralFriction = -lateralVel * massOfTyre / dt;

            return lateralFriction;
        }


        /// <summary>
        /// used the Cicular Sliding method from:
        /// 
        /// Making Cars Drive: Car Handling Physics and Simulation
        /// http://www.gamasutra.com/view/feature/131516/making_cars_drive_car_handling_.php?page=2
        /// 
        /// </summary>
        /// <param name="force"></param>
        /// <param name="YFriction"></param>
        /// <param name="XFriction"></param>
        /// <returns></returns>
        public Vector2 LimitDriveForce(Vector2 force, float YFriction, float XFriction)
        {
            float forceLength = force.Length();

            // Below this the direction is undefined and the force is returned unchanged, without
            // updating isSliding.
            if (forceLength < 0.00001f)
                return force;

            // We calculate the direction of the force ( normalized respect of either coefficient )
            float normYForceCoef = force.Y / forceLength;
            float normXForceCoef = force.X / forceLength;

            // here we calculate friction in the force direction
            float maximumForce = XFriction * YFriction / 
                (float)Math.Sqrt(YFriction * YFriction * normXForceCoef * normXForceCoef +
                                 XFriction*XFriction*normYForceCoef*normYForceCoef);

            // finally we return the maximum force if the force exceeds it, or the original force if
            // it is below the maximum allowable value
            Vector2 limitedForce = force;

            if (forceLength > maximumForce)
            {
                isSliding = true;
                // The force is scaled down along its own direction so that it lands on the
                // ellipse.
                limitedForce = maximumForce / forceLength * force;
                return limitedForce;
            }

            isSliding = false;
            return limitedForce;
        }

        /// <summary>
        /// </summary>
        /// <param name="latForce"></param>
        /// <returns></returns>
        public Vector3 LimitBackwardsSideForce(Vector3 latForce)
        {
            Vector3 rightform = car.Orientation.Right;
            float latComponent = Vector3.Dot(latForce, rightform);

            if (latComponent < 0)
            {
                latComponent *= backwardsLateralPercentageForceLost;

                // put latform back into lateral vector
                latForce -= latComponent * rightform;
            }

            return latForce;
        }


        /// <summary>
        /// Calculates the angular velocity this wheel should have if it is rolling on the ground,
        /// if the wheel is being blocked by some other means we can check here what should be the fair representation
        /// of its rotating velocity
        /// </summary>
        /// <returns></returns>
        public float CalculateWheelAngularVelOnGroundVelocity()
        {
            float rollingSpeed = Vector3.Dot(groundFwd, wheelVelocity);

            float wheelAngularVel = rollingSpeed / radius;

            return wheelAngularVel;
        }


        
        #region Variables

        

        // Desc properties
        float spring;
		float travel;
        float inertia;
        float radius;
        float damping;
        float handBrakeGripReduction;

        IPointsCurve slipRatioCurve;
        IPointsCurve slipAngleCurve;


        // if the car is going backwards, we reduce the lateral force, to avoid spinning
        float backwardsLateralPercentageForceLost;

        // Reduciton in grip when the car is not accelerating ( it doesnt have to decelerate )
        float gripFactorWhenNotAccelerating;

        // modifier of sideway force according to speed
        IPointsCurve slipAngleFactorVsSpeed;
        IPointsCurve gripFactorVsTimeSinceDrift;

        

		/// Internal Properties

        // Appplied forces
		float driveTorque;		
		float brakeTorque;			
		float tractionTorque;		
		float totalTorque;			
        float handBrake;

        float slipRatio;            // the percentage of movement the wheel is losing agains the surface of contact
        float slipAngle;            // the angle in radians of the relation between the velocity and the front dir of a tyre

        float longitudinalGrip;     // the calculated grip factor that is multiplied with the normal force of the wheel vs the surface (to obtain grip in newtons)
        float sideGrip;

        // forces applied at this wheel
        Vector2 groundForceBeforeLimiting;
        Vector2 groundForce;

        // weight supported
        float weightSupported;


        float timeSinceLastDrift;  // measures how long elapsed from last time the car was drifting


        // updated properties
        float steerAngle;		
		float angVel;			
		float axisAngle;		
		float displacement;		
		float upSpeed;			
		bool  locked;
        bool isSliding;

        #endregion

    }

    class WheelPred : CollisionSkinPredicate1
    {

        CollisionSkin skin;

        public WheelPred(CollisionSkin carSkin)
        {
            this.skin = carSkin;
        }

        public override bool ConsiderSkin(CollisionSkin skin)
        {
            // Skins are compared by ID, so only the car's own skin is skipped.
            return !(skin.ID == this.skin.ID);
        }
    }
}
