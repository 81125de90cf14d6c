/*
 * Holds per-vehicle AI tuning read by FollowRacingLine: throttle and brake ranges, steering
 * angles, braking loss, look-ahead distances and a curvature-versus-speed curve. Both constructors
 * reset every tuning value to the defaults in Reset and differ only in the vehicle name they set.
 * The Category and Description attributes group and label the properties for property-grid
 * editors, and Valid checks the name against the available vehicles.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using MiniRaceSetupInfo;
using Microsoft.Xna.Framework;
using Shared.Utils;

namespace AI
{
    public class VehicleAIInfo
    {
        /// <summary>
        /// Takes the vehicle name from the descriptor; all tuning values start at the Reset
        /// defaults.
        /// </summary>
        public VehicleAIInfo(VehicleDesc desc)
        {
            this.VehicleName=desc.Name;
            
            this.Reset();
        }

        /// <summary>
        /// This parameterless form is the one XML deserialization needs; its empty name makes Valid
        /// false until a name is set.
        /// </summary>
        public VehicleAIInfo()
        {
            this.VehicleName = "";
            this.Reset();
        }

        [Category("DrivingController")]
        [Description("The difference between the target speed and the current speed to get tha maximum throttle (in Km/h)")]
        public float DiffTargetSpeedForMaxThrottle { get; set; }
        [Category("DrivingController")]
        [Description("The difference between the current speed and the target speed to get tha maximum break (in Km/h)")]
        public float DiffTargetSpeedForMaxBrake { get; set; }
        [Category("DrivingController")]
        [Description("The angle to use the max steering (in degrees)")]
        public float AngleForMaxSteering { get; set; }
        [Category("DrivingController")]
        [Description("The angle to use the stop accelerating and braking for max grip (in degrees)")]
        public float AngleToStopAccelerating { get; set; }
        [Category("PredictedPath")]
        [Description("Maximum speed loss per sec when fully braking (in Km/h per sec)")]
        public float MaxSpeedLossPerSec { get; set; }
        [Category("PredictedPath")]
        [Description("The distance ahead in the predicted path to go to look for the direction to calculate the target point")]
        public float DistAheadToGetPredictedDirection { get; set; }
        [Category("PredictedPath")]
        [Description("The factor to apply to the predicted direction to calculate the target point")]
        public float TargetPointDirectionFactor { get; set; }
        [Category("PredictedPath")]
        [Description("Max curvature of the track the car can negotiate vs speed in (rads/m) / (Km/h)")]
        public LinearCurve CurvatureVsSpeed { get; set; }
        [Category("Attitude")]
        [Description("Chances of using an Aggressive attitude for this vehicle")]
        public float AggressiveAttitudeChances { get; set; }


        

        /// <summary>
        /// Name of the vehicle this info corresponds to
        /// </summary>
        public string VehicleName { get; set; }

        /// <summary>
        /// Excluded from XML serialization because it is computed. It is true only for a non-empty
        /// name that exactly matches, case-sensitively, a vehicle in the AnyCar list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Valid
        {
            get
            {
                if (VehicleName.Length == 0)
                {
                    return false;
                }

                ReadOnlyCollection<VehicleDesc> list = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
                foreach (VehicleDesc desc in list)
                {
                    if (desc.Name == VehicleName)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The curve points pair a speed with the largest curvature allowed at it, in radians per
        /// metre: 10 degrees per metre up to speed 25, falling to 0.25 at 250. Points go in with
        /// rising speed and falling curvature, which is the order CalculateVelocityForCurvature
        /// relies on when it walks them.
        /// </summary>
        private void Reset()
        {
            DiffTargetSpeedForMaxThrottle = 40.0f;
            DiffTargetSpeedForMaxBrake = 25.0f;
            AngleForMaxSteering = 15.0f;
            AngleToStopAccelerating = 30.0f;
            MaxSpeedLossPerSec = 50.0f;
            DistAheadToGetPredictedDirection = 5.0f;
            TargetPointDirectionFactor = 30.0f;
            AggressiveAttitudeChances = 0.5f;

            this.CurvatureVsSpeed = new LinearCurve(0.0f, 250.0f, 0.0f, MathHelper.ToRadians(10.0f));
            this.CurvatureVsSpeed.AddPoint(new Vector2(0.0f, MathHelper.ToRadians(10.0f)));
            this.CurvatureVsSpeed.AddPoint(new Vector2(25.0f, MathHelper.ToRadians(10.0f)));
            this.CurvatureVsSpeed.AddPoint(new Vector2(100.0f, MathHelper.ToRadians(2.5f)));
            this.CurvatureVsSpeed.AddPoint(new Vector2(150.0f, MathHelper.ToRadians(1.0f)));
            this.CurvatureVsSpeed.AddPoint(new Vector2(200.0f, MathHelper.ToRadians(0.5f)));
            this.CurvatureVsSpeed.AddPoint(new Vector2(250.0f, MathHelper.ToRadians(0.25f)));
        }






    }
}
