using Microsoft.Xna.Framework;
using Shared.Input;

namespace Shared.GUI2D
{
    /// <summary>
    /// Base of the controls a screen holds. Positions are normalized to the screen's WindowRect
    /// and turned into pixels at draw time; controls draw inside the screen's SpriteBatch.Begin/End.
    /// </summary>
    public abstract class BasicControl : IControl
    {
        protected Screen screen;
        protected InputType inputType;
        protected bool enabled = true;
        protected bool visible = true;
        protected bool focused = false;

        protected BasicControl(Screen screen)
        {
            this.screen = screen;
        }

        public InputType InputType
        {
            get { return inputType; }
            set { inputType = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public bool Focus
        {
            get { return focused; }
        }

        public virtual void LoadResources()
        {
        }

        public virtual void Activate(InputType inputType)
        {
            this.inputType = inputType;
            RegisterCallbacks();
        }

        public virtual void Deactivate()
        {
            UnregisterCallbacks();
        }

        public virtual void Update(float elapsedInSecs)
        {
        }

        public virtual void Render(float elapsedInSecs)
        {
        }

        public virtual void GainFocus()
        {
            focused = true;
        }

        public virtual void LoseFocus()
        {
            focused = false;
        }

        public virtual void RegisterCallbacks()
        {
        }

        public virtual void UnregisterCallbacks()
        {
        }

        /// <summary>
        /// A normalized position in pixels of the screen's window.
        /// </summary>
        protected Vector2 ToPixels(Vector2 normalizedPos)
        {
            Rectangle rect = screen.WindowRect;
            return new Vector2(rect.X + rect.Width * normalizedPos.X, rect.Y + rect.Height * normalizedPos.Y);
        }

        /// <summary>
        /// The top-left corner of something of the given size whose anchor point is at pos.
        /// </summary>
        protected static Vector2 TopLeftOf(Vector2 pos, Vector2 size, GUILocation location)
        {
            switch (location)
            {
                case GUILocation.Center:
                    return pos - size * 0.5f;
                case GUILocation.UpperRight:
                    return new Vector2(pos.X - size.X, pos.Y);
                case GUILocation.TOP_CENTERED:
                    return new Vector2(pos.X - size.X * 0.5f, pos.Y);
                default:
                    return pos;
            }
        }
    }
}
