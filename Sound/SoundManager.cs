/*
 * Plays game audio from XACT engine, wave bank and sound bank files, and holds three SoundEffects
 * loaded through a ContentManager. Create builds one shared instance, and Instance hands it out.
 * LoadContent must run before the SoundEffect properties return anything. Update advances the
 * engine each frame, and PlayCue starts named cues from the sound bank. SoundFXNames supplies the
 * file paths and cue names.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace Sound
{
    public class SoundManager
    {
        /// <summary>
        /// Stays null until Create runs and again after Destroy, and Instance returns it unchanged.
        /// </summary>
        private static SoundManager instance;
        private AudioEngine audioEngine;
        private WaveBank waveBank;
        private SoundBank soundBank;
        private SoundEffect engineRevSound;
        private SoundEffect crashSound;
        private SoundEffect tyresScreechingSound;

        #region Singleton pattern
        public static SoundManager Instance
        {
            get
            {
                return instance;
            }
        }

        public AudioEngine AudioEngine
        {
            get
            {
                return audioEngine;
            }
        }

        public WaveBank WaveBank
        {
            get
            {
                return waveBank;
            }
        }

        public SoundBank SoundBank
        {
            get
            {
                return soundBank;
            }
        }

        public SoundEffect EngineRevSound
        {
            get
            {
                return engineRevSound;
            }
        }

        public SoundEffect CrashSound
        {
            get
            {
                return crashSound;
            }
        }

        public SoundEffect TyresScreechingSound
        {
            get
            {
                return tyresScreechingSound;
            }
        }

        /// <summary>
        /// The banks are bound to the engine passed to them, so the engine must be built first.
        /// </summary>
        public SoundManager()
        {
            audioEngine = new AudioEngine(SoundFXNames.AudioEngineFilename);
            waveBank = new WaveBank(audioEngine, SoundFXNames.WaveBankFilename);
            soundBank = new SoundBank(audioEngine, SoundFXNames.SoundBankFilename);
        }

        /// <summary>
        /// The SoundEffect fields stay null until this runs.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            crashSound = content.Load<SoundEffect>("SoundFX/Crash_Sound02");
            engineRevSound = content.Load<SoundEffect>("SoundFX/Engine_Rev_Loop01");
            tyresScreechingSound = content.Load<SoundEffect>("SoundFX/Tyre_Screech_Loop");
        }

        /// <summary>
        /// Only references are dropped and nothing is disposed here. Update, PlayCue and
        /// SetFXVolume then reach null fields, so they must not be called afterwards.
        /// </summary>
        public void UnloadContent()
        {
            engineRevSound = null;
            crashSound = null;
            soundBank = null;
            waveBank = null;
            audioEngine = null;
        }

        /// <summary>
        /// Removal works with a new delegate because delegates to the same method and target
        /// compare equal.
        /// </summary>
        private void RegisterCallbacks(bool register)
        {
            if (register)
            {
                MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(OnMediaStateChanged);
            }
            else
            {
                MediaPlayer.MediaStateChanged -= new EventHandler<EventArgs>(OnMediaStateChanged);
            }
        }
        #endregion

        /// <summary>
        /// Repeated calls keep the first instance and build no new engine.
        /// </summary>
        public static void Create()
        {
            if (SoundManager.instance == null)
            {
                SoundManager.instance = new SoundManager();
            }
        }

        /// <summary>
        /// Does nothing harmful with no instance, and clears the field either way, so a later
        /// Create builds a fresh engine.
        /// </summary>
        public static void Destroy()
        {
            if (SoundManager.instance != null)
            {
                SoundManager.instance.UnloadContent();
            }

            SoundManager.instance = null;
        }

        /// <summary>
        /// The engine must be updated regularly for cues to play and advance.
        /// </summary>
        public void Update(float elapsedInSecs)
        {
            audioEngine.Update();
        }

        public void PlayCue(string name)
        {
            soundBank.PlayCue(name);
        }

        /// <summary>
        /// SoundBank.PlayCue takes the listener before the emitter, hence the swapped order.
        /// </summary>
        public void PlayCue(string name, AudioEmitter emitter, AudioListener listener)
        {
            soundBank.PlayCue(name, listener, emitter);
        }

        /// <summary>
        /// Clamping keeps the volume in range, so 1.5 becomes 1 and -0.2 becomes 0. "FX" must name
        /// a category in the engine file.
        /// </summary>
        public void SetFXVolume(float volume)
        {
            volume = MathHelper.Clamp(volume, 0f, 1f);
            audioEngine.GetCategory("FX").SetVolume(volume);
        }

        public void OnMediaStateChanged(Object sender, EventArgs e)
        {}
    }

    /// <summary>
    /// PlayCue names must match cues in the sound bank, and the SoundManager constructor reads the
    /// three file paths.
    /// </summary>
    public class SoundFXNames
    {
        public static string AudioEngineFilename = "Content/SoundFX/MiniRace.xgs";
        public static string EngineRevSound = "EngineRev";
        public static string TyreScreechSound = "TyreScreech";
        public static string[] CrashSounds = { "Crash01", "Crash02", "Crash03", "Crash04" };

        public const string WaveBankFilename = @"Content/SoundFX/Wave Bank.xwb";
        public const string SoundBankFilename = @"Content/SoundFX/Sound Bank.xsb";

    }
}
