using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Shared.Physics
{
    public class GearBox
    {
        /// <summary>
        /// About 10 km/h in m/s; reverse engages only below this forward speed.
        /// </summary>
        public const float MinSpeedToGoEngageBackGear = 2.777778f;

        RacingCar car;
        

        public int NumForwardGears { get { return numForwardGears; } }
        /// <summary>
        /// A new wrapper is made on each read and the array is not copied.
        /// </summary>
        public ReadOnlyCollection<float> GearRatio { get { return new ReadOnlyCollection<float>(gearRatio); } }
        public float DifferentialRatio { get { return differentialRatio; } }
        public float TransmissionEfficiency { get { return transmissionEfficiency; } }
        public float GearChangeTime { get { return gearChangeTime; } }


        /// <summary>
        /// Setting a gear starts the shift timer, and during that time TotalTorqueMultiplier is
        /// zero, which cuts drive as a clutch would.
        /// </summary>
        public int CurrentGear
        {
            get 
            { 
                return currentGear;
            }
            set
            {
                currentGear = value;

                if (!changingGear)
                {
                    changingGear = true;
                    timeChangingGear = 0;
                }
            }
        }

        public bool ChangingGear { get { return changingGear; } }
        public float TimeChangingGear { get { return timeChangingGear; } }
        /// <summary>
        /// Indexed by currentGear, so the ratio array must cover GearId.TotalNumberOfGears entries,
        /// including None and Back.
        /// </summary>
        public float TotalTorqueMultiplier { get { return changingGear ? 0 : differentialRatio * gearRatio[currentGear]; } }
        public float CurrentGearRatio { get { return gearRatio[currentGear]; } }

        // internal params
        int numForwardGears = 1;
        float[] gearRatio = new float[(int)GearId.TotalNumberOfGears];
        float differentialRatio = 1.0f;
        float transmissionEfficiency = 0.7f;
        float gearChangeTime = 0.1f;

        public GearBox(GearBoxDesc desc, RacingCar car)
        {
            this.car = car;
            SetUp(desc);
            Reset();
        }

        public void SetUp(GearBoxDesc desc)
        {
            this.numForwardGears = desc.NumForwardGears;
            this.gearRatio = desc.GearRatio;
            this.differentialRatio = desc.DiferentialRatio;
            this.transmissionEfficiency = desc.TransmissionEfficiency;
            this.gearChangeTime = desc.GearChangeTime;
        }

        int currentGear;
        bool changingGear;
        float timeChangingGear;

        public void Reset()
        {
            this.currentGear = 0;
            this.changingGear = false;
            this.timeChangingGear = 0;
        }

        public void Update(float dt, Engine engine)
        {
            float throttle = car.Throttle;

            // Shifts up at 85% and down at 30% of the rev range, e.g. at 1000-6200 rpm that gives
            // 5420 and 2560.
            float upShiftRpm = (0.85f * (engine.MaxRPM - engine.MinRPM)) + engine.MinRPM;
            float downShiftRpm = (0.3f * (engine.MaxRPM - engine.MinRPM)) + engine.MinRPM;

            // switch from back directly to forward: ATTENTION this wont work gor souping down
            // and up shifting showing right gear animation
            if (currentGear == (int)GearId.Back)
            {
                // Leaving reverse always passes through neutral before first gear is chosen.
                if (throttle >= 0)
                    CurrentGear = (int)GearId.None;
            }
            // if mgh is NWUTRAL ( GearId.None = 0 ) (either from initialization, or because) just acceleratr
            else if (currentGear == (int)GearId.None)
            {
                if (throttle > 0)
                    CurrentGear = (int)GearId.First;
                // allow to go back by braking if we are not going too fast forward
                else if (throttle < 0 && car.LongitudinalSpeed < MinSpeedToGoEngageBackGear)
                    CurrentGear = (int)GearId.Back; 

            }
            else // otherwise we allow to switch gears down and up
            {
                float engineRpm = engine.RPM;

                // Going forward
                if (throttle > 0)
                {
                    // Shifts are only allowed when no change is in progress, so each shift must
                    // wait out gearChangeTime.
                    if (engineRpm >= upShiftRpm && currentGear < numForwardGears && !changingGear)
                        CurrentGear = currentGear + 1;
                    else if (engineRpm < downShiftRpm && currentGear > (int)GearId.First && !changingGear)
                        CurrentGear = currentGear - 1;
                }
                // Going backwards
                else
                {
                    // With no throttle, gears fall one at a time as revs drop, and can reach
                    // neutral from first.
                    if (engineRpm < downShiftRpm && !changingGear)
                        CurrentGear = currentGear - 1;
                }
            }

            if (changingGear)
            {
                timeChangingGear += dt;

                if (timeChangingGear >= gearChangeTime)
                {
                    // toggle off ( this is the framework that a gear change is aplied every so often to emulate
                    // the clutch disconecting from the crank while we change gear
                    this.changingGear = false;
                    this.timeChangingGear = 0;
                }
            }
        }
    }
}
