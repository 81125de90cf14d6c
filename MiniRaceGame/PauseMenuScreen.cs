/*
 * Shows a pause menu with two buttons, resume and back to menu, and passes their presses on
 * through ResumeGameEvent and GoBackToMenuEvent. Input is filtered by the player input list given
 * to the constructor: a gamepad event counts only when its inputType matches an entry, and a key
 * event counts when any entry is Keyboard. Up or down on the thumbstick, D-pad or arrow keys swaps
 * focus between the two buttons, and releasing B resumes the game. RegisterCallbacks and
 * UnregisterCallbacks attach and detach the same five handlers as a pair.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Shared.GUI2D;
using Shared.Input;
using Microsoft.Xna.Framework.Input;

namespace MiniRaceGame
{
    class PauseMenuScreen : Screen
    {
        /// <summary>
        /// This one value is both the thumbstick Y threshold for counting as up or down and the
        /// hold time before a held direction toggles focus again, in the units of args.timeElapsed.
        /// </summary>
        private const float TimePressingUpOrDownToChange = 0.5f;
        List<InputType> playerInputs;
        Label pauseMenuLabel;
        Button resumeGame;
        Button backToMenu;

        /// <summary>
        /// Hold timers for each direction; zero means the next frame with that direction held
        /// toggles focus.
        /// </summary>
        float timePressingUp;
        float timePressingDown;

        /// <summary>
        /// Each event passes this screen as its argument, and it is raised only when it has a
        /// subscriber.
        /// </summary>
        public PauseEventDelegate GoBackToMenuEvent, ResumeGameEvent;

        public PauseMenuScreen(ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect, List<InputType> playerInputs)
            : base(content, graphics, spriteBatch, inputManager, windowRect, "Initial Screen")
        {            
            this.playerInputs = playerInputs;
            // Invalid entries are kept out of the buttons' valid inputs. Both buttons share this
            // one list.
            List<InputType> allInputs = new List<InputType>();
            foreach (InputType input in playerInputs)
            {
                if (input != InputType.Invalid)
                {
                    allInputs.Add(input);
                }
            }

            string[] resumeGamePath = { "InGamePause\\ResumeGame_Normal", "InGamePause\\ResumeGame_Focused", "InGamePause\\ResumeGame_Pressed" };
            resumeGame = new Button(this, resumeGamePath, new Vector2(0.05f, 0.325f));
            resumeGame.ButtonPressSound = "BeepSound";
            resumeGame.ValidInputTypes = allInputs;
            AddControl(resumeGame);

            string[] backToMenuPath = { "InGamePause\\BackToMenu_Normal", "InGamePause\\BackToMenu_Focused", "InGamePause\\BackToMenu_Pressed" };
            backToMenu = new Button(this, backToMenuPath, new Vector2(0.05f, 0.45f));
            backToMenu.ButtonPressSound = "BeepSound";
            backToMenu.ValidInputTypes = allInputs;
            AddControl(backToMenu);
        }
        /// <summary>
        /// The background is assigned before base.LoadResources runs.
        /// </summary>
        public override void LoadResources()
        {
            BackgroundImage = ContentManager.Load<Texture2D>("InGamePause/PauseMenuBackgroundPC");
            base.LoadResources();
        }

        public override void Activate(InputType inputType)
        {
            base.Activate(inputType);
            // Each activation starts with focus on resume, whatever was focused when the screen
            // was last shown.
            resumeGame.GainFocus();
            backToMenu.LoseFocus();
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        protected override void RegisterCallbacks()
        {
            InputManager.BGamePadButtonReleasedEvent += OnGamePadBButtonReleasedEvent;
            InputManager.GamePadUpdateEvent += OnGamePadUpdateEvent;
            InputManager.KeyReleasedEvent += OnKeyReleasedEvent;
            resumeGame.ButtonPressedEvent += OnResumeGame;
            backToMenu.ButtonPressedEvent += OnGoBackToMenu;
        }
        protected override void UnregisterCallbacks()
        {
            InputManager.BGamePadButtonReleasedEvent -= OnGamePadBButtonReleasedEvent;
            InputManager.GamePadUpdateEvent -= OnGamePadUpdateEvent;
            InputManager.KeyReleasedEvent -= OnKeyReleasedEvent;
            resumeGame.ButtonPressedEvent -= OnResumeGame;
            backToMenu.ButtonPressedEvent -= OnGoBackToMenu;
        }

        /// <summary>
        /// Releasing B from a matching pad only raises ResumeGameEvent and leaves focus unchanged.
        /// </summary>
        public override void OnGamePadBButtonReleasedEvent(object sender, GamePadEventArgs args)
        {
            bool isCorrectInput = false;
            foreach (var input in playerInputs)
            {
                // The loop does not stop at a match; the flag is true if any entry equals the
                // event's input type.
                isCorrectInput = isCorrectInput || input == args.inputType;
            }

            if (isCorrectInput && ResumeGameEvent != null)
            {
                ResumeGameEvent(this);
            }
        }

        public void OnResumeGame(object sender, EventArgs args)
        {
            if (ResumeGameEvent != null)
            {
                ResumeGameEvent(this);
            }
        }

        public void OnGoBackToMenu(object sender, EventArgs args)
        {
            if (GoBackToMenuEvent != null)
            {
                GoBackToMenuEvent(this);
            }
        }

        public override void OnGamePadUpdateEvent(object sender, GamePadEventArgs args)
        {
            bool isCorrectInput = false;
            foreach (var input in playerInputs)
            {
                isCorrectInput = isCorrectInput || input == args.inputType;
            }

            if (!isCorrectInput)
            {
                return;
            }
            
            // Set only on the first frame of a hold, or on the frame after a hold period has run
            // out, so a held direction repeats instead of toggling every frame.
            bool updateControlIfValid = false;

            // For example, the stick at Y 0.6 counts as up, while Y 0.4 counts only if the D-pad
            // is also up.
            if (args.leftThumbStick.Y > TimePressingUpOrDownToChange || args.DPadUp)
            {
                // Holding up clears the down timer, so a later switch to down toggles at once.
                timePressingDown = 0;
                if (timePressingUp == 0)
                {
                    timePressingUp += args.timeElapsed;
                    updateControlIfValid = true;
                }
                else
                {
                    timePressingUp += args.timeElapsed;
                    // With frames of 0.1: frame 1 toggles and sets the timer to 0.1, frames 2 to 5
                    // raise it to 0.5, where it resets to zero, and frame 6 toggles again.
                    if (timePressingUp >= TimePressingUpOrDownToChange)
                    {
                        timePressingUp = 0;
                    }
                }
            }
            else
            {
                // Releasing up ends the hold, so the next tap toggles at once.
                timePressingUp = 0;
            }

            // If up and down are both held, each branch clears the other's timer, but
            // updateControlIfValid can only turn true, so focus swaps at most once per update.
            if (args.leftThumbStick.Y < -TimePressingUpOrDownToChange || args.DPadDown)
            {
                timePressingUp = 0;
                if (timePressingDown == 0)
                {
                    timePressingDown += args.timeElapsed;
                    updateControlIfValid = true;
                }
                else
                {
                    timePressingDown += args.timeElapsed;
                    if (timePressingDown >= TimePressingUpOrDownToChange)
                    {
                        timePressingDown = 0;
                    }
                }
            }
            else
            {
                timePressingDown = 0;
            }

            // With just two buttons, up and down both do the same thing, which is to swap focus.
            if (updateControlIfValid)
            {
                if (resumeGame.Focus)
                {
                    resumeGame.LoseFocus();
                    backToMenu.GainFocus();
                }
                else
                {
                    resumeGame.GainFocus();
                    backToMenu.LoseFocus();                    
                }
            }
        }

        public void OnKeyReleasedEvent(object sender, KeyEventArgs args)
        {
            bool isCorrectInput = false;
            foreach (var input in playerInputs)
            {
                // The keyboard is accepted when any player uses Keyboard input. The key event's
                // source is not compared.
                isCorrectInput = isCorrectInput || input == InputType.Keyboard;
            }

            if (!isCorrectInput)
            {
                return;
            }

            // Arrow keys toggle focus once for each key release, with no hold timer; other keys
            // are ignored here.
            if ((args.key == Keys.Up || args.key == Keys.Down))
            {
                if (resumeGame.Focus)
                {
                    resumeGame.LoseFocus();
                    backToMenu.GainFocus();
                }
                else
                {
                    resumeGame.GainFocus();
                    backToMenu.LoseFocus();
                }
            }
        }
    }
}
