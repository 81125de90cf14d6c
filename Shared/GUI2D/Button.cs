/*
 * Loads its textures in LoadResources and chooses one each frame from the pressed and focused
 * flags. On Activate it subscribes to keyboard releases and A-button releases. Both handlers lead
 * into Press, which checks enabled, focus and ValidInputTypes before it acts. The pressed look
 * stays until LoseFocus or the next Activate clears it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.Input;

namespace Shared.GUI2D
{
    /// <summary>
    /// A texture button with a normal, a focused and a pressed look, its top-left corner at a
    /// normalized position. While focused, Enter (when the keyboard is a valid input) or A on a
    /// valid pad presses it: it shows the pressed look, plays ButtonPressSound and raises
    /// ButtonPressedEvent.
    /// </summary>
    public class Button : BasicControl
    {
        /// <summary>
        /// Texture order matters: Render uses index 0 for normal, 1 for focused and 2 for pressed,
        /// so at least three assets are needed.
        /// </summary>
        private string[] textureAssets;
        private Texture2D[] textures;
        private Vector2 pos;
        private bool pressed;

        public Button(Screen screen, string[] textureAssets, Vector2 pos)
            : base(screen)
        {
            this.textureAssets = textureAssets;
            this.pos = pos;
        }

        public string ButtonPressSound { get; set; }
        /// <summary>
        /// Must be set before an Enter or A release reaches a focused, enabled button, because
        /// Press calls Contains on it.
        /// </summary>
        public List<InputType> ValidInputTypes { get; set; }

        public event EventHandler ButtonPressedEvent;

        public override void LoadResources()
        {
            textures = new Texture2D[textureAssets.Length];
            for (int i = 0; i < textureAssets.Length; i++)
            {
                textures[i] = screen.ContentManager.Load<Texture2D>(textureAssets[i]);
            }
        }

        public override void Activate(InputType inputType)
        {
            pressed = false;
            base.Activate(inputType);
        }

        public override void LoseFocus()
        {
            pressed = false;
            base.LoseFocus();
        }

        public override void Render(float elapsedInSecs)
        {
            if (!visible)
                return;

            // Pressed takes precedence over focused, and focused takes precedence over normal.
            Texture2D texture = textures[pressed ? 2 : (focused ? 1 : 0)];
            // The position is the texture's top-left corner, and the texture is drawn at its own
            // pixel size.
            screen.SpriteBatch.Draw(texture, ToPixels(pos), Color.White);
        }

        public override void RegisterCallbacks()
        {
            screen.InputManager.KeyReleasedEvent += OnKeyReleased;
            screen.InputManager.AGamePadButtonReleasedEvent += OnAGamePadButtonReleased;
        }

        public override void UnregisterCallbacks()
        {
            screen.InputManager.KeyReleasedEvent -= OnKeyReleased;
            screen.InputManager.AGamePadButtonReleasedEvent -= OnAGamePadButtonReleased;
        }

        private void OnKeyReleased(object sender, KeyEventArgs args)
        {
            if (args.key == Keys.Enter)
            {
                Press(InputType.Keyboard);
            }
        }

        private void OnAGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            // The pad's player index serves as the source input type, so ValidInputTypes filters
            // pads in the same way it filters the keyboard.
            Press(args.playerIndex);
        }

        private void Press(InputType source)
        {
            // For example, with ValidInputTypes holding only InputType.Keyboard, an A release from
            // any pad is ignored.
            if (!enabled || !focused || !ValidInputTypes.Contains(source))
                return;

            pressed = true;
            // The sound plays only when a cue name is set and the shared audio manager exists; the
            // event is raised in either case.
            if (ButtonPressSound != null && GUIAudioManager.Instance != null)
            {
                GUIAudioManager.Instance.PlayCue(ButtonPressSound);
            }
            if (ButtonPressedEvent != null)
            {
                ButtonPressedEvent(this, EventArgs.Empty);
            }
        }
    }
}
