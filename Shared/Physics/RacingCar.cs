/*
 * Simulates an arcade-style racing car built on a rigid chassis body, an engine, a gearbox and
 * four wheels. Setters store the driver inputs: steering target, throttle, brake and handbrake.
 * PrePhysics slews the steering and hands the steer angle, brake and drive torque to the wheels.
 * AddExternalForces then applies state-dependent forces, the wheels' forces and any timed
 * back-to-track torque. PostPhysics turns the powered wheels' ground speed into engine revs,
 * updates the engine and gearbox, and reclassifies the car as Normal, InAir or Drifting.
 * AddExternalForces acts on whatever state UpdateState last set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Shared.Utils;

namespace Shared.Physics
{
    public class RacingCar
    {
        #region Public Nested Types

        /// <summary>
        /// Chosen by UpdateState: InAir once no wheel has been on the floor for 0.2 s, Drifting
        /// when the drift test passes at speed, and Normal otherwise. AddStateExternalForces picks
        /// the extra forces from it.
        /// </summary>
        public enum CarState
        {
            Normal,
            Drifting,
            InAir
        }
                
        /// <summary>
        /// Values are indices into the wheels list and into wheelDriftingForces. MaxWheels equals
        /// 4, the number of wheels SetupWheels creates, and sizes the per-wheel array.
        /// </summary>
        public enum WheelId
        {
            RearRight,
            FrontalRight,
            RearLeft,
            FrontalLeft,
            MaxWheels
        }

        #endregion
        
        #region Public Constants

        /// <summary>
        /// Compared with the absolute drifting factor, which is 1 minus the cosine of the angle
        /// between horizontal velocity and heading. 0.015 corresponds to a slip angle of roughly 10
        /// degrees (cos 10° ≈ 0.985).
        /// </summary>
        public const float MinDriftingFactorToConsiderDrifting = 0.015f;
        /// <summary>
        /// Yaw-rate limit used in PrePhysics: 2π rad/s, one full turn per second, clamped on the Y
        /// component only.
        /// </summary>
        public const float MaxAngularVelocity = 2 * MathHelper.Pi;
        
        #endregion
        
        #region Private Attributes

        float gravity;
        Chassis chassis;
        Engine engine;
        GearBox gearBox;
        List<Wheel> wheels;
        CarDesc vehicleDesc;
        float destSteering;
        /// <summary>
        /// Current steering value. PrePhysics moves it toward destSteering by at most SteerRate per
        /// second.
        /// </summary>
        float steering;
        float throttle;
        float brake;
        float handBrake;
        CarState state = CarState.Normal;
        /// <summary>
        /// Seconds since the last step with any wheel on the floor. It is reset to 0 as soon as one
        /// wheel touches.
        /// </summary>
        float timeWheelsInAir = 0.0f;
        /// <summary>
        /// Seconds both rear wheels have slid together. UpdateState uses it as an alternative drift
        /// trigger once it exceeds 0.1 s.
        /// </summary>
        float timeWheelsSliding = 0.0f;
        float driftingFactor = 0.0f;
        Vector3 angularDamping = Vector3.Zero;
        Vector3 driftForce = Vector3.Zero;
        /// <summary>
        /// Remaining seconds during which AddExternalForces keeps applying backToTrackTorque. It
        /// counts down by dt on each call.
        /// </summary>
        float timeToApplyBackToTrackTorque = 0.0f;
        Vector3 backToTrackTorque = Vector3.Zero;
        /// <summary>
        /// Scratch buffer reused on each drifting step, one entry per WheelId, filled by
        /// DivideDriftingForceForWheels.
        /// </summary>
        Vector3[] wheelDriftingForces = new Vector3[(int)WheelId.MaxWheels];

        #endregion
        
        #region Public Properties

        public float Gravity { get { return gravity; } }
        public Chassis Chassis { get { return chassis; } }
        public float VisualHeight { get; private set; }
        public Engine Engine { get { return engine; } }
        public GearBox GearBox { get { return gearBox; } }
        public List<Wheel> Wheels { get { return wheels; } }
        public float DestSteer { get { return destSteering; } set { destSteering = value; } }
        internal float CurrSteer { get { return steering; } }
        public float Throttle { get { return throttle; } set { throttle = value; } }
        public float Brake { get { return brake; } set { brake = value; } }
        public float HandBrake { get { return handBrake; } set { handBrake = value; } }
        public int NumWheelsOnFloor {
            get {
                var numWheelsOnFloor = 0;
                for (var i = 0; i < wheels.Count; ++i) {
                    if (wheels[i].OnFloor) {
                        ++numWheelsOnFloor;
                    }
                }

                return numWheelsOnFloor;
            }
        }
        public int NumWheelsSliding {
            get {
                var count = 0;
                for (var i = 0; i < wheels.Count; ++i) {
                    if (wheels[i].IsSliding) {
                        ++count;
                    }
                }

                return count;
            }
        }

        public float TimeToApplyBackToTrackForce { get { return timeToApplyBackToTrackTorque; } set { timeToApplyBackToTrackTorque = value; } }
        public Vector3 BackToTrackTorque { get { return backToTrackTorque; } set { backToTrackTorque = value; } }
        
        public Vector3 Position { get { return chassis.Body.Position; } }
        public Matrix Orientation { get { return chassis.Body.Orientation; } }
        public Vector3 Velocity { get { return chassis.Body.Velocity; } }
        public float Speed { get { return Velocity.Length(); } }
        /// <summary>
        /// The local X axis (Orientation.Right) is treated as forward here and in the drift code.
        /// This matches CalculateWheelsPositions, which spaces the front and rear wheels along X.
        /// </summary>
        public float LongitudinalSpeed {
            get {
                var forward = Orientation.Right;
                var longSpeed = Vector3.Dot(forward, Velocity);
                return longSpeed;
            }
        }
        /// <summary>
        /// Lateral speed is measured along local +Z (Orientation.Backward), the axis across which
        /// the wheels are spread.
        /// </summary>
        public float SideSpeed {
            get {
                var right = Orientation.Backward;
                var sideSpeed = Vector3.Dot(right, Velocity);
                return sideSpeed;
            }
        }

        public float SteerAngle { get; private set; }
        public CarState State { get { return state; } }
        public float DriftingFactor { get { return driftingFactor; } }
        public Vector3 AngularDamping { get { return angularDamping; } }
        public Vector3 DriftForce { get { return driftForce; } }

        // Utils Properties
        bool RWDrive { get { return vehicleDesc.RearWheelsDesc.PoweredWheel; } }
        /// <summary>
        /// Powered flags per axle. When both are true, PrePhysics halves the drive torque given to
        /// each wheel.
        /// </summary>
        bool FWDrive { get { return vehicleDesc.FrontalWheelsDesc.PoweredWheel; } }
        float SteerRate { get { return vehicleDesc.SteerRate; } }
        LinearCurve SteeringVsSpeed { get { return vehicleDesc.SteeringVsSpeed; } }
        float BrakeTorque { get { return vehicleDesc.BrakeTorque; } }
        float HandBrakeTorque { get { return vehicleDesc.HandBrakeTorque; } }
        
        #endregion

        #region Constructor

        /// <summary>
        /// The chassis, engine and gearbox are built before SetUpCar because it calls SetUp on the
        /// engine and gearbox, and SetupWheels reads the chassis mass and dimensions.
        /// </summary>
        public RacingCar(CarDesc vehicleDesc, float gravity) {
            chassis = new Chassis(this);
            engine = new Engine(vehicleDesc.EngineDesc, this);
            gearBox = new GearBox(vehicleDesc.GearBoxDesc, this);
            SetUpCar(vehicleDesc, gravity);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Can be called again to reconfigure. Null drift curves are filled in on the passed
        /// description itself, so the caller's object is modified. Existing wheel objects are kept
        /// and set up again.
        /// </summary>
        public void SetUpCar(CarDesc vehicleDesc, float gravity) {
            this.gravity = gravity;
            VisualHeight = vehicleDesc.VisualHeight;
            this.vehicleDesc = vehicleDesc;
            
            // provide default curves if not defined
            var defaultCarDesc = CarDesc.GetDefaultCarDesc();
            if (vehicleDesc.AngularVelDampingVsDriftingFactor == null) {
                vehicleDesc.AngularVelDampingVsDriftingFactor = 
                    defaultCarDesc.AngularVelDampingVsDriftingFactor;
            }
            if (vehicleDesc.DriftForceVsDriftingFactor == null) {
                vehicleDesc.DriftForceVsDriftingFactor =
                    defaultCarDesc.DriftForceVsDriftingFactor;
            }
            if (vehicleDesc.DriftForceVsVelocity == null) {
                vehicleDesc.DriftForceVsVelocity = 
                    defaultCarDesc.DriftForceVsVelocity;
            }

            engine.SetUp(vehicleDesc.EngineDesc);
            gearBox.SetUp(vehicleDesc.GearBoxDesc);
            SetupWheels();
        }

        public void SetupWheels() {
            if (chassis == null) {
                return;
            }
            
            var wheelAxisDir = Vector3.Up;

            // Wheel mass scales with chassis mass: mass 50 gives 1.5. Set the mass first; changing it
            // later leaves the wheel masses as they are until this runs again.
            var wheelMass = 0.03f * chassis.Body.Mass;
            
            Vector3 rrPos, rlPos, frPos, flPos;
            CalculateWheelsPositions(out rrPos, out rlPos, out frPos, out flPos);

            // Wheels are created only on the first call. Later calls reconfigure the same four
            // objects in place.
            if (wheels == null) {
                wheels = new List<Wheel>();
            }

            if (wheels.Count == 0) {
                wheels.Add(new Wheel());
                wheels.Add(new Wheel());
                wheels.Add(new Wheel());
                wheels.Add(new Wheel());
            }
            
            // The rear pair shares RearWheelsDesc and the frontal pair FrontalWheelsDesc. All four
            // get the same Up axis and the same mass.
            wheels[(int)WheelId.RearRight].Setup(this, rrPos, wheelAxisDir, 
                vehicleDesc.RearWheelsDesc, wheelMass);
            
            wheels[(int) WheelId.RearLeft].Setup(this, rlPos, wheelAxisDir, 
                vehicleDesc.RearWheelsDesc, wheelMass);
            
            wheels[(int) WheelId.FrontalRight].Setup(this, frPos, wheelAxisDir, 
                vehicleDesc.FrontalWheelsDesc, wheelMass);
            
            wheels[(int) WheelId.FrontalLeft].Setup(this, flPos, wheelAxisDir, 
                vehicleDesc.FrontalWheelsDesc, wheelMass);
        }

        /// <summary>
        /// Builds positions in the chassis's box. X starts at the box's minimum corner shifted by
        /// DistanceFromBackToRearWheels, and the front wheels sit DistanceBetweenWheels further
        /// along. Y starts at the rear wheel height, and the front wheels add the height
        /// difference. Example in Z: a box from -1 to 1 with lateral distance 0.2 leaves 1.6 of
        /// track, so the right wheels sit at -0.8 and the left wheels at 0.8.
        /// </summary>
        private void CalculateWheelsPositions(out Vector3 RRPos, 
                                              out Vector3 RLPos, 
                                              out Vector3 FRPos, 
                                              out Vector3 FLPos) {
            var rearDesc = vehicleDesc.RearWheelsDesc;
            var frontalDesc = vehicleDesc.FrontalWheelsDesc;
            
            Vector3 bottomFrontLeft, topBackRight;
            chassis.GetDims(out bottomFrontLeft, out topBackRight);

            // correct for distance between back and wheels in X axis
            bottomFrontLeft.X += vehicleDesc.DistanceFromBackToRearWheels;
            
            // Y
            bottomFrontLeft.Y += rearDesc.Height;
            var frontalWheelsHeightOffset = frontalDesc.Height - rearDesc.Height;
                
            // Z
            var lateralDistanceRearWheels = vehicleDesc.LateralDistanceRearWheels;
            var lateralDistanceFrontalWheels = vehicleDesc.LateralDistanceFrontalWheels;

            // width of car minus 2*distance from the side to the wheels
            var wheelTrackAvailableSpaceRear =
                topBackRight.Z - bottomFrontLeft.Z -
                2 * lateralDistanceRearWheels;
            var wheelTrackAvailableSpaceFrontal =
                topBackRight.Z - bottomFrontLeft.Z -
                2 * lateralDistanceFrontalWheels;


            RRPos = bottomFrontLeft +
                    new Vector3(0, 0, lateralDistanceRearWheels);
            RLPos = bottomFrontLeft +
                    new Vector3(0, 0, lateralDistanceRearWheels + wheelTrackAvailableSpaceRear);
            FRPos = bottomFrontLeft +
                    new Vector3(vehicleDesc.DistanceBetweenWheels, 
                        frontalWheelsHeightOffset,
                        lateralDistanceFrontalWheels);
            FLPos = bottomFrontLeft +
                    new Vector3(vehicleDesc.DistanceBetweenWheels,
                        frontalWheelsHeightOffset,
                        lateralDistanceFrontalWheels + wheelTrackAvailableSpaceFrontal);
        }

        public void EnableCar() {
            if (chassis != null) {
                chassis.EnableChassis();
            }
        }
        public void DisableCar() {
            if (chassis != null) {
                chassis.DisableChassis();
            }
        }
        
        /// <summary>
        /// Efficient way to increase/decrease friction by duplicating
        /// the needed forces on the chassis
        /// </summary>
        /// <param name="dt">Time interval used</param>
        public void AddExternalForces(float dt) {
            // The state step runs first because it clears the previous wheel drift forces and sets
            // the new ones before each wheel's AddForcesToCar uses them.
            AddStateExternalForces(dt);
            
            // apply forces on the car
            for (var i = 0; i < wheels.Count; ++i) {
                wheels[i].AddForcesToCar(dt);
            }
            
            // back-to-track external forces
            if (timeToApplyBackToTrackTorque > 0) {
                chassis.Body.AddWorldTorque(backToTrackTorque);
                timeToApplyBackToTrackTorque -= dt;
            }
        }
        /// <summary>
        /// Updates all the specific racing car processes just before physics update: 
        /// steering, throttle, lateral forces, etc..
        /// </summary>
        /// <param name="dt">Elapsed time in seconds</param>
        public void PrePhysics(float dt) {
            // Wheels update first, then the per-wheel load is set, before this step's steering,
            // brake and drive torques are written.
            for (var i = 0; i < wheels.Count; ++i) {
                wheels[i].Update(dt);
            }

            UpdateWeightTransfer();
            
            // adjust steering
            var steerVel = dt * SteerRate;
            // Steering slews toward the target. With SteerRate 2 and dt 0.016 it moves at most
            // 0.032 per step, so going from 0 to 1 takes about 31 steps (0.5 s).
            var deltaSteering = destSteering - steering;
            deltaSteering = MathHelper.Clamp(deltaSteering, -steerVel, steerVel);
            steering += deltaSteering;

            // setup steer angle
            var carSpeedKmh = MathUtils.ToKmh(Speed);
            // SteeringVsSpeed, looked up with the speed in km/h, scales the steering value into
            // the angle given to the frontal wheels.
            var steer = SteeringVsSpeed.GetValue(carSpeedKmh);
            SteerAngle = steer * steering;

            // calc front-rear brake force distribution
            foreach (var wheel in wheels) {
                // Every wheel gets the same foot-brake torque, stored negated. This also
                // overwrites the previous step's handbrake addition.
                wheel.BrakeTorque = -BrakeTorque * brake;
            }

            // if handbrake, add extra brake only to rear wheels
            if ((handBrake > 0) && (throttle <= 0)) {
                wheels[(int)WheelId.RearLeft].BrakeTorque += -HandBrakeTorque * handBrake;
                wheels[(int)WheelId.RearRight].BrakeTorque += -HandBrakeTorque * handBrake;
            }
            wheels[(int)WheelId.RearLeft].HandBrake = handBrake;
            wheels[(int)WheelId.RearRight].HandBrake = handBrake;

            // throttle
            var driveTorque = engine.DriveTorque * gearBox.TotalTorqueMultiplier;
            // The throttle's magnitude is used, so a negative throttle still yields a positive
            // torque before the gearbox multiplier. Example: drive torque 300, multiplier 10 and
            // throttle 0.5 give 1500 per powered wheel, or 750 each when both axles are powered.
            var wheelDriveTorque = Math.Abs(throttle) * driveTorque;
            if (FWDrive && RWDrive) {
                wheelDriveTorque *= 0.5f;
            }
            if (FWDrive) {
                wheels[(int)WheelId.FrontalRight].DriveTorque = wheelDriveTorque;
                wheels[(int)WheelId.FrontalLeft].DriveTorque = wheelDriveTorque;
            }
            if (RWDrive) {
                wheels[(int)WheelId.RearLeft].DriveTorque = wheelDriveTorque;
                wheels[(int)WheelId.RearRight].DriveTorque = wheelDriveTorque;
            }
            // Only the frontal wheels steer.
            wheels[(int)WheelId.FrontalRight].SteerAngle = SteerAngle;
            wheels[(int)WheelId.FrontalLeft].SteerAngle = SteerAngle;

            // clamp the angular velocity if it tends to a value higher than a certain value
            var angularVel = chassis.Body.AngularVelocity;
            angularVel.Y = MathHelper.Clamp(angularVel.Y, -MaxAngularVelocity, MaxAngularVelocity);
            chassis.Body.AngularVelocity = angularVel;
        }

        public void PostPhysics(float dt) {
            // remember we are applying the angular velocity to car on
            // X axis instead of Z! 
            
            // NOTE: only calculate the wheels on ground velocity that are really the
            // power wheels, calculating all wheels velocity is wrong
            var wheelsAngVelOnGroundVelocity = 0f;
            var numWheelsPowered = 0;
            if (vehicleDesc.RearWheelsDesc.PoweredWheel) {
                wheelsAngVelOnGroundVelocity += 
                    wheels[(int)WheelId.RearLeft].CalculateWheelAngularVelOnGroundVelocity();
                wheelsAngVelOnGroundVelocity += 
                    wheels[(int)WheelId.RearRight].CalculateWheelAngularVelOnGroundVelocity();
                numWheelsPowered += 2;
            }
            if (vehicleDesc.FrontalWheelsDesc.PoweredWheel) {
                wheelsAngVelOnGroundVelocity +=
                    wheels[(int)WheelId.FrontalLeft].CalculateWheelAngularVelOnGroundVelocity();
                wheelsAngVelOnGroundVelocity +=
                    wheels[(int)WheelId.FrontalRight].CalculateWheelAngularVelOnGroundVelocity();
                numWheelsPowered += 2;
            }

            // Average over the powered wheels only. For example, rear drive with wheel values 100
            // and 110 gives 105.
            wheelsAngVelOnGroundVelocity /= numWheelsPowered;
            var wheelRPMOnGround = MathUtils.ToRPM(wheelsAngVelOnGroundVelocity);
            // Wheel RPM times the gear multiplier gives the engine RPM. While a gear change is in
            // progress the engine is treated as disconnected, and its revs decay instead.
            var rpm = wheelRPMOnGround * gearBox.TotalTorqueMultiplier;

            // update all data based on previous integration performed by the physics engine module
            engine.Update(dt, !gearBox.ChangingGear, rpm);
            // The gearbox updates after the engine, so it sees this step's revs. The state
            // classification runs last.
            gearBox.Update(dt, engine);
            
            UpdateState(dt);
        }

        #endregion

        #region Utils Methods
        /// <summary>
        /// The load is split equally: each wheel supports a quarter of mass times gravity,
        /// regardless of acceleration or cornering. For example, 1000 × 9.8 / 4 = 2450.
        /// </summary>
        public void UpdateWeightTransfer() {
            // make the calcs that need to be executed once per frame and are common to all wheels
            foreach (var wheel in wheels) {
                wheel.WeightSupported = 1f/4f * chassis.Body.Mass * gravity;
            }
        }

        // decision state of the car
        public void UpdateState(float deltaTime) {
            // With every wheel off the floor, drifting stops immediately, but InAir is entered
            // only after 0.2 s, so short hops stay Normal. The rest of the method is skipped.
            if (NumWheelsOnFloor == 0)
            {
                driftingFactor = 0.0f;
                
                timeWheelsInAir += deltaTime;
                timeWheelsSliding = 0.0f;
                if (timeWheelsInAir >= 0.2f)
                {
                    state = CarState.InAir;
                }
                else
                {
                    state = CarState.Normal;
                }            

                // return to update the timeWheelsInAir only
                return;
            }

            // Any floor contact resets the air timer and leaves InAir at once.
            timeWheelsInAir = 0.0f;
            if (state == CarState.InAir)
            {
                state = CarState.Normal;
            }                

            driftingFactor = CalculateDriftingFactor();

            // once the timer is elapsed, the effects are applied over the car
            if (wheels[(int)WheelId.RearLeft].IsSliding && wheels[(int)WheelId.RearRight].IsSliding) {
                timeWheelsSliding += deltaTime;
            } else {
                timeWheelsSliding = 0;
            }

            // Horizontal speed squared. The threshold 25 below requires a horizontal speed of at
            // least 5.
            var vel2 = 
                Velocity.X * Velocity.X + 
                Velocity.Z * Velocity.Z;

            // The car is drifting if the slip threshold is exceeded or both rear wheels have slid
            // for more than 0.1 s, and only at or above that speed.
            if ((Math.Abs(driftingFactor) > MinDriftingFactorToConsiderDrifting || 
                timeWheelsSliding > 0.1f) && vel2 >= 25.0f) {
                state = CarState.Drifting;
            } else {
                timeWheelsSliding = 0;
                if (state == CarState.Drifting) {
                    // Leaving a drift scales all three angular velocity components by 0.1.
                    chassis.Body.AngularVelocity = 0.1f * chassis.Body.AngularVelocity;
                    state = CarState.Normal;
                }
            }
        }
        #endregion
        
        #region Applying State External Forces
        private void AddStateExternalForces(float dt) {
            // Cleared on every call, so a car leaving Drifting or InAir stops receiving the old
            // damping and wheel drift forces. Normal adds nothing.
            ClearExtraForces();
            switch (state) {
                case CarState.Normal:
                    break;
                case CarState.InAir:
                    AddInAirDamping();
                    break;
                case CarState.Drifting:
                    AddDriftingForces(dt);
                    break;
            }
        }

        private void ClearExtraForces() {
            angularDamping = Vector3.Zero;
            foreach (var wheel in wheels) {
                wheel.DriftingForce = Vector3.Zero;
            }
        }

        /// <summary>
        /// Impulse based angular damping
        /// </summary>
        private void AddInAirDamping() {
            var angularVel = chassis.Body.AngularVelocity;
            var angularVelX = angularVel.X;
            var angularVelY = angularVel.Y;
            var angularVelZ = angularVel.Z;

            // apply specific damping per axis (air is active)
            var upCorrectionImpulse = 
                new Vector3(-2*vehicleDesc.AirDamping * angularVelX, 
                            -vehicleDesc.AirDamping * angularVelY,
                            -2*vehicleDesc.AirDamping * angularVelZ);
            
            chassis.Body.ApplyWorldAngImpulse(upCorrectionImpulse);

            // also add a linear damping
            var linearVel = Velocity;
            // Horizontal drag grows with the square of speed: after the 0.1 scale, a velocity of
            // 20 along X gives -(2 × 2) = -4 per unit mass. The fixed -10 on Y adds an extra
            // downward pull, and everything is scaled by mass.
            linearVel.Y = 0;
            linearVel *= 0.1f;
            var inAirDampingForce = new Vector3(
                -linearVel.X * Math.Abs(linearVel.X) * 1, -10, 
                -linearVel.Z * Math.Abs(linearVel.Z) * 1);
            inAirDampingForce *= chassis.Body.Mass;
            chassis.Body.AddWorldForce(inAirDampingForce);
        }
        private void AddDriftingForces(float dt) {
            
            // angular damping
            angularDamping = CalculateAngularDampingWhenDrifting(dt);
            chassis.Body.ApplyBodyAngImpulse(angularDamping);

            // drifting force that pushes the vel. of car to orientation
            driftForce = CalculateDriftingDirectionForce(dt);
            DivideDriftingForceForWheels(driftForce, wheelDriftingForces);

            for (var i = 0; i < (int)WheelId.MaxWheels; ++i) {
                wheels[i].DriftingForce = wheelDriftingForces[i];
            }
        }
        #endregion

        #region Calc & Divide Drift Forces Methods

        private float CalculateDriftingFactor() {
            // ignore the state when reverse gear is enabled
            if (gearBox.CurrentGear == (int)GearId.Back || gearBox.CurrentGear == (int)GearId.None) {
                return 0;
            }

            // ignore the state when we are moving too slow
            const float minVelLengthSquare = 10.0f * 10.0f;
            const float minAngularVel = 0.5f;
            var vel = Velocity;
            vel.Y = 0;
            // The factor is skipped only when both conditions hold. Below a horizontal speed of
            // 10, a yaw rate of 0.5 or more still lets it be computed.
            if (vel.LengthSquared() < minVelLengthSquare &&
                Math.Abs(chassis.Body.AngularVelocity.Y) < minAngularVel) {
                return 0;
            }

            // calc the amount of drifting evaluating how much is different the 
            // velocity vector of the car and its orientation vector
            var orientationDir = Orientation.Right;
            orientationDir.Y = 0.0f;
            vel.Normalize();
            orientationDir.Normalize();
            var dot = Vector3.Dot(vel, orientationDir);
            
            // 1 minus the dot product of unit vectors: 0 when moving straight along the heading, 1
            // at 90 degrees, and 2 when moving backwards.
            var driftingFactor = 1-dot;

            // final car velocity vector times chassis right
            // if resulting Y is positive then car is drifting to left, else car is
            // drifting to right (flip the sign of drifting factor if so)
            var velCrossRight = Vector3.Cross(Velocity, Orientation.Right);
            var flip = velCrossRight.Y >= 0.0f ? 1.0f : -1.0f;
            driftingFactor *= flip;

            return driftingFactor;
        }
        /// <summary>
        /// Multiplies three factors: ac from the steering value, whose sign depends on the drift
        /// side; acbt, lowered by the larger of throttle and brake; and avd, read from the curve at
        /// |driftingFactor|. Example: drift 0.5, steering 0.5 and steering factor 0.4 give ac 0.8,
        /// and the impulse on Y is -0.8 × acbt × avd × yawRate / dt.
        /// </summary>
        private Vector3 CalculateAngularDampingWhenDrifting(float dt) {
            // factor that depends of steering (the current state of the steering, 
            // not the value currently applied by wheels)
            var ac = 1.0f;
            if (driftingFactor > 0) {
                ac -= steering * vehicleDesc.AngularDampingSteeringFactor;
            } else if (driftingFactor < 0) {
                ac += steering * vehicleDesc.AngularDampingSteeringFactor;
            }

            var maxThrottleBrake = Math.Max(throttle, brake);
            var acbt = 1.0f - maxThrottleBrake * vehicleDesc.AngularDampingThrottleFactor;

            // Angular damping in relation with the drifting factor and steering -> is a curve
            var avd = vehicleDesc.AngularVelDampingVsDriftingFactor.GetValue(Math.Abs(driftingFactor));

            // compensate possible big damping depending on dt
            var oneOnDt = 1.0f/dt;

            var totalAngularForce = ac * acbt * avd;
            var angularVelY = chassis.Body.AngularVelocity.Y;
            var angularDamping =
                new Vector3(0, -totalAngularForce * oneOnDt * angularVelY , 0);
            return angularDamping;
        }
        /// <summary>
        /// The magnitude is curve(|drift|) / dt × mass × curve(speed km/h) × (0.5 + 0.5 throttle -
        /// 0.5 brake). Full brake with no throttle makes the last factor 0, so no force is
        /// returned.
        /// </summary>
        private Vector3 CalculateDriftingDirectionForce(float dt) {
            // verify dividing by 0
            if (dt == 0) {
                return Vector3.Zero;
            }

            var vel = Velocity;
            vel.Y = 0;
            var velKmh = MathUtils.ToKmh(vel.Length());
            
            // get the total force to apply, whom quantity depends of the drifting factor
            var driftingFactorAbs = Math.Abs(driftingFactor);
            var totalForceValue = vehicleDesc.DriftForceVsDriftingFactor.GetValue(driftingFactorAbs);

            // compensate big forces depending of dt (so, depending on fps also).
            var oneOnDt = 1.0f/dt;

            var simulationPowerWheels = 0.5f + 0.5f * throttle - 0.5f * brake;
            var drivingCorrectionVelKmh = vehicleDesc.DriftForceVsVelocity.GetValue(velKmh);
            totalForceValue *= oneOnDt;
            totalForceValue *= chassis.Body.Mass;
            totalForceValue *= drivingCorrectionVelKmh;
            totalForceValue *= simulationPowerWheels;

            if (totalForceValue <= 0) {
                return Vector3.Zero;
            }
            
            // depending on current velocity and orientation, calc a direction to
            // move the car forward
            var orientationDir = Orientation.Right;
            orientationDir.Y = 0;
            orientationDir.Normalize();
            
            // At near-zero speed vel stays close to zero, so the normalized lerp result points
            // along the heading.
            if (velKmh > 0.00001f) {
                vel.Normalize();
            }

            // The blend weight toward the heading grows with drift: |drift| 0.2 gives 0.6, and 1
            // or more gives 1, which points the force fully along the heading.
            var lerpSteps = Math.Min(1.0f, 0.5f + 0.5f * Math.Abs(driftingFactor));
            var interpolatedDir = Vector3.Lerp(vel, orientationDir, lerpSteps);
            interpolatedDir.Normalize();

            var force = totalForceValue * interpolatedDir;
            return force;
        }
        /// <summary>
        /// The front share is 0.5 plus MaxFrontalWheelsDriftForceFactor scaled by how small the
        /// drift is. Each wheel of a pair gets half its pair's share, so the four wheel forces sum
        /// to force. Example: factor 0.3 and drift 0.4 give a front share of 0.68, which is 0.34
        /// per front wheel and 0.16 per rear wheel.
        /// </summary>
        private void DivideDriftingForceForWheels(Vector3 force, Vector3[] wheelForces) {
            // the rate to move force in axis forward is inversely proportional
            // to drifting factor (final value is the rate for frontal wheels)
            var t = 1 - Math.Min(1, Math.Abs(driftingFactor));
            var frontalWheelsForceFactor =
                0.5f + vehicleDesc.MaxFrontalWheelsDriftForceFactor * t;
            
            var frontalForce = frontalWheelsForceFactor * force;
            var rearForce = (1f - frontalWheelsForceFactor) * force;

            // Total forces of wheelForces should be equal to force
            for (var i = 0; i < (int)WheelId.MaxWheels; ++i) {
                if (IsFrontalWheel((WheelId)i)) {
                    wheelForces[i] = 0.5f * frontalForce;
                } else {
                    wheelForces[i] = 0.5f * rearForce;
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The front wheels' WheelId values are not adjacent (1 and 3), so both are compared
        /// explicitly.
        /// </summary>
        private bool IsFrontalWheel(WheelId wheel) {
            return wheel == WheelId.FrontalLeft || wheel == WheelId.FrontalRight;
        }
        #endregion
    }
}
