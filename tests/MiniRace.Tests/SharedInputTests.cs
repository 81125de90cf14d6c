/*
 * The input manager must raise KeyReleasedEvent only on the update after a key goes up, carrying
 * the modifiers held then. With the mouse disabled, it must raise no mouse update events.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Shared.Input;
using Xunit;

namespace MiniRace.Tests
{
    public class SharedInputTests
    {
        [Fact]
        public void KeyReleasedEventFiresOnReleaseWithTheModifiersHeld()
        {
            var input = new InputManager(new Rectangle(0, 0, 800, 600));
            input.MouseEnabled = false;
            var released = new List<KeyEventArgs>();
            bool mouseEvent = false;
            input.KeyReleasedEvent += (sender, args) => released.Add(args);
            input.MouseUpdateEvent += (sender, args) => mouseEvent = true;

            Keyboard.SetPressedKeys(Keys.LeftControl, Keys.R);
            input.Update(1 / 60f);
            // R is still held, so nothing has been released yet.
            Assert.Empty(released);

            Keyboard.SetPressedKeys(Keys.LeftControl);
            input.Update(1 / 60f);
            // Clearing the keys leaves no key pressed for code that runs later.
            Keyboard.SetPressedKeys();

            KeyEventArgs key = Assert.Single(released);
            Assert.Equal(Keys.R, key.key);
            Assert.True(key.controlPressed);
            Assert.False(key.altPressed || key.shiftPressed);
            Assert.False(mouseEvent);
        }
    }
}
