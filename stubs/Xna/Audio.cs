// Stands in for XNA 4.0's Microsoft.Xna.Framework.Audio (SoundEffect and XACT): silent, but it keeps the
// settings put in it (looping, volume, pitch, category volume).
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
            Volume = 1.0f;
        }

        // The volume last set (stand-in only: XACT does not read it back).
        public float Volume { get; private set; }

        public void SetVolume(float volume)
        {
            Volume = volume;
        }
    }

    // The settings file is not read: any category name gives a category, the same name the same one.
    public class AudioEngine
    {
        private readonly System.Collections.Generic.Dictionary<string, AudioCategory> categories =
            new System.Collections.Generic.Dictionary<string, AudioCategory>();

        public AudioEngine(string settingsFile)
        {
        }

        public AudioCategory GetCategory(string name)
        {
            AudioCategory category;
            if (!categories.TryGetValue(name, out category))
            {
                category = new AudioCategory();
                categories.Add(name, category);
            }
            return category;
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
