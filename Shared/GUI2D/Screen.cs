using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Shared.Input;

namespace Shared.GUI2D
{
    /// <summary>
    /// A page of controls drawn over an optional background image. Activate hands the input type
    /// to every control and then lets the screen subscribe to input in RegisterCallbacks;
    /// Deactivate undoes both. Focus between controls is moved by the derived screens.
    /// </summary>
    public class Screen
    {
        private List<IControl> controls = new List<IControl>();

        public Screen(ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect, string name)
        {
            ContentManager = content;
            GraphicsDevice = graphics;
            SpriteBatch = spriteBatch;
            InputManager = inputManager;
            WindowRect = windowRect;
            // Drawn untinted unless a screen fades it.
            BackgroundImageColorMask = Color.White;
        }

        public ContentManager ContentManager { get; private set; }
        public GraphicsDevice GraphicsDevice { get; private set; }
        public SpriteBatch SpriteBatch { get; private set; }
        public InputManager InputManager { get; private set; }
        public Rectangle WindowRect { get; protected set; }
        public bool Active { get; private set; }
        public Texture2D BackgroundImage { get; set; }
        public Color BackgroundImageColorMask { get; set; }

        public List<IControl> Controls
        {
            get { return controls; }
        }

        /// <summary>
        /// The control is neither loaded nor activated here: controls added after LoadResources
        /// (message boxes) are loaded and shown by their callers.
        /// </summary>
        public void AddControl(IControl control)
        {
            controls.Add(control);
        }

        public void RemoveControl(IControl control)
        {
            controls.Remove(control);
        }

        /// <summary>
        /// Leaves BackgroundImage alone: screens load it before or after calling this.
        /// </summary>
        public virtual void LoadResources()
        {
            foreach (IControl control in controls)
            {
                control.LoadResources();
            }
        }

        /// <summary>
        /// Active is still false while the controls are activated and becomes true before
        /// RegisterCallbacks. Focus is left as the screen set it.
        /// </summary>
        public virtual void Activate(InputType inputType)
        {
            foreach (IControl control in controls.ToArray())
            {
                control.Activate(inputType);
            }
            Active = true;
            RegisterCallbacks();
        }

        public virtual void Deactivate()
        {
            UnregisterCallbacks();
            foreach (IControl control in controls.ToArray())
            {
                control.Deactivate();
            }
            Active = false;
        }

        /// <summary>
        /// Walks a copy of the list, as a control's update may close a message box that removes
        /// itself.
        /// </summary>
        public virtual void Update(float elapsedInSecs)
        {
            foreach (IControl control in controls.ToArray())
            {
                control.Update(elapsedInSecs);
            }
        }

        /// <summary>
        /// Draws into whatever render target is set, background first and then the controls in
        /// the order they were added, so a message box added last is on top.
        /// </summary>
        public virtual void Render(float elapsedInSecs)
        {
            SpriteBatch.Begin();
            RenderBackground(elapsedInSecs);
            foreach (IControl control in controls)
            {
                if (control.Visible)
                {
                    control.Render(elapsedInSecs);
                }
            }
            SpriteBatch.End();
        }

        protected virtual void RenderBackground(float elapsedInSecs)
        {
            if (BackgroundImage != null)
            {
                SpriteBatch.Draw(BackgroundImage, WindowRect, BackgroundImageColorMask);
            }
        }

        protected virtual void RegisterCallbacks()
        {
        }

        protected virtual void UnregisterCallbacks()
        {
        }

        public virtual void OnGamePadUpdateEvent(object sender, GamePadEventArgs args)
        {
        }

        public virtual void OnGamePadBButtonReleasedEvent(object sender, GamePadEventArgs args)
        {
        }
    }
}
