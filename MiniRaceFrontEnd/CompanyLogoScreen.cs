/*
 * Shows a single logo texture through a fixed four-second fade sequence and then reports that it
 * is done. Activate resets the clock and makes the image transparent. Update advances the clock
 * and recomputes the colour mask, and Render draws the texture with that mask over a black clear.
 * The same ScreenFinishedEvent is raised when the sequence ends or when any key or one of the
 * listed pad buttons is released, so the listener decides what comes next.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Shared.GUI2D;
using Shared.Input;

using Graphics;

namespace MiniRaceFrontEnd
{
    public class CompanyLogoScreen : MiniRaceScreen
    {
        /// <summary>
        /// Phase lengths in seconds; their sum, 4 s here, is the point at which Update reports the
        /// screen finished.
        /// </summary>
        public const float FadeInTime = 1.0f;
        public const float FullColorTime = 2.0f;
        public const float FadeOutTime = 1.0f;

        #region Screen Attributes
        /// <summary>
        /// Seconds since the last Activate; Update compares it with the summed phase lengths to
        /// pick the fade phase.
        /// </summary>
        float timer;
        #endregion

        #region CTOR
        public CompanyLogoScreen(
            ContentManager content, 
            GraphicsDevice graphics,
            SpriteBatch spriteBatch,
            InputManager inputManager, 
            Rectangle windowRect,
            FrontEndScene scene)
            : base(content, graphics, spriteBatch, inputManager, windowRect, "Logo Screen", scene)
        {
        }
        #endregion

        #region MiniRaceScreen
        public override void LoadResources()
        {
            base.LoadResources();
            this.BackgroundImage = ContentManager.Load<Texture2D>(@"LordeTiaLogo/LordeTia-Logo-Xbox");
            // Activate replaces this mask, so it only holds between loading and the first
            // activation.
            this.BackgroundImageColorMask = Color.Black;
        }

        public override void Activate(InputType inputType)
        {
            base.Activate(inputType);
            this.timer = 0.0f;
            // Fully transparent, so a Render before the first Update draws nothing; zeroing the
            // timer makes every activation replay the whole fade.
            this.BackgroundImageColorMask = new Color(0, 0, 0, 0);
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        /// <summary>
        /// Any keyboard key release, or a release of A, B, X, Y, Back or Start, skips straight to
        /// the finished event; UnregisterCallbacks must remove exactly these handlers.
        /// </summary>
        protected override void RegisterCallbacks()
        {
            InputManager.KeyReleasedEvent += OnKeyReleasedEvent;
            InputManager.AGamePadButtonReleasedEvent += OnGamePadButtonReleased;
            InputManager.BGamePadButtonReleasedEvent += OnGamePadButtonReleased;
            InputManager.XGamePadButtonReleasedEvent += OnGamePadButtonReleased;
            InputManager.YGamePadButtonReleasedEvent += OnGamePadButtonReleased;
            InputManager.BackGamePadButtonReleasedEvent += OnGamePadButtonReleased;
            InputManager.StartGamePadButtonReleasedEvent += OnGamePadButtonReleased;
        }

        protected override void UnregisterCallbacks()
        {
            InputManager.KeyReleasedEvent -= OnKeyReleasedEvent;
            InputManager.AGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
            InputManager.BGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
            InputManager.XGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
            InputManager.YGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
            InputManager.BackGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
            InputManager.StartGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
        }
        public event ScreenEventDelegate ScreenFinishedEvent;
        #endregion
        #region MiniRaceScreen
        /// <summary>
        /// Phases are checked from last to first, so each branch needs only a lower bound. Once the
        /// timer reaches 4 s, the event is raised on every call for as long as this screen keeps
        /// being updated.
        /// </summary>
        public override void Update(float elapsedInSecs)
        {
            this.timer += elapsedInSecs;
            if (this.timer >= FadeInTime + FullColorTime + FadeOutTime)
            {
                this.BackgroundImageColorMask = new Color(0.0f, 0.0f, 0.0f, 0.0f);
                if (ScreenFinishedEvent != null)
                {
                    this.ScreenFinishedEvent(this);
                }
            }
            else if (this.timer >= FadeInTime + FullColorTime)
            {
                // Falls from 1 to 0 over the fade-out: at timer 3.25, 1 - (3.25 - 1 - 2) / 1 =
                // 0.75 on all four channels.
                float normalized = 1.0f - (this.timer - FadeInTime - FullColorTime) / FadeOutTime;
                this.BackgroundImageColorMask = new Color(normalized, normalized, normalized, normalized);
            }
            else if (this.timer >= FadeInTime)
            {
                this.BackgroundImageColorMask = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
            else
            {
                // Rises from 0 to 1: at timer 0.5, 0.5 / 1 gives 0.5 on every channel, alpha
                // included.
                float normalized = this.timer / FadeInTime;
                this.BackgroundImageColorMask = new Color(normalized, normalized, normalized, normalized);
            }
        }

        public override void Render(float elapsedInSecs, RenderTarget2D finalRenderTarget)
        {
            // Render the scene
            GraphicsDevice.SetRenderTarget(finalRenderTarget);
            GraphicsDevice.Clear(Color.Black); // to ensure when we end their won't be artifatcs in the final image

            // Render for the menu screen
            SpriteBatch.Begin();
            // Drawn unscaled at the top-left corner; the colour mask tints and fades the whole
            // texture.
            SpriteBatch.Draw(this.BackgroundImage, new Vector2(0.0f, 0.0f), this.BackgroundImageColorMask);
            SpriteBatch.End();
        }
        #endregion

        #region Private methods to respond to keyboard or pad presses to Finish the Initial screen
        public void OnKeyReleasedEvent(object sender, KeyEventArgs args)
        {
            if (this.ScreenFinishedEvent != null)
            {
                this.ScreenFinishedEvent(this);
            }
        }

        public void OnGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            if (this.ScreenFinishedEvent != null)
            {
                this.ScreenFinishedEvent(this);
            }
        }

        #endregion
    }
}
