/*
 * Holds one car's tuning data: chassis size and mass, steering, brakes, wheel placement, drift
 * behaviour, and the engine and gearbox descriptors. Each setting is a public property, with
 * Description and Category attributes that label and group it for designer tools such as a
 * property grid. GetDefaultCarDesc builds a complete instance in a fixed order. It first creates
 * the grip and steering curves, then two WheelDesc objects that use those curves, then gets the
 * engine and gearbox from their own factory methods, and finally copies everything into a new
 * CarDesc.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using Shared.Utils;

namespace Shared.Physics
{
    /// <summary>
    /// No property checks its value, so the ranges given in the descriptions are kept only by
    /// whatever code fills the object in.
    /// </summary>
    public class CarDesc
    {
        #region BasicInfo
        [Description("The dimensions of the chassis of the car")]
        [Category("Size and Mass")]
        public Vector3 ChassisDim     { get; set; }

        [Category("Size and Mass")]
        [Description("The height of the visual object from the ground. It'll be near 0 in sport cars")]
        public float VisualHeight { get; set;}

        [Description("The total mass of the car")]
        [Category("Size and Mass")]
        public float Mass               { get; set; }

        [Description("The offset to apply to the Center of Mass")]
        [Category("Size and Mass")]
        public Vector3 CoMOffset        { get; set; }

        [Category("Size and Mass")]
        [Description("The damping on the angular velocity of the car when in the air")]
        public float AirDamping { get; set; }
        #endregion

        #region Steering
        /// <summary>
        /// The x axis is longitudinal speed and the y axis is the largest steering angle allowed at
        /// that speed, in radians, as the default curve is built with MathHelper.ToRadians.
        /// </summary>
        [Category("Steering")]
        [Description("The curve that determines the maximum steering at any given speed")]
        public LinearCurve SteeringVsSpeed      { get; set; }

        [Category("Steering")]
        [Description("The rate at which the car can change it's steering value. A high value will mean that it will steer immediately")]
        public float SteerRate                  { get; set; }
        #endregion


        #region Brake
        [Category("Brake")]
        [Description("The torque applied to all the wheels when braking")]
        public float BrakeTorque                { get; set; }

        /// <summary>
        /// This works together with WheelDesc.HandBrakeGripReduction, which sets how much grip each
        /// axle loses while the hand brake is on.
        /// </summary>
        [Description("The torque applied to the back wheels when hand braking")]
        [Category("Brake")]
        public float HandBrakeTorque             { get; set; }
        #endregion


        #region WheelsDistances
        /// <summary>
        /// This value and DistanceBetweenWheels are added together to place the front axle. With
        /// the defaults, 0.9 + 2.95 = 3.85, which is less than the 5.0 in ChassisDim.X.
        /// </summary>
        [Category("Wheels")]
        [Description("The distance from the back of the car (chassis) to the back wheels. This determines the position of the rear wheels")]
        public float DistanceFromBackToRearWheels     { get; set; }

        [Description("The distance between the frontal and rear wheels. This determines the position of the frontal wheels using the previous value too")]
        [Category("Wheels")]
        public float DistanceBetweenWheels            { get; set; }
        

        [Description("The lateral distance between the frontal wheels and the end of the car")]
        [Category("Wheels")]
        public float LateralDistanceFrontalWheels     { get; set; }

        [Description("The lateral distance between the rear wheels and the end of the car")]
        [Category("Wheels")]
        public float LateralDistanceRearWheels        { get; set; }
        #endregion

        #region WheelsDescriptor
        [Category("Wheels")]
        [Description("This is the descriptor for the (two) frontal wheels")]
        public WheelDesc FrontalWheelsDesc { get; set; }

        [Description("This is the descriptor for the (two) rear wheels")]
        [Category("Wheels")]
        public WheelDesc RearWheelsDesc { get; set; }
        #endregion

        #region DriftingVars
        /// <summary>
        /// Under the stated formula, a car sliding straight along its heading has factor 0, a 60°
        /// drift gives 1 - 0.5 = 0.5, and a 90° drift gives 1.
        /// </summary>
        [Description("The damping of the angular velocity vs the drifting factor (1 - cos of drifting angle)")]
        [Category("Drifting")]
        public LinearCurve AngularVelDampingVsDriftingFactor    { get; set; }

        [Category("Drifting")]
        [Description("How much does the steering affect the angular damping")]
        public float AngularDampingSteeringFactor { get; set; }

        [Description("How much does the throttle/brake affect the angular damping")]
        [Category("Drifting")]
        public float AngularDampingThrottleFactor { get; set; }

        [Description("The drift force used to maintain the drift vs the drifting factor")]
        [Category("Drifting")]
        public LinearCurve DriftForceVsDriftingFactor { get; set; }

        [Category("Drifting")]
        [Description("This curve defines how the drift force gets affected on velocity")]
        public LinearCurve DriftForceVsVelocity { get; set; }

        /// <summary>
        /// The default car uses 0.35, which lies inside the stated range.
        /// </summary>
        [Description("The maximum frontal wheels factor for the drift force. In the range [0..0.5]")]
        [Category("Drifting")]
        public float MaxFrontalWheelsDriftForceFactor { get; set; }
        #endregion


        #region Engine
        [Category("Engine")]
        [Description("Engine descriptor")]
        public EngineDesc EngineDesc { get; set; }

        [Category("GearBox")]
        [Description("The gear box descriptor")]
        public GearBoxDesc GearBoxDesc { get; set; }
        #endregion

        #region MakeDefaultCar
        /// <summary>
        /// Each call builds new curves, new WheelDesc objects and a new CarDesc, so the caller can
        /// change the returned settings.
        /// </summary>
        public static CarDesc GetDefaultCarDesc()
        {
            // can be adjusted to get some better responsive steering
            // x = slip ratio where: (-1 = 100% slip rotation left wheels free, 0 = no sliping), 1 = 100% slip rotation right wheels free
            // y = longitudinal force coefficient (how much the force cause the car moves forward / backwards).
            LinearCurve slipRatioCurve = new LinearCurve(-1, 1, 0, 10);
            // The points mirror each other around 0. The curve gives 4.0 at no slip, rises to 6.0
            // for slip between ±0.1 and ±0.25, and falls to 3.0 at ±0.75. No point is added at ±1.
            slipRatioCurve.AddPoint(new Vector2(-0.75f, 3.0f));
            slipRatioCurve.AddPoint(new Vector2(-0.25f, 6.0f));
            slipRatioCurve.AddPoint(new Vector2(-0.1f, 6.0f));
            slipRatioCurve.AddPoint(new Vector2(0.0f, 4.0f));
            slipRatioCurve.AddPoint(new Vector2(0.1f, 6.0f));
            slipRatioCurve.AddPoint(new Vector2(0.25f, 6.0f));
            slipRatioCurve.AddPoint(new Vector2(0.75f, 3.0f));

            // x = slip angle from -90 to +90. It represents the angle between the direction in which the wheels are
            // actually moving, and the direction in which we want them to move.
            // y = latitude force coefficient (how much force generate to correct the slip angle). Actually in radians instead of
            // degrees (it'll get optimized this way later)
            LinearCurve slipAngleCurve = new LinearCurve(-MathHelper.PiOver2, MathHelper.PiOver2, 0, 10);

            // The x values are in radians: 3° is about 0.052 rad, 12° about 0.209 rad and 75°
            // about 1.309 rad. The curve is symmetric, with 2.0 at zero slip, a peak of 3.0 at
            // ±3°, 2.8 at ±12° and 1.5 at ±75°.
            slipAngleCurve.AddPoint(new Vector2(MathHelper.ToRadians(-75.0f), 1.5f));
            slipAngleCurve.AddPoint(new Vector2(MathHelper.ToRadians(-12.0f), 2.8f));
            slipAngleCurve.AddPoint(new Vector2(MathHelper.ToRadians(-3.0f), 3.0f));
            slipAngleCurve.AddPoint(new Vector2(0.0f, 2.0f));
            slipAngleCurve.AddPoint(new Vector2(MathHelper.ToRadians(3.0f), 3.0f));
            slipAngleCurve.AddPoint(new Vector2(MathHelper.ToRadians(12.0f), 2.8f));
            slipAngleCurve.AddPoint(new Vector2(MathHelper.ToRadians(75.0f), 1.5f));

            // This curve has the same x points as slipAngleCurve, but every y value is lower, for
            // example 2.6 instead of 3.0 at ±3°. Below it becomes the rear wheels' SlipAngleCurve,
            // while the front wheels keep slipAngleCurve.
            LinearCurve slipAngleCurveWhenNotAccelerating = new LinearCurve(-MathHelper.PiOver2, MathHelper.PiOver2, 0, 10);

            slipAngleCurveWhenNotAccelerating.AddPoint(new Vector2(MathHelper.ToRadians(-75.0f), 1.3f));
            slipAngleCurveWhenNotAccelerating.AddPoint(new Vector2(MathHelper.ToRadians(-12.0f), 2.4f));
            slipAngleCurveWhenNotAccelerating.AddPoint(new Vector2(MathHelper.ToRadians(-3.0f), 2.6f));
            slipAngleCurveWhenNotAccelerating.AddPoint(new Vector2(0.0f, 1.9f));
            slipAngleCurveWhenNotAccelerating.AddPoint(new Vector2(MathHelper.ToRadians(3.0f), 2.6f));
            slipAngleCurveWhenNotAccelerating.AddPoint(new Vector2(MathHelper.ToRadians(12.0f), 2.4f));
            slipAngleCurveWhenNotAccelerating.AddPoint(new Vector2(MathHelper.ToRadians(75.0f), 1.3f));

            LinearCurve slipAngleFactorVsSpeed = new LinearCurve(0.0f, 150f, 0.0f, 2.0f);
            // Both ends are 1.0, so the factor is the same at speed 0 and at speed 150.
            slipAngleFactorVsSpeed.AddPoint(new Vector2(0.0f, 1.0f));
            slipAngleFactorVsSpeed.AddPoint(new Vector2(150.0f, 1.0f));
            
            LinearCurve gripFactorVsTimeSinceFinishDrifting = new LinearCurve(0.0f, 2.0f, 0.0f, 10.0f);

            gripFactorVsTimeSinceFinishDrifting.AddPoint(new Vector2(0.0f, 0.0f));
            gripFactorVsTimeSinceFinishDrifting.AddPoint(new Vector2(1.0f, 0.0f));
            gripFactorVsTimeSinceFinishDrifting.AddPoint(new Vector2(2.0f, 0.0f));

            LinearCurve angularDampingVsDriftingFactor = new LinearCurve(0.0f, 2.0f, 0.0f, 2.0f);
            gripFactorVsTimeSinceFinishDrifting.AddPoint(new Vector2(0.0f, 0.0f));
            gripFactorVsTimeSinceFinishDrifting.AddPoint(new Vector2(1.0f, 0.0f));
            gripFactorVsTimeSinceFinishDrifting.AddPoint(new Vector2(2.0f, 0.0f));


            LinearCurve driftForceVsVelocity = new LinearCurve(0.0f, 250.0f, 0.0f, 2.0f);

            angularDampingVsDriftingFactor.AddPoint(new Vector2(0.0f, 1.0f));
            angularDampingVsDriftingFactor.AddPoint(new Vector2(100.0f, 0.75f));
            angularDampingVsDriftingFactor.AddPoint(new Vector2(150.0f, 0.0f));


            // The rear descriptor has PoweredWheel false and the front one has it true, so in the
            // default car only the front axle is marked as driven.
            WheelDesc backWheels = new WheelDesc();
            backWheels.PoweredWheel = false;
            backWheels.Radius = 0.4f;
            backWheels.Height = 0.4f;
            backWheels.SpringTravel = 0.2f;                                     // 20 cm travel
            backWheels.SpringDampingFraction = 0.5f;                            // medium damping
            // With SpringTravel at 0.2, a resting fraction of 0.5 puts the spring's rest point 0.1
            // into its travel. The description requires a value strictly between 0 and 1.
            backWheels.SpringRestingFraction = 0.5f;
            backWheels.SlipRatioCurve = slipRatioCurve;
            backWheels.SlipAngleCurve = slipAngleCurveWhenNotAccelerating;
            // This is a fraction: 0.5 means half of the backward part of the lateral force is
            // dropped.
            backWheels.BackwardsLateralForcePercentageLost = 0.5f;
            backWheels.MaxGripFactorWhenNotAccelerating = 1.5f;
            backWheels.SlipAngleFactorVsSpeed = slipAngleFactorVsSpeed;          
            // On the [0..1] scale of HandBrakeGripReduction, 0.5 takes away half of the rear grip
            // under the hand brake, while the front wheels below use 0 and keep all of theirs.
            backWheels.HandBrakeGripReduction = 0.5f;   
            
            WheelDesc frontalWheels = new WheelDesc();
            // Apart from PoweredWheel, SlipAngleCurve and HandBrakeGripReduction, the front wheels
            // get the same values as the rear ones.
            frontalWheels.PoweredWheel = true;
            frontalWheels.Radius = 0.4f;
            frontalWheels.Height = 0.4f;
            frontalWheels.SpringTravel = 0.2f;                                     // 20 cm travel
            frontalWheels.SpringDampingFraction = 0.5f;                            // medium damping
            frontalWheels.SpringRestingFraction = 0.5f;
            frontalWheels.SlipRatioCurve = slipRatioCurve;
            frontalWheels.SlipAngleCurve = slipAngleCurve;
            frontalWheels.BackwardsLateralForcePercentageLost = 0.5f;
            frontalWheels.MaxGripFactorWhenNotAccelerating = 1.5f;
            frontalWheels.SlipAngleFactorVsSpeed = slipAngleFactorVsSpeed;           
            frontalWheels.HandBrakeGripReduction = 0.0f;                            


            // The gearbox defaults set six forward gears, a differential ratio of 3.42, a
            // transmission efficiency of 0.7 and a gear change time of 0.1.
            EngineDesc engineDesc = EngineDesc.GetDefaultEngineDesc();
            GearBoxDesc boxDesc = GearBoxDesc.GetDefaultGearBox();

            // 30° is about 0.524 rad and 10° about 0.175 rad. They become the steering limits at
            // speeds 30 and 100.
            float steerAngle1 = MathHelper.ToRadians(30.0f);
            float steerAngle2 = MathHelper.ToRadians(10.0f);
            // now we work with the steering
            //  x = longitudinal speed, y = maximum steering angle.
            LinearCurve steeringVsSpeed = new LinearCurve(0.0f, 100.0f, 0.0f, MathHelper.ToRadians(45.0f));            
            // The limit narrows from 30° at speed 30 to 10° at speed 100, so the car steers less
            // sharply as it goes faster. Both points lie below the 45° bound given to the
            // constructor.
            steeringVsSpeed.AddPoint(new Vector2(30.0f, steerAngle1));
            steeringVsSpeed.AddPoint(new Vector2(100.0f, steerAngle2));
    

            CarDesc desc = new CarDesc();
            // The chassis is 5.0 by 1.2 by 2.0. VisualHeight 0 below matches the description's
            // case of a low sport car.
            desc.ChassisDim = new Vector3(5.0f, 1.2f, 2.0f);
            desc.VisualHeight = 0.0f;
            desc.Mass = 1000.0f;
            desc.CoMOffset = Vector3.Zero;
            desc.AirDamping = 100.0f;

            desc.SteeringVsSpeed = steeringVsSpeed;
            desc.SteerRate = 5.0f;
            // The hand brake torque (4000) is set higher than the normal brake torque (3000), and
            // by their descriptions it acts only on the rear wheels.
            desc.BrakeTorque = 3000.0f;
            desc.HandBrakeTorque = 4000.0f;
            // With these values the front axle sits 3.85 from the back of the chassis. Each wheel
            // is set 0.1 in from the side of the car.
            desc.DistanceFromBackToRearWheels = 0.9f;
            desc.DistanceBetweenWheels = 2.95f;
            desc.LateralDistanceFrontalWheels = 0.1f;
            desc.LateralDistanceRearWheels = 0.1f;

            desc.AngularVelDampingVsDriftingFactor = gripFactorVsTimeSinceFinishDrifting;
            desc.AngularDampingSteeringFactor = 1.0f;
            desc.AngularDampingThrottleFactor = 0.25f;
            desc.DriftForceVsDriftingFactor = angularDampingVsDriftingFactor;
            desc.DriftForceVsVelocity = driftForceVsVelocity;
            // This limits how much of the drift force the front wheels can take, on the [0..0.5]
            // scale given in the property description.
            desc.MaxFrontalWheelsDriftForceFactor = 0.35f;

            // Neither WheelDesc gets a GripFactorVsTimeSinceFinishDrifting curve here, so that
            // property stays null until WheelDesc.CheckFunctionsHaveValidValues fills it in.
            desc.RearWheelsDesc = backWheels;
            desc.FrontalWheelsDesc = frontalWheels;
            desc.EngineDesc = engineDesc;
            desc.GearBoxDesc = boxDesc;

            return desc;
        }

        #endregion
    }
}
