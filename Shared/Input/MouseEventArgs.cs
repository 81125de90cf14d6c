using System;
using Microsoft.Xna.Framework;

namespace Shared.Input
{
    /// <summary>
    /// The cursor now and at the previous update, in screen pixels, and the held buttons.
    /// </summary>
    public class MouseEventArgs : EventArgs
    {
        public int X;
        public int Y;
        public Point PreviousPos;
        public bool leftButton;
        public bool rightButton;
        public bool middleButton;
    }
}
