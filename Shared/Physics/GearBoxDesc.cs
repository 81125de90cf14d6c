using Microsoft.Xna.Framework;

namespace Shared.Physics
{
    /// <summary>
    /// Gearbox tuning. GearRatio is indexed by GearId: neutral first, then the forward gears, and
    /// reverse last. In the default box neutral is 0 and reverse is negative.
    /// </summary>
    public class GearBoxDesc
    {
        private int numForwardGears = 1;
        /// <summary>
        /// Eight slots, one per GearId: neutral, up to six forward gears and reverse.
        /// </summary>
        private float[] gearRatio = new float[(int)GearId.TotalNumberOfGears];

        public int NumForwardGears
        {
            get
            {
                return numForwardGears;
            }
            set
            {
                numForwardGears = value;
                // The value is clamped to 1..6, so setting 8 stores 6 and setting 0 stores 1.
                numForwardGears = (int)MathHelper.Clamp(numForwardGears, 1.0f, 6.0f);
            }
        }

        public float[] GearRatio
        {
            get
            {
                return gearRatio;
            }
            set
            {
                // The setter stores the caller's array reference and does not check its length
                // against NumForwardGears.
                gearRatio = value;
            }
        }

        public float DiferentialRatio { get; set; }

        public float TransmissionEfficiency { get; set; }

        public float GearChangeTime { get; set; }

        public static GearBoxDesc GetDefaultGearBox()
        {
            GearBoxDesc desc = new GearBoxDesc();
            desc.NumForwardGears = 6;
            // A negative ratio makes the wheels turn opposite to the engine. With a differential
            // ratio of 3.42, first gear gives 2.66 x 3.42 ≈ 9.1 turns of the engine per wheel
            // turn.
            desc.GearRatio = new float[] { 0.0f, 2.66f, 1.78f, 1.3f, 1.0f, 0.74f, 0.5f, -2.9f };
            desc.DiferentialRatio = 3.42f;
            desc.TransmissionEfficiency = 0.7f;
            desc.GearChangeTime = 0.1f;

            return desc;
        }
    }
}
