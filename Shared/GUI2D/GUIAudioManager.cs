using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Shared.Audio;

namespace Shared.GUI2D
{
    /// <summary>
    /// The menus' sound player, one for the whole game: Create makes it at start-up and it lives
    /// until Destroy at exit. If the XACT files cannot be loaded it is still created, silent, so
    /// Instance is never null in between. The base updates the engine after each cue and volume
    /// change, as nothing else updates this one.
    /// </summary>
    public class GUIAudioManager : AudioManager
    {
        private static GUIAudioManager instance;

        private GUIAudioManager(string engineFilename, string waveBankFilename, string soundBankFilename)
            : base(engineFilename, waveBankFilename, soundBankFilename)
        {
        }

        public static GUIAudioManager Instance
        {
            get { return instance; }
        }

        public static void Create(string engineFilename, string waveBankFilename, string soundBankFilename)
        {
            instance = new GUIAudioManager(engineFilename, waveBankFilename, soundBankFilename);
        }

        public static void Destroy()
        {
            instance = null;
        }

        /// <summary>
        /// The music plays through MediaPlayer, so its volume (0..1, clamped) is set there.
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            MediaPlayer.Volume = MathHelper.Clamp(volume, 0.0f, 1.0f);
        }
    }
}
