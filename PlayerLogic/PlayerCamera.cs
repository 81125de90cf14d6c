/*
 * A camera that hangs straight above the player's car looking down, with world Z as the screen's
 * up direction; its height moves from HeightAt0 toward HeightAt150 as the car's speed rises. In
 * each Update the target is taken from the player, the position snaps to the ideal point above it,
 * the car's collisions are checked to start a crash shake, and both target and position are
 * shifted by the shake offset before the view and projection matrices are rebuilt. Setters of the
 * projection and orientation values rebuild the matrices at once; the two height setters run a
 * full zero-length Update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JigLibX.Math;
using Shared.Physics;

namespace PlayerLogic
{
    public class PlayerCamera : Shared.Graphics.BaseCamera
    {
        public const float MaxSpeedForCameraCalcs = 150; // km/h
        public const float MaxDistanceToIdealPos = 40; // m

        /// <summary>
        /// Shake applied on top of the follow position; UpdateCrashes starts it and Update adds its
        /// offset.
        /// </summary>
        private CameraCrashEffect crashEffect = new CameraCrashEffect();

        private Player player;
        private PlayerCameraConfig config;

        private Vector3 target = new Vector3(0, 0, -1);
        private Vector3 up = new Vector3(0, 1, 0);

        /// <summary>
        /// Heights above the target at rest and at MaxSpeedForCameraCalcs; speeds in between are
        /// interpolated linearly.
        /// </summary>
        private float heightAt0 = 100;
        private float heightAt150 = 125;
        private float springK = 10; // 10 default
        private float dampingK = 1; // 1 default
        private float fov = MathHelper.ToRadians(25);
        private float aspectRatio = 16.0f / 9.0f;
        private float nearPlane = 1;
        private float farPlane = 10000.0f;

        private Vector3 idealPos = new Vector3(0, 0, -1);
        private Vector3 velocity = new Vector3(0, 0, 0);

        /// <summary>
        /// Only set by the constructors and the protected setter; CalculateIdealPos uses its own
        /// local height, not this field.
        /// </summary>
        private float height = 100f;

        public Player Player
        {
            get { return this.player; }
            set { this.player = value; }
        }

        public CameraCrashEffect CrashEffect
        {
            get { return this.crashEffect; }
        }

        protected Vector3 Target
        {
            get { return this.target; }
            set
            {
                this.target = value;
                UpdateMatrices();
            }
        }

        protected Vector3 Up
        {
            get { return this.up; }
            set
            {
                this.up = value;
                UpdateMatrices();
            }
        }


        public float HeightAt0
        {
            get { return this.heightAt0; }
            set
            {
                this.heightAt0 = value;
                // Recomputes position at once.
                this.Update(0);
            }
        }

        public float HeightAt150
        {
            get { return this.heightAt150; }
            set
            {
                this.heightAt150 = value;
                this.Update(0);
            }
        }

        public float SpringK
        {
            get { return this.springK; }
            set { this.springK = value; }
        }

        public float DampingK
        {
            get { return this.dampingK; }
            set { this.dampingK = value; }
        }

        public float FoV
        {
            get { return this.fov; }
            set
            {
                this.fov = value;
                UpdateMatrices();
            }
        }

        public float AspectRatio
        {
            get { return this.aspectRatio; }
            set
            {
                this.aspectRatio = value;
                UpdateMatrices();
            }
        }

        public float NearPlane
        {
            get { return this.nearPlane; }
            set
            {
                this.nearPlane = value;
                UpdateMatrices();
            }
        }

        public float FarPlane
        {
            get { return this.farPlane; }
            set
            {
                this.farPlane = value;
                UpdateMatrices();
            }
        }

        public float Height
        {
            get { return this.height; }
            protected set
            {
                this.height = value;
                UpdateMatrices();
            }
        }

        public PlayerCamera(Player player, PlayerCameraConfig config, float aspectRatio, float fov, float height)
        {
            this.player = player;
            this.config = config;
            this.aspectRatio = aspectRatio;
            this.fov = fov;
            this.height = height;
            this.up = new Vector3(0, 0, 1);

            if (player != null)
                this.target = player.Position;
            else
                this.target = new Vector3(0, 0, 0);

            // Starts directly above the target by the given height; the first Update replaces this
            // with the speed-based ideal position.
            this.pos = target + new Vector3(0, height, 0);

            this.UpdateMatrices();
        }

        /// <summary>
        /// Leaves fov at its 25° default and height at 100 for the starting position.
        /// </summary>
        public PlayerCamera(Player player, PlayerCameraConfig config, float aspectRatio)
        {
            this.player = player;
            this.config = config;
            this.aspectRatio = aspectRatio;
            this.up = new Vector3(0, 0, 1);

            if (player != null)
                this.target = player.Position;
            else
                this.target = new Vector3(0, 0, 0);

            this.pos = target + new Vector3(0, height, 0);

            this.UpdateMatrices();
        }

        public void Release()
        {
            this.player = null;
        }

        public void Update(float deltaTime)
        {
            if (player != null)
                this.target = player.Position;
            else
                this.target = new Vector3(0, 0, 0);

            // Reset each frame because UpdateMatrices rewrites up while re-orthogonalizing it.
            this.up = new Vector3(0, 0, 1);

            CalculateIdealPos();
            ApplyPhysicsToCamera(deltaTime);
            UpdateCrashes(deltaTime);

            Vector3 posOffset = Vector3.Zero;
            posOffset += crashEffect.Update(deltaTime);

            // The same offset moves target and position, so a shake translates the view without
            // tilting it.
            this.target += posOffset;
            this.pos += posOffset;

            this.UpdateMatrices();
        }

        public void UpdateMatrices()
        {
            // Normalize Up so the vectors are perpendicular (The other vectors don't change)
            up.Normalize();

            // Get directions for the new look at matrix
            // Note that Direction and Target are essentially the same thing
            var direction = target - pos;
            direction.Normalize();
            var crossProduct = Vector3.Cross(this.up, direction);
            // up becomes direction × (up × direction), the part of up perpendicular to the view
            // direction. Looking straight down with up (0,0,1), it stays (0,0,1).
            this.up = Vector3.Cross(direction, crossProduct);

            // Create the new view matrix
            viewMatrix = Matrix.CreateLookAt(pos, target, up);
            projMatrix = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, nearPlane, farPlane);
        }

        private void CalculateIdealPos()
        {
            // With no player the camera looks at the origin, as from a car at rest.
            Vector3 carVelocity = player != null ? player.Vehicle.Body.Velocity : Vector3.Zero;
            float speed = carVelocity.Length();
            // Example: with the default heights, speed 75 gives alpha 0.5 and a height of 100 +
            // 0.5 × 25 = 112.5; any speed of 150 or more gives 125.
            float alpha = Math.Min(1, speed / MaxSpeedForCameraCalcs);

            // LERP between heights
            float height = this.heightAt0 + alpha * (this.heightAt150 - this.heightAt0);

            this.idealPos = this.target + new Vector3(0, height, 0);
        }

        private void ApplyPhysicsToCamera(float deltaTime)
        {
            // The camera takes the ideal position directly each frame, so it follows the car with
            // no lag.
            this.pos = this.idealPos;
        }


        private void UpdateCrashes(float deltaTime)
        {
            // Without a player there are no collisions to read.
            if (player == null)
                return;
            float intensity = 0;
            foreach (JigLibX.Collision.CollisionInfo info in player.Vehicle.Collision.Collisions)
            {
                float penetration = 0;
                for (int i = 0; i < info.NumCollPts; i++)
                {
                    // Null point entries are skipped; penetration depths are summed as absolute
                    // values.
                    if (info.PointInfo[i] != null)
                        penetration += Math.Abs(info.PointInfo[i].Info.InitialPenetration);
                }

                float dirSum = Math.Abs(info.DirToBody0.X) + Math.Abs(info.DirToBody0.Z);
                // Contacts whose direction is more horizontal than vertical count five times as
                // much, so side hits shake harder than floor-like contacts.
                if (dirSum > Math.Abs(info.DirToBody0.Y))
                {
                    penetration *= 5;
                }

                // Collisions with a summed penetration of 0.1 or less add nothing, which keeps
                // light resting contacts from shaking the camera.
                if (penetration > 0.1f)
                    intensity += penetration;
            }

            if (intensity > 0)
            {
                // Example: one side hit with 0.3 total penetration becomes 1.5, then 1.5 / 5 =
                // 0.3, which scales the configured maximum intensity and times to 30%.
                intensity = Math.Min(intensity / 5.0f, 1);
                float maxIntensity = this.config.MaxCrashEffectIntensity * intensity;
                float fullIntensityTime = this.config.MaxCrashEffectFullIntensityTime * intensity;
                float fadeOffTime = this.config.MaxCrashEffectFadeOffTime * intensity;

                // A new shake starts only when its peak exceeds the effect's CurrentMaxIntensity,
                // so a weaker hit leaves the running effect alone.
                if (maxIntensity > CrashEffect.CurrentMaxIntensity)
                {
                    this.CrashEffect.PlayEffect(maxIntensity, fullIntensityTime, fadeOffTime);
                }
            }
        }
    }
}
