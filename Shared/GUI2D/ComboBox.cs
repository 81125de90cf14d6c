/*
 * Holds a list of strings and an index into it that is clamped to the list, and draws a filled box
 * with the current element centred in it. On Activate it subscribes to keyboard releases and
 * per-frame pad updates. Both handlers act only while the box is enabled, focused and matching the
 * input type stored at Activate. Both go through Step, which clamps through SelectedIndex and
 * plays the change sound only when the index actually moved. The pad hold state resets on Activate
 * and whenever the stick returns to centre.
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
    /// Shows one element of a list in a box; while focused, Left/Right (keyboard input) or the
    /// stick or D-pad of its pad step the selection, stopping at both ends. Holding a direction
    /// steps once after StepDelayFirstTime and then every StepDelay seconds.
    /// </summary>
    public class ComboBox : BasicControl
    {
        /// <summary>
        /// At 60 updates a second, a held direction first steps after about 0.07 s and then about
        /// every 0.52 s, because each threshold must be exceeded, not just reached.
        /// </summary>
        private const float StepDelayFirstTime = 0.05f;
        private const float StepDelay = 0.5f;

        private Vector2 pos;
        private Vector2 size;
        private string fontAsset;
        private SpriteFont font;
        private Color backgroundColor;
        private Color textColor;
        private List<string> elements;
        private int selectedIndex;
        private float timeHoldingDirection;
        private bool repeating;

        public ComboBox(Screen screen, Vector2 pos, Vector2 size, string fontAsset, Color backgroundColor, Color textColor, List<string> elements)
            : base(screen)
        {
            this.pos = pos;
            this.size = size;
            this.fontAsset = fontAsset;
            this.backgroundColor = backgroundColor;
            this.textColor = textColor;
            this.elements = elements;
        }

        public string SelectedElemChangedSound { get; set; }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            // Clamps to the list: with 5 elements, 7 becomes 4 and -1 becomes 0.
            set { selectedIndex = Math.Max(0, Math.Min(value, elements.Count - 1)); }
        }

        public string SelectedElement
        {
            get { return elements[selectedIndex]; }
        }

        public override void LoadResources()
        {
            font = screen.ContentManager.Load<SpriteFont>(fontAsset);
        }

        public override void Activate(InputType inputType)
        {
            timeHoldingDirection = 0.0f;
            repeating = false;
            base.Activate(inputType);
        }

        public override void Render(float elapsedInSecs)
        {
            if (!visible)
                return;

            Vector2 topLeft = ToPixels(pos);
            // The size is converted as the far corner minus the near corner, so it scales with the
            // window in the same way as the position.
            Vector2 pixelSize = ToPixels(pos + size) - topLeft;
            Rectangle box = new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)pixelSize.X, (int)pixelSize.Y);
            screen.SpriteBatch.Draw(PlainColorTexture.PlainTexture, box, backgroundColor);

            // The arrows appear only while focused, and the width is measured including them, so
            // the centring accounts for them.
            string text = focused ? "< " + SelectedElement + " >" : SelectedElement;
            Vector2 textSize = font.MeasureString(text);
            // Half of the leftover space on each axis goes before the text, which centres it in
            // the box.
            screen.SpriteBatch.DrawString(font, text, topLeft + (pixelSize - textSize) * 0.5f, textColor);
        }

        public override void RegisterCallbacks()
        {
            screen.InputManager.KeyReleasedEvent += OnKeyReleased;
            screen.InputManager.GamePadUpdateEvent += OnGamePadUpdate;
        }

        public override void UnregisterCallbacks()
        {
            screen.InputManager.KeyReleasedEvent -= OnKeyReleased;
            screen.InputManager.GamePadUpdateEvent -= OnGamePadUpdate;
        }

        private void OnKeyReleased(object sender, KeyEventArgs args)
        {
            // Each key release steps once; the keyboard path has no hold repeat.
            if (!enabled || !focused || inputType != InputType.Keyboard)
                return;

            if (args.key == Keys.Left)
                Step(-1);
            else if (args.key == Keys.Right)
                Step(1);
        }

        private void OnGamePadUpdate(object sender, GamePadEventArgs args)
        {
            if (!enabled || !focused || inputType != args.playerIndex)
                return;

            int direction = 0;
            // Right is tested first, so when both directions read as pressed, the box steps right.
            if (args.leftThumbStick.X > 0.5f || args.DPadRight)
                direction = 1;
            else if (args.leftThumbStick.X < -0.5f || args.DPadLeft)
                direction = -1;

            // Releasing resets the hold state, so the next push again waits only the short first
            // delay.
            if (direction == 0)
            {
                timeHoldingDirection = 0.0f;
                repeating = false;
                return;
            }

            timeHoldingDirection += args.timeElapsed;
            // The first step of a hold uses StepDelayFirstTime, and every later step uses
            // StepDelay.
            if (timeHoldingDirection > (repeating ? StepDelay : StepDelayFirstTime))
            {
                Step(direction);
                // The timer restarts from zero instead of carrying over the excess, so each
                // interval is measured afresh.
                timeHoldingDirection = 0.0f;
                repeating = true;
            }
        }

        private void Step(int direction)
        {
            int previous = selectedIndex;
            // Assigning through the property clamps the index, so stepping past either end leaves
            // it unchanged.
            SelectedIndex = selectedIndex + direction;
            // Comparing with the previous index keeps the sound silent when a step is blocked at
            // an end.
            if (selectedIndex != previous && SelectedElemChangedSound != null && GUIAudioManager.Instance != null)
            {
                GUIAudioManager.Instance.PlayCue(SelectedElemChangedSound);
            }
        }
    }
}
