/*
 * Turns a player's driving controls (throttle, foot brake, hand brake and steering) into values
 * from 0 to 1, with steering from -1 to 1, taken from the keyboard, a gamepad or AI output. Each
 * PlayerInput holds one player's values and reads the InputManager and AIManager through its
 * owning PlayerInputManager. Update picks the source from PlayerType, and for humans from
 * InputType. Gamepad triggers and stick get a dead zone and are rescaled before they are stored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Shared.Input;

using AI;

namespace PlayerInput
{
    /// <summary>
    /// Chooses where Update takes a player's control values from.
    /// </summary>
    public enum PlayerInputType
    {
        Human = 0,
        AI = 1
    }

    public class PlayerInput
    {
        #region Member vars

        /// <summary>
        /// Owning manager, used in Update to reach the InputManager and AIManager; cleared by
        /// Release, so Update must not run after it.
        /// </summary>
        private PlayerInputManager manager = null;

        /// <summary>
        /// Internal set lets the manager switch player 0 between human and AI at run time.
        /// </summary>
        public PlayerInputType PlayerType { get; internal set; }

        /// <summary>
        /// Keyboard selects key input; any other value is cast to an int and used as the gamepad
        /// port.
        /// </summary>
        public InputType InputType { get; internal set; }

        public int PlayerIndex { get; private set; }

        public float Throttle { get; set; }

        public float FootBrake { get; set; }

        public float HandBrake { get; set; }

        public float Steer { get; set; }

        #endregion

        #region Public methods

        public PlayerInput(PlayerInputManager manager, PlayerInputType playerType, InputType inputType, int index)
        {
            this.manager = manager;

            PlayerType = playerType;

            InputType = inputType;

            PlayerIndex = index;

            Reset();
        }

        public void Release()
        {
            manager = null;
        }

        public void Reset()
        {
            Throttle = 0.0f;
            FootBrake = 0.0f;
            HandBrake = 0.0f;
            Steer = 0.0f;
        }

        /// <summary>
        /// When updateInput is false, all controls are zeroed, so a player who is not taking input
        /// coasts with no steering.
        /// </summary>
        public void Update(float elapsedTimeInSecs, bool updateInput)
        {
            if (updateInput == false)
            {
                Reset();
                
                return;
            }

            switch (PlayerType)
            {
                case PlayerInputType.Human:
                    UpdateFromInputManager(manager.InputManager);
                    break;
                case PlayerInputType.AI:
                    UpdateFromAI(manager.AIManager.GetAIPlayerOutput(PlayerIndex));
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies all four AI values as given, with no reset or clamping.
        /// </summary>
        private void UpdateFromAI(AIPlayerOutput aiOutput)
        {
            Throttle = aiOutput.Throttle;
            FootBrake = aiOutput.FootBrake;
            HandBrake = aiOutput.HandBrake;
            Steer = aiOutput.Steer;
        }
        
        private void UpdateFromInputManager(InputManager inputManager)
        {
            // Zeroes the values before reading the device.
            Reset();

            if (InputType == InputType.Keyboard)
                UpdateFromKeyboard();
            else
                UpdateFromController();
        }

        private void UpdateFromKeyboard()
        {
            KeyboardState keyboardState = Keyboard.GetState();
    
            Throttle = (keyboardState.IsKeyDown(Keys.Up) == true ? 1.0f : 0.0f);
            FootBrake = (keyboardState.IsKeyDown(Keys.Down) == true ? 1.0f : 0.0f);
            HandBrake = (keyboardState.IsKeyDown(Keys.LeftControl) == true || keyboardState.IsKeyDown(Keys.RightControl) == true) ? 1.0f : 0.0f;
            // Holding Left and Right together adds -1 and +1, so Steer comes out as 0.
            Steer = (keyboardState.IsKeyDown(Keys.Left) == true ? -1.0f : 0.0f);
            Steer += (keyboardState.IsKeyDown(Keys.Right) == true ? 1.0f : 0.0f);
        }

        private void UpdateFromController()
        {
            // The InputType enum value serves as the gamepad port number.
            int controllerPort = (int)InputType;

            GamePadState padState = GamePad.GetState((PlayerIndex)controllerPort);
            
            Throttle = ProcessGamePadThrottleInput(padState.Triggers.Right);
            
            FootBrake = ProcessGamePadFootBrakeInput(padState.Triggers.Left);
            
            HandBrake = (padState.Buttons.A == ButtonState.Pressed) ? 1.0f : 0.0f;
            
            Steer = ProcessGamePadSteerInput(padState.ThumbSticks.Left.X);
        }

        /// <summary>
        /// Trigger dead zone: 0.3 gives (0.3 - 0.1) / 0.8 = 0.25, and values of 0.9 or more give
        /// full throttle.
        /// </summary>
        private float ProcessGamePadThrottleInput(float throttle)
        {
            return InterpolateClamping(throttle, 0.1f, 0.9f);
        }

        private float ProcessGamePadFootBrakeInput(float brake)
        {
            return InterpolateClamping(brake, 0.1f, 0.9f);
        }

        /// <summary>
        /// Full lock is reached at 90% stick travel: -0.45 / 0.9 gives -0.5, and 0.95 gives about
        /// 1.06, which is clamped to 1.
        /// </summary>
        private float ProcessGamePadSteerInput(float steer)
        {
            float newSteerValue = steer / 0.9f;
            newSteerValue = MathHelper.Clamp(newSteerValue, -1.0f, 1.0f);

            return newSteerValue;
        }

        /// <summary>
        /// Maps min..max linearly onto 0..1. Values at or below min give 0 and values at or above
        /// max give 1, so the caller must keep max above min to avoid dividing by zero.
        /// </summary>
        private float InterpolateClamping(float value, float min, float max)
        {
            if (value <= min)
                return 0.0f;

            if (value >= max)
                return 1.0f;

            return (value - min) / (max - min);
        }

        #endregion
    }
}
