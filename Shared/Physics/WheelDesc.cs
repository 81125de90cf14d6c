/*
 * Describes the pair of wheels on one axle: whether the engine drives them, their size and mount
 * height, the grip curves for forward slip and cornering, the spring settings, and extra handling
 * curves. Description and Category attributes label and group each setting.
 * CheckFunctionsHaveValidValues is the only behaviour; it fills in a missing grip-recovery curve
 * so that property is never null after it runs.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using Shared.Utils;

namespace Shared.Physics
{
    /// <summary>
    /// One instance covers both wheels of an axle, and CarDesc holds one instance for the front
    /// axle and one for the rear.
    /// </summary>
    public class WheelDesc
    {
        #region BasicInfo
        [Description("Whether the wheel is powered from the engine or not")]
        [Category("Basic Info")]
        public bool PoweredWheel { get; set; }

        [Category("Basic Info")]
        [Description("The radius of the wheel")]
        public float Radius { get; set; }

        [Category("Basic Info")]
        [Description("The height where the wheels lay, that is, from the 0 height in the local position of the car (the bottom of the chassis) where do the wheels lay")]
        public float Height { get; set; }
        #endregion

        #region SlipInfo
        [Description("The slip ratio curve (used in the forward acceleration)")]
        [Category("Slip Info")]
        public LinearCurve SlipRatioCurve { get; set; }

        [Description("The slip angle curve (used in the cornering)")]
        [Category("Slip Info")]
        public LinearCurve SlipAngleCurve { get; set; }

        [Category("Slip Info")]
        [Description("The percentage of the backwards component of the lateral wheel's force is lost. This is useful to help the car don't lose too much speed when cornering")]
        public float BackwardsLateralForcePercentageLost { get; set; }

        [Category("Slip Info")]
        [Description("How much does the hand brake affect the grip of the wheel (in the range [0..1], 1 meaning the wheel loses all grip)")]
        public float HandBrakeGripReduction { get; set; }
        #endregion

        #region SpringInfo
        [Category("Spring")]
        [Description("The spring distance. That is, how much can the wheel go down from the anchor position due to the spring extension")]
        public float SpringTravel { get; set; }

        /// <summary>
        /// For example, a resting fraction of 0.5 with a SpringTravel of 0.2 puts the spring's rest
        /// point 0.1 down its travel.
        /// </summary>
        [Description("The proportion on the travel where the spring will normally rest. It determines the spring constant (for the Hooke's law). The value must be in the range (0..1) (neither 0 or 1 are valid)")]
        [Category("Spring")]
        public float SpringRestingFraction { get; set; }

        [Description("The damping fraction of the wheel's spring. Is the damping force applied to the springs movements. Must be in the range [0..1] and it's multiplied times the upSpeed to (normally) reduce the spring force")]
        [Category("Spring")]
        public float SpringDampingFraction { get; set; }
        #endregion
       
        #region Custom Handling
        [Category("Custom Handling")]
        [Description("The maximum lateral grip factor to apply when the car is not accelerating")]
        public float MaxGripFactorWhenNotAccelerating { get; set; }

        [Description("The factor to apply to the slip angle vs the velocity")]
        [Category("Custom Handling")]
        public LinearCurve SlipAngleFactorVsSpeed { get; set; }

        /// <summary>
        /// GetDefaultCarDesc leaves this property unset on both wheels, so it stays null until
        /// CheckFunctionsHaveValidValues runs.
        /// </summary>
        [Category("Custom Handling")]
        [Description("The factor to apply to the grip based on the time since we have recovered from a drift")]
        public LinearCurve GripFactorVsTimeSinceFinishDrifting	{get; set; }		// x = time from 0 (we are drifting) to 2 (we are not drifting). y = grip factor.

        #endregion

        /// <summary>
        /// Only GripFactorVsTimeSinceFinishDrifting is checked; the other curves stay as they are,
        /// even if null. Running the method again changes nothing, because it never replaces an
        /// existing curve.
        /// </summary>
        public void CheckFunctionsHaveValidValues()
        {
            if (GripFactorVsTimeSinceFinishDrifting == null)
            {
                // The default curve has two points, at x 0 and x 1, and both give a grip factor of
                // 1.0.
                GripFactorVsTimeSinceFinishDrifting = new LinearCurve(0.0f, 1.0f, 0.0f, 2.0f);
                GripFactorVsTimeSinceFinishDrifting.AddPoint(new Vector2(0.0f, 1.0f));
                GripFactorVsTimeSinceFinishDrifting.AddPoint(new Vector2(1.0f, 1.0f));
            }
        }
        
    }
}
