using System;
using Microsoft.Xna.Framework;

namespace Shared.Input
{
    /// <summary>
    /// A snapshot of one pad this frame: which pad (GamePadOne..GamePadFour, in both playerIndex
    /// and inputType), the frame's elapsed seconds, the sticks (up is +Y) and the held DPad and
    /// shoulder buttons.
    /// </summary>
    public class GamePadEventArgs : EventArgs
    {
        public InputType playerIndex;
        public InputType inputType;
        public float timeElapsed;
        public Vector2 leftThumbStick;
        public Vector2 rightThumbStick;
        public bool DPadUp;
        public bool DPadDown;
        public bool DPadLeft;
        public bool DPadRight;
        public bool leftShoulder;
        public bool rightShoulder;
    }
}
