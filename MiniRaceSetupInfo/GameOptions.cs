/*
 * Holds the audio volumes on a 0 to 100 scale; each setter applies its value at once, divided by
 * 100, and then raises OptionsChanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

using System.Xml.Serialization;
using System.ComponentModel;

using Shared.Audio;
using Shared.GUI2D;
 

namespace MiniRaceSetupInfo {
    public delegate void UserProfileEventDelegate();
    public class GameOptions {

        /// <summary>
        /// The initializer bypasses the setter, so constructing options does not touch MediaPlayer.
        /// </summary>
        private float musicVolume = 100f;
        [Description("The volume of the music in the game. In the range [0..100]")]
        public float MusicVolume {
            get {
                return this.musicVolume;
            }
            set {
                this.musicVolume = value;
                // MediaPlayer takes 0 to 1, so 50 becomes 0.5.
                MediaPlayer.Volume = musicVolume/100f;
                if (OptionsChanged != null)
                    OptionsChanged();
            }
        }

        private float fxVolume = 100f;
        [Description("The volume of the FX in the game. In the range [0..100]")]
        public float FXVolume {
            get {
                return this.fxVolume;
            }
            set {
                this.fxVolume = value;
                GUIAudioManager.Instance.SetFXVolume(fxVolume/100f);
                if (OptionsChanged != null)
                    OptionsChanged();
            }
        }

        /// <summary>
        /// Raised after every volume set, even when unchanged; XmlSerializer goes through the
        /// setters too, so loading options applies them.
        /// </summary>
        public event UserProfileEventDelegate OptionsChanged;

        /// <summary>
        /// A new instance on every read.
        /// </summary>
        [XmlIgnore] public static GameOptions DefaultOptions {
            get {
                return new GameOptions();

            }
        }
    }

}
