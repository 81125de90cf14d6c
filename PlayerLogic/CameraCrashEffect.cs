/*
 * Produces a random horizontal camera shake offset that holds at full strength for a while and
 * then fades out. PlayEffect sets the intensity and timing, resets the timer and offset, and
 * starts playback. After that, each Update call advances the timer and random-walks the offset in
 * the XZ plane. The offset is clamped to CurrentMaxIntensity, which holds at MaxIntensity for
 * FullIntensityTime and then falls linearly to zero over FadeOffTime. Once the effect ends, Update
 * returns Vector3.Zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;
using Shared.Physics;

namespace PlayerLogic
{
    public class CameraCrashEffect
    {
        private bool playing;
        private float timer;
        private Vector3 cameraOffset;

        public bool Playing
        {
            get { return this.playing; }
        }

        public float Timer
        {
            get { return this.timer; }
        }

        public float FullIntensityTime { get; set; }
        public float FadeOffTime { get; set; }
        public float MaxIntensity { get; set; }
        public float MaxIntensityMovementRatioPerSec { get; set; }

        public float CurrentMaxIntensity
        {
            get
            {
                if (!this.playing) return 0;

                if (timer <= this.FullIntensityTime)
                    return this.MaxIntensity;

                // For example, with MaxIntensity 2, FullIntensityTime 0.5, FadeOffTime 1 and timer
                // 1.0, alpha is 0.5 and the result is 1. With FadeOffTime 0, the division gives
                // positive infinity, which clamps to 1 and yields 0.
                float alpha = (timer - FullIntensityTime) / FadeOffTime;
                alpha = MathHelper.Clamp(alpha, 0, 1);

                return MathHelper.Lerp(this.MaxIntensity, 0, alpha);
            }
        }

        private Random random = new Random();

        public CameraCrashEffect()
        {
            this.FullIntensityTime = 0;
            this.FadeOffTime = 0;
            this.MaxIntensityMovementRatioPerSec = 10;
        }

        public Vector3 Update(float deltaTime)
        {
            // The end check runs before the timer advances, so the last active frame can push the
            // timer past the end by one deltaTime. The alpha clamp then gives intensity 0.
            this.playing &= timer < FullIntensityTime + FadeOffTime;
            if (!playing)
                return Vector3.Zero;
            
            timer += deltaTime;

            UpdateCameraOffset(deltaTime);

            return cameraOffset;
        }

        public void PlayEffect(float maxIntensity, float fullIntensityTime, float fadeOffTime)
        {
            this.MaxIntensity = maxIntensity;
            this.FullIntensityTime = fullIntensityTime;
            this.FadeOffTime = fadeOffTime;

            this.timer = 0;
            this.cameraOffset = Vector3.Zero;
            this.playing = true;
        }

        private void UpdateCameraOffset(float deltaTime)
        {
            float angle = (float)(random.NextDouble() * Math.PI * 2);
            float maxIntensity = this.CurrentMaxIntensity;
            // The step size scales with frame time. With a ratio of 10, deltaTime 0.016 and
            // intensity 1, one frame moves at most 0.16.
            float maxMovement = MaxIntensityMovementRatioPerSec * deltaTime * maxIntensity;
            float movement = (float)random.NextDouble() * maxMovement;

            float offsetX = movement * (float)Math.Cos(angle);
            float offsetZ = movement * (float)Math.Sin(angle);

            this.cameraOffset.X += offsetX;
            // Y is forced to 0, so the shake stays horizontal.
            this.cameraOffset.Y = 0;
            this.cameraOffset.Z += offsetZ;

            // An offset longer than the current intensity is scaled back to that length. As the
            // intensity fades to 0, the offset collapses to zero.
            if (this.cameraOffset.LengthSquared() > maxIntensity * maxIntensity)
            {
                this.cameraOffset *= maxIntensity / this.cameraOffset.Length();
            }
        }
    }
}
