// Stands in for XNA 4.0's Microsoft.Xna.Framework.Input: Keyboard and Mouse report the game window's keys
// and mouse (fed by GameWindow); GamePad reports no pad connected.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    // Same numeric values as System.Windows.Forms.Keys, so a window KeyCode maps directly.
    public enum Keys
    {
        /// <summary>
        /// Only these keys are defined, a subset of XNA's Keys, whose numbers they match.
        /// </summary>
        Enter = 13,
        Escape = 27,
        Space = 32,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        Delete = 46,
        D1 = 49,
        D2 = 50,
        D3 = 51,
        D4 = 52,
        D5 = 53,
        D6 = 54,
        D7 = 55,
        D8 = 56,
        A = 65,
        C = 67,
        F = 70,
        G = 71,
        I = 73,
        L = 76,
        M = 77,
        P = 80,
        R = 82,
        S = 83,
        T = 84,
        V = 86,
        W = 87,
        F1 = 112,
        F10 = 121,
        LeftShift = 160,
        RightShift = 161,
        LeftControl = 162,
        RightControl = 163,
        LeftAlt = 164,
        RightAlt = 165
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct KeyboardState
    {
        private readonly Keys[] pressed;

        internal KeyboardState(Keys[] pressed)
        {
            this.pressed = pressed;
        }

        public bool IsKeyDown(Keys key)
        {
            return pressed != null && System.Array.IndexOf(pressed, key) >= 0;
        }

        public Keys[] GetPressedKeys()
        {
            return pressed == null ? new Keys[0] : (Keys[])pressed.Clone();
        }
    }

    public static class Keyboard
    {
        private static readonly HashSet<Keys> down = new HashSet<Keys>();

        /// <summary>
        /// Reports only keys recorded through SetKey or SetPressedKeys, not the system keyboard
        /// that XNA reads.
        /// </summary>
        public static KeyboardState GetState()
        {
            lock (down)
            {
                Keys[] keys = new Keys[down.Count];
                down.CopyTo(keys);
                return new KeyboardState(keys);
            }
        }

        // Seam for tests: replaces the pressed-key set, as the window's key events would.
        public static void SetPressedKeys(params Keys[] keys)
        {
            lock (down)
            {
                down.Clear();
                down.UnionWith(keys);
            }
        }

        internal static void SetKey(Keys key, bool isDown)
        {
            lock (down)
            {
                if (isDown)
                    down.Add(key);
                else
                    down.Remove(key);
            }
        }
    }

    public struct MouseState
    {
        /// <summary>
        /// XNA's MouseState also carries a scroll wheel value and XButton1 and XButton2, and its
        /// constructor takes eight values; this one has five.
        /// </summary>
        public MouseState(int x, int y, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton)
        {
            X = x;
            Y = y;
            LeftButton = leftButton;
            MiddleButton = middleButton;
            RightButton = rightButton;
        }

        public int X { get; }
        public int Y { get; }
        public ButtonState LeftButton { get; }
        public ButtonState MiddleButton { get; }
        public ButtonState RightButton { get; }
    }

    public static class Mouse
    {
        private static MouseState state;

        /// <summary>
        /// Until Set is first called, this gives (0, 0) with every button released, rather than the
        /// system mouse that XNA reads.
        /// </summary>
        public static MouseState GetState()
        {
            return state;
        }

        internal static void Set(MouseState value)
        {
            state = value;
        }
    }

    public struct GamePadButtons
    {
        public ButtonState A { get; }
        public ButtonState B { get; }
        public ButtonState X { get; }
        public ButtonState Y { get; }
        public ButtonState Back { get; }
        public ButtonState Start { get; }
        public ButtonState LeftShoulder { get; }
        public ButtonState RightShoulder { get; }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get; }
        public ButtonState Down { get; }
        public ButtonState Left { get; }
        public ButtonState Right { get; }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; }
        public Vector2 Right { get; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; }
        public float Right { get; }
    }

    // Always the state of a disconnected pad: nothing pressed, sticks centred, triggers released.
    public struct GamePadState
    {
        public bool IsConnected { get { return false; } }
        public GamePadButtons Buttons { get; }
        public GamePadDPad DPad { get; }
        public GamePadThumbSticks ThumbSticks { get; }
        public GamePadTriggers Triggers { get; }
    }

    public static class GamePad
    {
        /// <summary>
        /// playerIndex is ignored here, unlike XNA, which reads that player's controller.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState();
        }
    }
}
