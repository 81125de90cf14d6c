/*
 * Holds the volumes and distance ranges for player sound effects. The Category and Description
 * attributes group and label them when the object is shown in the live editor. The three distance
 * methods share one rule: volume falls off linearly from its maximum at the inner radius to zero
 * at the outer radius, with the factor clamped to 0..1. The constructor sets defaults for every
 * field except GlobalVolume, which keeps 0 until it is assigned.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;

namespace PlayerLogic
{
    /// <summary>
    /// Class to load and save the config for the player sound fx volumes
    /// It is editable with the tweak options
    /// </summary>
    public class PlayerSoundConfig
    {
        public const string ConfigFilename = "Content/SoundFX/PlayerSoundConfig.xml";

        [Category("Global"),
         Description("The global volume. Comes from the options so no point in changing it")]
        public float GlobalVolume { get; set; }

        [Category("Crash"),
         Description("The radius inside which the crash sounds will have maximum intensity")]
        public float MaxIntensityCrashSoundRadius { get; set; }
        [Category("Crash"),
         Description("The radius outside which the crash sounds won't sound")]
        public float ZeroIntensityCrashSoundRadius { get; set; }
        [Category("Crash"),
         Description("The time to wait between crashes to play another sound (in secs)")]
        public float TimeSinceLastCrashToPlayAnotherOne { get; set; }
        [Category("Crash"),
         Description("Volume for the crash sounds for the human players")]
        public float PlayerCrashSoundVolume { get; set; }
        [Category("Crash"),
         Description("Max volume for the crash sounds for the AI")]
        public float AICrashSoundVolume { get; set; }

        [Category("Engine"),
         Description("Engine sound effect volume for human players")]
        public float PlayerEngineVolume { get; set; }
        [Category("Engine"),
         Description("Max engine sound effect volume for AI players")]
        public float AIEngineVolume { get; set; }
        [Category("Engine"),
         Description("Radius of the zone where other player engines will use max volume")]
        public float RadiusForMaxAIEngineVolume { get; set; }
        [Category("Engine"),
         Description("Radius outside of which other player engines won't sound")]
        public float RadiusForZeroEngineVolume { get; set; }

        [Category("Tyres Screeching"),
         Description("Tyres screeching sound effect volume for human players")]
        public float PlayerScreechingVolume { get; set; }
        [Category("Tyres Screeching"),
         Description("Max tyres screeching sound effect volume for AI players")]
        public float AIScreechingVolume { get; set; }
        [Category("Tyres Screeching"),
         Description("Radius of the zone where other player tyres screeching will use max volume")]
        public float RadiusForMaxAIScreechingVolume { get; set; }
        [Category("Tyres Screeching"),
         Description("Radius outside of which other player tyres screeching won't sound")]
        public float RadiusForZeroScreechingVolume { get; set; }
        [Category("Tyres Screeching"),
         Description("Time to use the maximum screeching volume")]
        public float TimeForMaxScreechingVolume { get; set; }

        public PlayerSoundConfig()
        {
            this.MaxIntensityCrashSoundRadius = 2.5f;
            this.ZeroIntensityCrashSoundRadius = 15f;
            this.TimeSinceLastCrashToPlayAnotherOne = 0.5f;
            this.PlayerCrashSoundVolume = 1f;
            this.AICrashSoundVolume = 0.5f;

            this.PlayerEngineVolume = 0.5f;
            this.AIEngineVolume = 0.25f;
            this.RadiusForMaxAIEngineVolume = 3f;
            this.RadiusForZeroEngineVolume = 12f;

            this.PlayerScreechingVolume = 1f;
            this.AIScreechingVolume = 0.5f;
            this.RadiusForMaxAIScreechingVolume = 3f;
            this.RadiusForZeroScreechingVolume = 12f;
            this.TimeForMaxScreechingVolume = 0.25f;
        }

        /// <summary>
        /// The factor is 1 at the max-intensity radius and 0 at the zero-intensity radius, so the
        /// two radii must differ. With the defaults 2.5 and 15: at distance 8.75 the factor is
        /// (8.75-15)/(2.5-15) = 0.5, giving 0.25; at 2 the raw 1.04 is clamped to 1, giving 0.5; at
        /// 20 it is negative and clamped to 0.
        /// </summary>
        public float GetAICrashSoundVolume(float distance)
        {
            float factor = (distance - this.ZeroIntensityCrashSoundRadius) / (this.MaxIntensityCrashSoundRadius - this.ZeroIntensityCrashSoundRadius);
            factor = MathHelper.Clamp(factor, 0f, 1f);

            return this.AICrashSoundVolume * factor;
        }

        /// <summary>
        /// Same falloff between 3 and 12: at distance 7.5 the factor is (7.5-12)/(3-12) = 0.5,
        /// giving 0.25 × 0.5 = 0.125; at 12 or farther it gives 0.
        /// </summary>
        public float GetAIEngineSoundVolume(float distance)
        {
            float factor = (distance - this.RadiusForZeroEngineVolume) / (this.RadiusForMaxAIEngineVolume - this.RadiusForZeroEngineVolume);
            factor = MathHelper.Clamp(factor, 0f, 1f);

            return this.AIEngineVolume * factor;
        }

        /// <summary>
        /// Same falloff for screeching: with the defaults, anything within 3 units gets the full
        /// 0.5, and anything at 12 or farther gets silence.
        /// </summary>
        public float GetAIScreechSoundVolume(float distance)
        {
            float factor = (distance - this.RadiusForZeroScreechingVolume) / (this.RadiusForMaxAIScreechingVolume - this.RadiusForZeroScreechingVolume);
            factor = MathHelper.Clamp(factor, 0f, 1f);

            return this.AIScreechingVolume * factor;
        }
    }
}
