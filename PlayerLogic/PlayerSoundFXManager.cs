/*
 * Drives per-player sound effects for a race. Each player gets a looping engine sound and a
 * looping tyre-screech sound that start playing at volume 0, and Update then sets their volume and
 * pitch every frame from the car's physics state. Crash sounds are spawned as separate one-shot
 * instances. AI players are scaled down by their distance to the nearest human player, using
 * curves from the loaded PlayerSoundConfig. The PlayerFXInfo list is built in player order and is
 * indexed with the same index as PlayerManager.Players, so the two must match in order and length.
 * Every volume is finally multiplied by GlobalVolume, which comes from the user's FX volume
 * option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JigLibX.Geometry;
using PlayerLogic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Shared.Physics;
using Shared.Utils;
using Sound;

namespace PlayerLogic
{
    public class PlayerSoundFXManager
    {
        /// <summary>
        /// Per-player audio state: the two looping instances, plus the timers that throttle crash
        /// sounds and ramp up the screeching.
        /// </summary>
        public class PlayerFXInfo
        {
            public int playerIndex;
            public float engineRevolutions;
            public float timeSinceLastCrash;        //How long has it passed since last time this car crashed (play sound effect)
            public float timeSliding;

            public SoundEffectInstance engineSoundInstance;
            public SoundEffectInstance screechingSoundInstance;

            /// <summary>
            /// Both loops start playing at once but silent, so the update methods only ever change
            /// Volume and Pitch instead of starting and stopping the sounds.
            /// </summary>
            public PlayerFXInfo(int index)
            {
                playerIndex = index;
                engineRevolutions = 0f;
                timeSinceLastCrash = 0f;
                timeSliding = 0f;

                engineSoundInstance = SoundManager.Instance.EngineRevSound.CreateInstance();
                engineSoundInstance.IsLooped = true;
                engineSoundInstance.Volume = 0f;
                engineSoundInstance.Play();

                screechingSoundInstance = SoundManager.Instance.TyresScreechingSound.CreateInstance();
                screechingSoundInstance.IsLooped = true;
                screechingSoundInstance.Volume = 0f;
                screechingSoundInstance.Play();
            }
        }
        public const float TyresScreechingMaxVolume = 0.6f; //max volume for tire screeching when sliding
        
        private PlayerSoundConfig config;
        public PlayerSoundConfig Config { get { return config; } }

        private PlayerManager playerManager;
        private SoundManager soundManager;
        
        private List<PlayerFXInfo> playerInfos = new List<PlayerFXInfo>();

        /// <summary>
        /// playerManager is set before LoadConfig because LoadConfig reads the user's FX volume
        /// through it. One PlayerFXInfo is added for each player index from 0 to NumberOfPlayers -
        /// 1.
        /// </summary>
        public PlayerSoundFXManager(PlayerManager manager)
        {
            playerManager = manager;
            soundManager = SoundManager.Instance;

            LoadConfig();

            for (int i = 0; i < playerManager.NumberOfPlayers; i++)
            {
                playerInfos.Add(new PlayerFXInfo(i));
            }
        }

        /// <summary>
        /// Stops both looping instances of each player and then drops the references. After this
        /// call, Update and StopAllSounds would fail on the null list.
        /// </summary>
        public void Release()
        {
            foreach (PlayerFXInfo info in playerInfos)
            {
                info.engineSoundInstance.Stop();
                info.screechingSoundInstance.Stop();
            }


            playerInfos = null;
            playerManager = null;
            soundManager = null;
            playerInfos = null;
        }

        /// <summary>
        /// Runs once per frame: the collision timers advance first, then the engine and screech
        /// volumes are recomputed.
        /// </summary>
        public void Update(float deltaTime)
        {
            UpdateCollisionSounds(deltaTime);
            UpdateEngineSounds(deltaTime);
            UpdateScreechingSounds(deltaTime);
        }

        /// <summary>
        /// Mutes the sounds rather than stopping them. The instances keep playing, so the next
        /// Update brings them back just by setting a volume again.
        /// </summary>
        public void StopAllSounds()
        {
            foreach (PlayerFXInfo info in playerInfos)
            {
                info.engineSoundInstance.Volume = 0f;
                info.screechingSoundInstance.Volume = 0f;
            }
        }

        /// <summary>
        /// Returns float.MaxValue when there are no human player indexes, so the radius test for AI
        /// crashes fails for any finite radius.
        /// </summary>
        private float CalcDistToNearestHumanPlayer(Vector3 pos)
        {
            float minDistance = float.MaxValue;
            foreach(int i in playerManager.PlayerInputManager.HumanPlayerIndexes)
            {
                Vector3 otherPos = playerManager.Players[i].Position;
                float distance = Vector3.Distance(otherPos, pos);
                if(distance < minDistance)
                {
                    minDistance = distance;
                }
            }
            return minDistance;
        }

        /// <summary>
        /// Each player's timer grows every frame. A player is checked for a new crash only once the
        /// timer reaches TimeSinceLastCrashToPlayAnotherOne, so one impact lasting several frames
        /// does not replay the sound each frame.
        /// </summary>
        private void UpdateCollisionSounds(float deltaTime)
        {
            //Update timers
            for (int i = 0; i < playerInfos.Count; i++)
            {
                playerInfos[i].timeSinceLastCrash += deltaTime;
            }
            //Now update collision sounds
            foreach (Player player in playerManager.Players)
            {
                // The bounds check keeps an out-of-range Index from indexing playerInfos.
                if (player.Index >= 0 && player.Index < playerInfos.Count && playerInfos[player.Index].timeSinceLastCrash >= config.TimeSinceLastCrashToPlayAnotherOne)
                {
                    if (player.IsHuman)
                    {
                        CheckCrashSoundForHumanPlayer(player);
                    }
                    else
                    {
                        CheckCrashSoundForAIPlayer(player);
                    }
                }
            }
        }

        /// <summary>
        /// A contact counts as a crash when the absolute initial penetrations of its points add up
        /// to more than 0.1, for example 0.06 + 0.05 = 0.11. The first such contact plays one crash
        /// sound at the configured player volume, resets the timer and ends the scan, so a player
        /// gets at most one crash sound per frame.
        /// </summary>
        private void CheckCrashSoundForHumanPlayer(Player player)
        {
            List<JigLibX.Collision.CollisionInfo> collisions = player.Vehicle.Collision.Collisions;
            foreach (JigLibX.Collision.CollisionInfo info in collisions)
            {
                //Calculate already-solved collision points penetration
                float totalImpact = 0f;
                for (int i = 0; i < info.NumCollPts; i++)
                {
                    if (info.PointInfo[i] != null)
                    {
                        totalImpact += Math.Abs(info.PointInfo[i].Info.InitialPenetration);
                    }
                }

                if (totalImpact > 0.1f)
                {
                    float volume = config.PlayerCrashSoundVolume;
                    volume *= config.GlobalVolume;

                    SoundEffectInstance soundInstance = soundManager.CrashSound.CreateInstance();
                    soundInstance.Volume = volume;
                    soundInstance.Play();

                    playerInfos[player.Index].timeSinceLastCrash = 0f;
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same penetration test as for humans, but measures from the mean position of the
        /// contact points and only plays near a human. Beyond ZeroIntensityCrashSoundRadius nothing
        /// plays and the timer is not reset, so the next contact in the list is still tried.
        /// </summary>
        private void CheckCrashSoundForAIPlayer(Player player)
        {
            List<JigLibX.Collision.CollisionInfo> collisions = player.Vehicle.Collision.Collisions;
            foreach (JigLibX.Collision.CollisionInfo info in collisions)
            {
                //Calculate already-solved collision points penetration
                float totalImpact = 0f;
                Vector3 averagePos = Vector3.Zero;
                for (int i = 0; i < info.NumCollPts; i++)
                {
                    if (info.PointInfo[i] != null)
                    {
                        averagePos += info.PointInfo[i].Position;
                        totalImpact += Math.Abs(info.PointInfo[i].Info.InitialPenetration);
                    }
                }

                if (totalImpact > 0.1f)
                {
                    averagePos /= info.NumCollPts;

                    float distToHuman = CalcDistToNearestHumanPlayer(averagePos);
                    if (distToHuman < config.ZeroIntensityCrashSoundRadius)
                    {
                        float volume = config.GetAICrashSoundVolume(distToHuman);
                        volume *= config.GlobalVolume;

                        SoundEffectInstance soundInstance = soundManager.CrashSound.CreateInstance();
                        soundInstance.Volume = volume;
                        soundInstance.Play();

                        playerInfos[player.Index].timeSinceLastCrash = 0f;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Human players get the full engine volume. AI players get it scaled by a distance factor
        /// from the config; when that factor is 0 or less they are muted, and their pitch is left
        /// as it was.
        /// </summary>
        private void UpdateEngineSounds(float deltaTime)
        {
            for (int i = 0; i < playerInfos.Count; i++)
            {
                Player p = playerManager.Players[i];
                PlayerFXInfo info = playerInfos[i];
                info.engineRevolutions = p.Vehicle.Car.Engine.RPM;

                if (p.IsHuman)
                {
                    float volume; float pitch;
                    CalculateVolumeAndPitch(info.engineRevolutions, p.Vehicle.Car.NumWheelsOnFloor, out volume, out pitch);
                    info.engineSoundInstance.Volume = volume;
                    info.engineSoundInstance.Pitch = pitch;
                }
                else //AI player
                {
                    float distToHuman = CalcDistToNearestHumanPlayer(p.Position);
                    float distVolume = config.GetAIEngineSoundVolume(distToHuman);

                    if (distVolume > 0f)
                    {
                        float volume; float pitch;
                        CalculateVolumeAndPitch(info.engineRevolutions, p.Vehicle.Car.NumWheelsOnFloor, out volume, out pitch);
                        info.engineSoundInstance.Volume = volume * distVolume;
                        info.engineSoundInstance.Pitch = pitch;
                    }
                    else
                    {
                        info.engineSoundInstance.Volume = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Volume rises linearly with RPM and reaches its cap of 0.5 at 6000 RPM. Pitch is centred
        /// at 5000 RPM and moves 0.1 per 1000 RPM. For example, 3000 RPM with one wheel on the
        /// ground gives volume 0.5 * 0.5 * 0.25 = 0.0625 before GlobalVolume, and pitch -0.2.
        /// Negative RPM gives silence and pitch 0.
        /// </summary>
        private void CalculateVolumeAndPitch(float rpm, int numWheelsOnGround, out float volume, out float pitch)
        {
            if (rpm < 0)
            {
                volume = 0;
                pitch = 0;
                return;
            }

            float volumeMult = Math.Min(1f, rpm / 6000);
            volume = volumeMult * 0.5f;
            pitch = (rpm - 5000f) * 0.0001f;

            //If there are less than 2 wheels on the floor, volume is lower (because it sounds more like the buzzsaw sound)
            if (numWheelsOnGround < 2)
            {
                volume = volume * 0.25f;
            }
            volume = volume * config.GlobalVolume;
        }

        /// <summary>
        /// Screech volume is the product of three factors: the share of sliding wheels out of four,
        /// how long the car has slid relative to TimeForMaxScreechingVolume (capped at 1), and, for
        /// AI players, a distance factor. For example, a human with 2 wheels sliding for half of
        /// that time gets 0.5 * 0.5 * 1 * 0.6 = 0.15 before GlobalVolume.
        /// </summary>
        private void UpdateScreechingSounds(float deltaTime)
        {
            for (int i = 0; i < playerInfos.Count; i++)
            {
                Player p = playerManager.Players[i];
                PlayerFXInfo info = playerInfos[i];
                int numSliding = p.Vehicle.Car.NumWheelsSliding;
                if (numSliding > 0)
                {
                    info.timeSliding += deltaTime;

                    float distanceMultiplier;
                    if (!p.IsHuman)
                    {
                        float distToHuman = CalcDistToNearestHumanPlayer(p.Position);
                        distanceMultiplier = config.GetAIScreechSoundVolume(distToHuman);
                    }
                    else
                    {
                        distanceMultiplier = 1f;
                    }

                    float numSlidingMultiplier = numSliding / 4f;
                    float slidingTimeMultiplier = Math.Min(info.timeSliding / config.TimeForMaxScreechingVolume, 1f);

                    float volume = numSlidingMultiplier * slidingTimeMultiplier * distanceMultiplier;
                    volume *= TyresScreechingMaxVolume;
                    volume *= config.GlobalVolume;

                    info.screechingSoundInstance.Volume = volume;

                }
                else
                {
                    // Once no wheel is sliding, the ramp restarts from zero the next time one
                    // slides.
                    info.screechingSoundInstance.Volume = 0f;
                    info.timeSliding = 0f;
                }

            }
        }

        //--------------------------------------------------------------------
        //CONFIG LOAD/SAVE
        //--------------------------------------------------------------------
        public void LoadConfig()
        {
            // Falls back to default values when nothing could be loaded.
            config = GenericIO<PlayerSoundConfig>.Load(PlayerSoundConfig.ConfigFilename);
            if (config == null)
                config = new PlayerSoundConfig();
            // GlobalVolume is replaced from the user's FX option on every load; for example, 80
            // becomes 0.8, whatever value was loaded for it.
            config.GlobalVolume = playerManager.RaceSetupInfo.UserProfile.Options.FXVolume / 100.0f;
        }

        /// <summary>
        /// Writes the current config, including the GlobalVolume taken from the options, back to
        /// the same file that LoadConfig reads.
        /// </summary>
        public void SaveConfig()
        {
            if (config == null)
                return;
            GenericIO<PlayerSoundConfig>.Save(config, PlayerSoundConfig.ConfigFilename);
        }
    }
}
