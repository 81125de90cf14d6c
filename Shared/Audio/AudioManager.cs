using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Shared.Utils;

namespace Shared.Audio
{
    /// <summary>
    /// Plays XACT cues from one engine, wave bank and sound bank. The engine is updated after each
    /// cue and volume change, so it works without an Update call every frame. When the files
    /// cannot be loaded the failure is logged and the manager stays silent.
    /// </summary>
    public class AudioManager
    {
        protected AudioEngine audioEngine;
        protected WaveBank waveBank;
        protected SoundBank soundBank;

        public AudioManager(string engineFilename, string waveBankFilename, string soundBankFilename)
        {
            try
            {
                audioEngine = new AudioEngine(engineFilename);
                waveBank = new WaveBank(audioEngine, waveBankFilename);
                soundBank = new SoundBank(audioEngine, soundBankFilename);
            }
            catch (Exception e)
            {
                Log.WriteLine("AudioManager: sound disabled, cannot load " + engineFilename + ": " + e.Message);
                audioEngine = null;
                waveBank = null;
                soundBank = null;
            }
        }

        /// <summary>
        /// Lets XACT advance its cues and apply volume changes.
        /// </summary>
        public void Update()
        {
            if (audioEngine != null)
            {
                audioEngine.Update();
            }
        }

        public void PlayCue(string name)
        {
            if (soundBank != null)
            {
                soundBank.PlayCue(name);
                Update();
            }
        }

        /// <summary>
        /// Sets the volume of an XACT category, clamped to 0..1.
        /// </summary>
        public void SetCategoryVolume(string category, float volume)
        {
            if (audioEngine != null)
            {
                audioEngine.GetCategory(category).SetVolume(MathHelper.Clamp(volume, 0.0f, 1.0f));
                Update();
            }
        }

        public void SetFXVolume(float volume)
        {
            SetCategoryVolume("FX", volume);
        }
    }
}
