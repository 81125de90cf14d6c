/*
 * Holds the settings of an engine (a torque curve indexed by RPM, an RPM range and a rate at which
 * RPM falls) and builds one default set of them.
 */
using System;
using Shared.Utils;
using Microsoft.Xna.Framework;
namespace Shared.Physics
{
    /// <summary>
    /// This class Object represents an ICE with all the specific internal params
    /// </summary>
    public class EngineDesc
    {
        public LinearCurve EngineTorqueVsRPM { get; set; }

        public float MinRPM { get; set; }
        public float MaxRPM { get; set; }

        public float RPMLossRateWhenDisconnected { get; set; }


        public static EngineDesc GetDefaultEngineDesc()
        {
            // check engine curve
            LinearCurve curve = new LinearCurve(1000, 7000, 0, 500);
            // Points are added in rising RPM order; torque climbs to a peak of 260 at 4500 RPM,
            // then drops to 0 at 7000.
            curve.AddPoint(new Vector2(1000, 200));
            curve.AddPoint(new Vector2(2000, 210));
            curve.AddPoint(new Vector2(3000, 230));
            curve.AddPoint(new Vector2(4000, 250));
            curve.AddPoint(new Vector2(4500, 260));
            curve.AddPoint(new Vector2(5000, 235));
            curve.AddPoint(new Vector2(6000, 200));
            curve.AddPoint(new Vector2(7000, 0));

            // MaxRPM of 6200 sits inside the curve's 1000 to 7000 span, below the point where
            // torque reaches zero.
            EngineDesc desc = new EngineDesc()
            {
                EngineTorqueVsRPM = curve,
                MinRPM = 1000,
                MaxRPM = 6200,
                RPMLossRateWhenDisconnected = 6000
            };


            return desc;
        }
    }

}
