using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Sound;
using Xunit;

namespace MiniRace.Tests
{
    public class SoundTests
    {
        [Fact]
        public void SoundManagerLoadsItsSoundsAndClampsTheFXVolume()
        {
            SoundManager.Create();
            SoundManager sound = SoundManager.Instance;
            sound.LoadContent(new ContentManager(new GameServiceContainer(), "Content"));
            Assert.NotNull(sound.EngineRevSound);
            Assert.NotNull(sound.CrashSound);
            Assert.NotNull(sound.TyresScreechingSound);

            sound.SetFXVolume(1.5f);
            Assert.Equal(1f, sound.AudioEngine.GetCategory("FX").Volume);
            sound.SetFXVolume(-0.2f);
            Assert.Equal(0f, sound.AudioEngine.GetCategory("FX").Volume);

            SoundManager.Destroy();
            Assert.Null(SoundManager.Instance);
        }
    }
}
