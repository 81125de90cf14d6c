using System;
using System.Linq;
using Shared.Physics;
using Shared.Utils;
using Microsoft.Xna.Framework;

namespace PlayerLogic
{
    /// <summary>
    /// Generates a position to offset de camera in order to simulate a shaking effect
    /// proportional to the speed.
    /// </summary>
    public class CameraVelocityEffect
    {
        private Random random = new Random();

        /// <summary>
        /// Offset for the camera position
        /// </summary>
        private Vector3 cameraOffset;        
        public Vector3 CameraOffset { get { return this.cameraOffset; } }


        public float MaxShakingRadius { get; set; }
        public float MinSpeedToStartShaking { get; set; }
        public float SpeedForMaxShaking { get; set; }

        public CameraVelocityEffect()
        {
            this.MaxShakingRadius = 0.5f;
            this.MinSpeedToStartShaking = 100f;
            this.SpeedForMaxShaking = 150f;
        }

        /// <summary>
        /// Returns an offset sideways to the horizontal velocity, random each frame, whose size
        /// grows linearly from zero at MinSpeedToStartShaking to MaxShakingRadius at
        /// SpeedForMaxShaking. With the defaults, 125 km/h gives factor 0.5 and up to 0.25 units
        /// each side.
        /// </summary>
        public Vector3 Update(float deltaTime, Player player)
        {
            this.cameraOffset = Vector3.Zero;

            Vector3 vel = player.Vehicle.Car.Velocity;
            // Vertical motion is ignored so jumps and falls do not shake the camera.
            vel.Y = 0;

            float speed = MathUtils.ToKmh(vel.Length());
            
            if (speed > MinSpeedToStartShaking)
            {                
                float factor = (speed - MinSpeedToStartShaking) / (SpeedForMaxShaking - MinSpeedToStartShaking);
                factor = Math.Min(1f, factor);

                float shakingRadius = factor * this.MaxShakingRadius;

                // A unit direction, so the offset reaches the whole shaking radius.
                vel.Normalize();

                // A 90 degree turn of the horizontal velocity about the Y axis.
                Vector3 perp = new Vector3(-vel.Z, 0, vel.X);

                // Uniform in [-shakingRadius, shakingRadius).
                float offset = 2f * ((float)random.NextDouble() - 0.5f) * shakingRadius;

                this.cameraOffset = offset * perp;
            }

            return this.cameraOffset;
        }
    }
}
