/*
 * Models the engine's revs and the drive torque it delivers. SetUp copies the configuration from
 * an EngineDesc, and the constructor runs it before starting the revs at the minimum. Each Update
 * does one of two things: while disconnected from the gearbox it lets the revs decay, and while
 * connected it takes them directly from the wheel-derived RPM. It then keeps the revs within the
 * configured range and reads the torque from the torque-versus-RPM curve. Above the maximum it
 * acts as a limiter and cuts torque to zero.
 */
using System;
using System.Linq;

using Shared.Utils;

using Microsoft.Xna.Framework;

namespace Shared.Physics
{
    public class Engine
    {
        #region Private Attributes
        private RacingCar car;

        private IPointsCurve torqueVsRPM;
        private float minRPM;
        private float maxRPM;
        private float rpmLossRateWhenDisconnected;
        private float maxDriveTorque;

        private float rpm;
        private float driveTorque;
        #endregion
        
        #region Public Properties

        public IPointsCurve TorqueVsRPM { get { return torqueVsRPM; } }
        public float MinRPM { get { return minRPM; } }
        public float MaxRPM { get { return maxRPM; } }
        public float RPMLossRateWhenDisconnected { get { return rpmLossRateWhenDisconnected; } }
        public float MaxDriveTorque { get { return maxDriveTorque; } }
        
        public float RPM { get { return rpm; } }
        public float DriveTorque { get { return driveTorque; } }
        #endregion
        
        #region Constructor

        public Engine(EngineDesc desc, RacingCar car) {
            this.car = car;
            SetUp(desc);
            this.rpm = minRPM;
            this.driveTorque = 0;
        }
        #endregion

        #region Public Methods
        public void SetUp(EngineDesc desc) {
            torqueVsRPM = desc.EngineTorqueVsRPM;
            minRPM = desc.MinRPM;
            maxRPM = desc.MaxRPM;
            rpmLossRateWhenDisconnected = desc.RPMLossRateWhenDisconnected;
            // The running maximum starts at 1, so a curve whose points all lie below 1 still
            // reports 1. The loop then keeps the largest Y over every curve point.
            maxDriveTorque = 1.0f;
            for (int i = 0; i < torqueVsRPM.NumPoints; ++i) {
                maxDriveTorque = Math.Max(
                    maxDriveTorque, torqueVsRPM.GetPoint(i).Y);
            }
        }

        /// <summary>
        /// Perform simulation of engine
        /// </summary>
        /// <param name="dt">Elapsed time on seconds</param>
        /// <param name="connected">Is connected to the gearbox?</param>
        /// <param name="wheelsRPM">
        /// If connected, used to calc the new engine revs.
        /// </param>
        public void Update(float dt, bool connected, float wheelsRPM) {
            if (connected == false) {
                rpm -= dt * rpmLossRateWhenDisconnected;
            } else {
                rpm = wheelsRPM;
            }

            // Example: with MaxRPM 7000 and 7500 coming from the wheels, the revs are pinned at
            // 7000 and the torque drops to 0 for this step.
            if (rpm > maxRPM) {
                driveTorque = 0;
                rpm = maxRPM;
                return;
            }
            
            rpm = Math.Max(rpm, MinRPM);
            driveTorque = torqueVsRPM.GetValue(rpm);
        }
        #endregion
        
    }
}
