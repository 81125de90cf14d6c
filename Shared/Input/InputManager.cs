/*
 * Turns per-frame polling of the keyboard, four pads and mouse into events by comparing each
 * device's state with the copy kept from the previous Update. Update must run once per frame,
 * because every release is found by comparing two consecutive polls. Each helper stores the new
 * state before raising anything, so the next frame compares against this one even if a handler
 * throws. The pad and mouse argument objects are created once and refilled every frame, so a
 * handler that keeps one will see later values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Shared.Input
{
    /// <summary>
    /// Polls the keyboard, the four pads and the mouse once a frame and raises events for what
    /// changed since the previous frame. Each event is raised from the handlers subscribed when it
    /// fires, so a handler may subscribe or unsubscribe others while it runs.
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Pads are polled by index 0 to 3, cast both to PlayerIndex and to InputType.
        /// </summary>
        private const int NumGamePads = 4;

        private Rectangle screenRect;
        private KeyboardState previousKeyboard;
        /// <summary>
        /// Default states have every button released, so the first frame cannot report a release.
        /// </summary>
        private GamePadState[] previousGamePads = new GamePadState[NumGamePads];
        /// <summary>
        /// One reused args object per pad, refilled only while that pad is connected.
        /// </summary>
        private GamePadEventArgs[] gamePadArgs = new GamePadEventArgs[NumGamePads];
        private Point previousMousePos;
        private MouseEventArgs mouseArgs = new MouseEventArgs();

        public event OnKeyEvent KeyReleasedEvent;

        public event OnGamePadEvent AGamePadButtonReleasedEvent;
        public event OnGamePadEvent BGamePadButtonReleasedEvent;
        public event OnGamePadEvent XGamePadButtonReleasedEvent;
        public event OnGamePadEvent YGamePadButtonReleasedEvent;
        public event OnGamePadEvent BackGamePadButtonReleasedEvent;
        public event OnGamePadEvent StartGamePadButtonReleasedEvent;
        // Raised every frame for every connected pad, idle or not.
        public event OnGamePadEvent GamePadUpdateEvent;

        public event OnMouseEvent MouseUpdateEvent;

        /// <summary>
        /// MouseUpdateEvent is raised every frame only while this is set.
        /// </summary>
        public bool MouseEnabled { get; set; }

        /// <summary>
        /// The mouse position is reported clamped to the screen rectangle.
        /// </summary>
        public InputManager(Rectangle screenRect)
        {
            this.screenRect = screenRect;
            this.MouseEnabled = true;
            for (int i = 0; i < NumGamePads; ++i)
            {
                this.gamePadArgs[i] = new GamePadEventArgs();
                // The casts assume InputType's first four values are the pads in index order.
                this.gamePadArgs[i].playerIndex = (InputType)i;
                this.gamePadArgs[i].inputType = (InputType)i;
            }
        }

        public void Update(float dt)
        {
            // Within one frame, keyboard events come first, then pads 0 to 3, then the mouse.
            UpdateKeyboard();
            for (int i = 0; i < NumGamePads; ++i)
            {
                UpdateGamePad(i, dt);
            }
            UpdateMouse();
        }

        /// <summary>
        /// A key down last frame and up now is released; the modifiers are those held with it last
        /// frame, so a combination let go all at once keeps them.
        /// </summary>
        private void UpdateKeyboard()
        {
            KeyboardState current = Keyboard.GetState();
            KeyboardState previous = this.previousKeyboard;
            this.previousKeyboard = current;

            // Only keys held at the previous poll are checked, so a key pressed and let go between
            // two polls raises nothing.
            foreach (Keys key in previous.GetPressedKeys())
            {
                if (current.IsKeyDown(key))
                    continue;

                KeyEventArgs args = new KeyEventArgs();
                args.key = key;
                // Modifiers come from the previous state. For example, Ctrl+S let go together:
                // previous holds both keys, so S is reported with controlPressed true, and so is
                // LeftControl's own release.
                args.controlPressed = previous.IsKeyDown(Keys.LeftControl) || previous.IsKeyDown(Keys.RightControl);
                args.altPressed = previous.IsKeyDown(Keys.LeftAlt) || previous.IsKeyDown(Keys.RightAlt);
                args.shiftPressed = previous.IsKeyDown(Keys.LeftShift) || previous.IsKeyDown(Keys.RightShift);

                // Copying the delegate first means handlers added or removed during the call take
                // effect next time.
                OnKeyEvent handlers = KeyReleasedEvent;
                if (handlers != null)
                    handlers(this, args);
            }
        }

        private void UpdateGamePad(int index, float dt)
        {
            GamePadState current = GamePad.GetState((PlayerIndex)index);
            GamePadState previous = this.previousGamePads[index];
            // Saved before the connection check, so a disconnected pad's state still becomes the
            // baseline for the next comparison.
            this.previousGamePads[index] = current;
            if (!current.IsConnected)
                return;

            // While a pad is disconnected nothing is written here, so these args keep their last
            // values.
            GamePadEventArgs args = this.gamePadArgs[index];
            args.timeElapsed = dt;
            args.leftThumbStick = current.ThumbSticks.Left;
            args.rightThumbStick = current.ThumbSticks.Right;
            args.DPadUp = current.DPad.Up == ButtonState.Pressed;
            args.DPadDown = current.DPad.Down == ButtonState.Pressed;
            args.DPadLeft = current.DPad.Left == ButtonState.Pressed;
            args.DPadRight = current.DPad.Right == ButtonState.Pressed;
            args.leftShoulder = current.Buttons.LeftShoulder == ButtonState.Pressed;
            args.rightShoulder = current.Buttons.RightShoulder == ButtonState.Pressed;

            // Raised before any release event, so update handlers see the frame's sticks first.
            Raise(GamePadUpdateEvent, args);

            GamePadButtons now = current.Buttons;
            GamePadButtons before = previous.Buttons;
            // Holding a button raises nothing; only the frame it goes from pressed to released
            // does.
            if (Released(before.A, now.A))
                Raise(AGamePadButtonReleasedEvent, args);
            if (Released(before.B, now.B))
                Raise(BGamePadButtonReleasedEvent, args);
            if (Released(before.X, now.X))
                Raise(XGamePadButtonReleasedEvent, args);
            if (Released(before.Y, now.Y))
                Raise(YGamePadButtonReleasedEvent, args);
            if (Released(before.Back, now.Back))
                Raise(BackGamePadButtonReleasedEvent, args);
            if (Released(before.Start, now.Start))
                Raise(StartGamePadButtonReleasedEvent, args);
        }

        private void UpdateMouse()
        {
            MouseState state = Mouse.GetState();
            // Clamped to the last pixel inside the rectangle. With a 0,0,800,600 rectangle, X = -5
            // becomes 0 and X = 900 becomes 799.
            Point pos = new Point(
                Math.Max(this.screenRect.Left, Math.Min(state.X, this.screenRect.Right - 1)),
                Math.Max(this.screenRect.Top, Math.Min(state.Y, this.screenRect.Bottom - 1)));
            Point previous = this.previousMousePos;
            // Stored before the MouseEnabled check, so re-enabling the mouse does not report a
            // jump from a stale position.
            this.previousMousePos = pos;
            if (!this.MouseEnabled)
                return;

            this.mouseArgs.X = pos.X;
            this.mouseArgs.Y = pos.Y;
            // PreviousPos is the clamped position from the previous Update, whether or not that
            // Update raised the event.
            this.mouseArgs.PreviousPos = previous;
            this.mouseArgs.leftButton = state.LeftButton == ButtonState.Pressed;
            this.mouseArgs.rightButton = state.RightButton == ButtonState.Pressed;
            this.mouseArgs.middleButton = state.MiddleButton == ButtonState.Pressed;

            OnMouseEvent handlers = MouseUpdateEvent;
            if (handlers != null)
                handlers(this, this.mouseArgs);
        }

        private static bool Released(ButtonState before, ButtonState now)
        {
            // Pressed to Released is the only pair that counts; Released to Pressed is ignored.
            return before == ButtonState.Pressed && now == ButtonState.Released;
        }

        /// <summary>
        /// The delegate is passed by value, so the handler list is fixed when Raise is called.
        /// </summary>
        private void Raise(OnGamePadEvent handlers, GamePadEventArgs args)
        {
            if (handlers != null)
                handlers(this, args);
        }
    }
}
