using System;
using Microsoft.Xna.Framework.Input;

namespace Shared.Input
{
    /// <summary>
    /// A released key, with the Ctrl, Alt and Shift state (left or right) it was released with.
    /// </summary>
    public class KeyEventArgs : EventArgs
    {
        public Keys key;
        public bool controlPressed;
        public bool altPressed;
        public bool shiftPressed;
    }
}
