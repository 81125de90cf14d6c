/*
 * Defines a two-button modal message box for a GUI screen: its button sets, the answer it reports,
 * and the event that carries that answer. The box measures and draws itself from the font loaded
 * in LoadResources, so that must run before it is rendered. ShowDialog takes focus away from the
 * screen's other controls and then activates the box. Input handlers move the highlight or pick an
 * answer, and Exit undoes all of this before notifying listeners.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.Input;

namespace Shared.GUI2D
{
    public enum MessageBoxButtons
    {
        /// <summary>
        /// Both button sets put the confirming answer first and the declining one second, which the
        /// Escape and B handlers rely on.
        /// </summary>
        OkAndCancel,
        YesNo,
    }

    public enum MessageBoxExitMessage
    {
        Ok,
        Cancel,
        Yes,
        No,
    }

    public class MessageBoxExitArgs : EventArgs
    {
        /// <summary>
        /// The answer the user picked, one of the two values of the shown button set.
        /// </summary>
        public MessageBoxExitMessage exitMessage;

        public MessageBoxExitArgs(MessageBoxExitMessage exitMessage)
        {
            this.exitMessage = exitMessage;
        }
    }

    public delegate void OnExitMessageBox(object sender, MessageBoxExitArgs args);

    /// <summary>
    /// A text panel with two buttons (Ok/Cancel or Yes/No) over a pixel rectangle. ShowDialog
    /// listens to one input type only: Left/Right (stick or D-pad on a pad) move the highlight,
    /// Enter or A picks the highlighted button, Escape or B picks Cancel/No. While it is shown the
    /// screen's focused controls lose their focus, so the key that answers the box does not also
    /// reach them. Picking unsubscribes the box, hides it, gives that focus back and raises
    /// ExitMessageBoxEvent; the caller removes it from its screen.
    /// </summary>
    public class MessageBox : BasicControl
    {
        private const string FontAsset = "Fonts/MessagesFont";
        private static readonly Color PanelColor = new Color(0.0f, 0.0f, 0.0f, 0.8f);
        private static readonly Color TextColor = Color.White;
        private static readonly Color HighlightColor = Color.Yellow;

        private Rectangle rect;
        private string[] lines;
        /// <summary>
        /// Always two entries: index 0 confirms, index 1 declines.
        /// </summary>
        private MessageBoxExitMessage[] choices;
        private int highlighted;
        /// <summary>
        /// Last stick or D-pad direction seen (-1, 0 or 1), used so that a held push counts only
        /// once.
        /// </summary>
        private int padDirection;
        private SpriteFont font;
        /// <summary>
        /// Controls whose focus ShowDialog took, so that Exit can give it back to exactly these.
        /// </summary>
        private List<BasicControl> unfocusedControls = new List<BasicControl>();

        public MessageBox(Screen screen, Rectangle rect, string text, MessageBoxButtons buttons)
            : base(screen)
        {
            this.rect = rect;
            // The text is split on '\n' only, and each piece is drawn as one centred line.
            lines = text.Split('\n');
            if (buttons == MessageBoxButtons.YesNo)
                choices = new MessageBoxExitMessage[] { MessageBoxExitMessage.Yes, MessageBoxExitMessage.No };
            else
                choices = new MessageBoxExitMessage[] { MessageBoxExitMessage.Ok, MessageBoxExitMessage.Cancel };
        }

        public event OnExitMessageBox ExitMessageBoxEvent;

        public override void LoadResources()
        {
            // font stays null until this runs, and both Render and DrawCentered use it.
            font = screen.ContentManager.Load<SpriteFont>(FontAsset);
        }

        /// <summary>
        /// Shows the box with its first button highlighted and starts listening to inputType.
        /// </summary>
        public void ShowDialog(InputType inputType)
        {
            highlighted = 0;
            // Resetting this means a stick already pushed when the box opens counts as a new push
            // on the first update.
            padDirection = 0;
            visible = true;
            // Controls are skipped if they are not BasicControls, are this box itself, or are not
            // focused.
            foreach (IControl control in screen.Controls)
            {
                BasicControl basicControl = control as BasicControl;
                if (basicControl != null && basicControl != this && basicControl.Focus)
                {
                    basicControl.LoseFocus();
                    unfocusedControls.Add(basicControl);
                }
            }
            // Activation comes after the focus has been taken, so the box is the only listener
            // left when input starts arriving.
            Activate(inputType);
        }

        public override void Render(float elapsedInSecs)
        {
            if (!visible)
                return;

            screen.SpriteBatch.Draw(PlainColorTexture.PlainTexture, rect, PanelColor);

            // The height of "A" serves as the line height, both for spacing the lines and for
            // placing the buttons.
            float lineHeight = font.MeasureString("A").Y;
            // Text starts one line below the panel's top edge.
            float y = rect.Y + lineHeight;
            foreach (string line in lines)
            {
                DrawCentered(line, rect.X + rect.Width * 0.5f, y, TextColor);
                y += lineHeight;
            }

            // Buttons sit two line heights above the bottom edge, with y as the top of their text.
            float buttonsY = rect.Bottom - 2.0f * lineHeight;
            for (int i = 0; i < choices.Length; i++)
            {
                // Buttons are spaced at (i+1)/(n+1) of the width: with X=100 and Width=300, the
                // two buttons are centred at x=200 and x=300.
                float x = rect.X + rect.Width * (i + 1) / (choices.Length + 1.0f);
                DrawCentered(choices[i].ToString(), x, buttonsY, i == highlighted ? HighlightColor : TextColor);
            }
        }

        public override void RegisterCallbacks()
        {
            screen.InputManager.KeyReleasedEvent += OnKeyReleased;
            screen.InputManager.AGamePadButtonReleasedEvent += OnAGamePadButtonReleased;
            screen.InputManager.BGamePadButtonReleasedEvent += OnBGamePadButtonReleased;
            screen.InputManager.GamePadUpdateEvent += OnGamePadUpdate;
        }

        public override void UnregisterCallbacks()
        {
            screen.InputManager.KeyReleasedEvent -= OnKeyReleased;
            screen.InputManager.AGamePadButtonReleasedEvent -= OnAGamePadButtonReleased;
            screen.InputManager.BGamePadButtonReleasedEvent -= OnBGamePadButtonReleased;
            screen.InputManager.GamePadUpdateEvent -= OnGamePadUpdate;
        }

        private void OnKeyReleased(object sender, KeyEventArgs args)
        {
            if (inputType != InputType.Keyboard)
                return;

            switch (args.key)
            {
                case Keys.Left:
                    Move(-1);
                    break;
                case Keys.Right:
                    Move(1);
                    break;
                case Keys.Enter:
                    Exit(choices[highlighted]);
                    break;
                case Keys.Escape:
                    // Escape always picks the second choice, Cancel or No, whatever is
                    // highlighted.
                    Exit(choices[1]);
                    break;
            }
        }

        private void OnAGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            if (inputType == args.playerIndex)
                Exit(choices[highlighted]);
        }

        private void OnBGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            if (inputType == args.playerIndex)
                Exit(choices[1]);
        }

        /// <summary>
        /// One step per push of the stick or D-pad: it must come back to the middle before the
        /// next step.
        /// </summary>
        private void OnGamePadUpdate(object sender, GamePadEventArgs args)
        {
            if (inputType != args.playerIndex)
                return;

            int direction = 0;
            if (args.leftThumbStick.X > 0.5f || args.DPadRight)
                direction = 1;
            else if (args.leftThumbStick.X < -0.5f || args.DPadLeft)
                direction = -1;

            // Holding right gives direction 1 on every frame, but only the first frame differs
            // from padDirection. Releasing resets it to 0, so the next push moves again, and
            // swinging straight from right to left also moves.
            if (direction != padDirection && direction != 0)
                Move(direction);
            padDirection = direction;
        }

        private void Move(int direction)
        {
            // The highlight is clamped to the choices: at index 1, moving right gives min(2, 1) =
            // 1 and stays there.
            highlighted = Math.Max(0, Math.Min(highlighted + direction, choices.Length - 1));
        }

        private void Exit(MessageBoxExitMessage message)
        {
            // Unsubscribing first stops any further input events from reaching a box that is
            // closing.
            UnregisterCallbacks();
            visible = false;
            foreach (BasicControl control in unfocusedControls)
            {
                control.GainFocus();
            }
            // Clearing the list keeps a later ShowDialog from refocusing controls that were saved
            // for an earlier one.
            unfocusedControls.Clear();
            // Listeners are raised last, after the box is hidden and focus is restored, so a
            // handler can remove the box or open another one.
            if (ExitMessageBoxEvent != null)
                ExitMessageBoxEvent(this, new MessageBoxExitArgs(message));
        }

        private void DrawCentered(string text, float centerX, float y, Color color)
        {
            Vector2 size = font.MeasureString(text);
            // Only x is centred; y is the top of the text.
            screen.SpriteBatch.DrawString(font, text, new Vector2(centerX - size.X * 0.5f, y), color);
        }
    }
}
