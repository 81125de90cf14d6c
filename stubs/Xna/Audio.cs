// Stands in for XNA 4.0's Microsoft.Xna.Framework.Audio (SoundEffect and XACT): silent, but it keeps the
// settings put in a sound instance (looping, volume, pitch).
namespace Microsoft.Xna.Framework.Audio
{
    public sealed class SoundEffect
    {
        internal SoundEffect()
        {
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance();
        }
    }

    public sealed class SoundEffectInstance
    {
        internal SoundEffectInstance()
        {
        }

        public bool IsLooped { get; set; }

        public float Pitch { get; set; }

        public float Volume { get; set; }

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public sealed class AudioCategory
    {
        internal AudioCategory()
        {
        }

        public void SetVolume(float volume)
        {
        }
    }

    // The settings file is not read: any category name gives a category.
    public class AudioEngine
    {
        public AudioEngine(string settingsFile)
        {
        }

        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory();
        }

        public void Update()
        {
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        public void PlayCue(string name)
        {
        }

        public void PlayCue(string name, AudioListener listener, AudioEmitter emitter)
        {
        }
    }

    public class AudioEmitter
    {
    }

    public class AudioListener
    {
    }
}
