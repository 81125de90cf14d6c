/*
 * Serves as the season-mode hub screen. The constructor builds a four-entry horizontal menu and
 * adds it as a control. Menu picks, a B-button release and the Escape key are each turned into one
 * of four events, raised with the screen itself as the argument. Listeners to those events decide
 * which screen comes next. Every handler first checks Active, so input that arrives while the
 * screen is inactive is dropped.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Shared.Input;
using Shared.GUI2D;
using Graphics;
using Sound;

namespace MiniRaceFrontEnd
{
    public class SeasonMainScreen : SeasonBaseScreen
    {
        public SeasonMainScreen(
            ContentManager content,
            GraphicsDevice graphics,
            SpriteBatch spriteBatch,
            InputManager inputManager,
            Rectangle windowRect,
            FrontEndScene scene)
            : base(
            content, graphics, spriteBatch, inputManager, windowRect, "Season Main Screen", scene)
        {
            // These strings are also the keys that OnNextOptionSelected compares against. Index 0
            // starts the race, 1 selects a car, 2 buys a car and 3 goes back, so reordering or
            // renaming an entry changes which event fires.
            listOptions = new List<string>(new string[] { 
                "Go To Race",
                "Select Car",
                "Buy New Car",
                "Go Back To Menu"});

            // The menu arguments are the same as the ones SeasonSelectTrackScreen uses, so both
            // screens place and colour their menus alike.
            nextScreenOptions = new HorizontalMenu(
                this,
                "Fonts/FormalFontBig",
                listOptions,
                new Color(0.00f, 0.10f, 0.20f, 1f),
                Color.White,
                1.25f,
                new Vector2(0.50f, 0.85f),
                new Vector2(1.2f, 0.15f),
                new Color(0.25f, 0.3f, 0.4f, 0.5f));

            AddControl(nextScreenOptions);
        }

        /// <summary>
        /// Each event is raised only if it has subscribers; with none, the action is silently
        /// ignored.
        /// </summary>
        public event ScreenEventDelegate SelectDifferentCarEvent;
        public event ScreenEventDelegate BuyNewCarEvent;
        public event ScreenEventDelegate GoToRaceScreenEvent;
        public event ScreenEventDelegate GoBackToMainMenuEvent;

        public override void Activate(InputType inputType)
        {
            base.Activate(inputType);

            // Focus is given to the menu on every activation, not only once after construction.
            nextScreenOptions.GainFocus();
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        /// <summary>
        /// Each subscription here must be undone in UnregisterCallbacks, or the handlers would stay
        /// attached to the shared InputManager.
        /// </summary>
        protected override void RegisterCallbacks()
        {
            InputManager.BGamePadButtonReleasedEvent += this.OnGamePadBButtonReleasedEvent;
            InputManager.KeyReleasedEvent += OnKeyReleased;
            nextScreenOptions.MenuItemSelectedEvent += OnNextOptionSelected; 
        }

        protected override void UnregisterCallbacks()
        {
            InputManager.BGamePadButtonReleasedEvent -= this.OnGamePadBButtonReleasedEvent;
            InputManager.KeyReleasedEvent -= OnKeyReleased;
            nextScreenOptions.MenuItemSelectedEvent -= OnNextOptionSelected; 
        }

        /// <summary>
        /// A B release takes the same route as the "Go Back To Menu" option.
        /// </summary>
        public override void OnGamePadBButtonReleasedEvent(
            object sender,
            GamePadEventArgs args)
        {
            if (Active == false)
            {
                return;
            }
            // Only B presses from the pad that belongs to the profile's input type count.
            if (UserProfile.InputType != args.playerIndex)
            {
                return;
            }

            if (GoBackToMainMenuEvent != null)
            {
                GoBackToMainMenuEvent(this);
            }
        }

        /// <summary>
        /// Escape counts only when the profile plays with the keyboard; every other key is ignored.
        /// </summary>
        public void OnKeyReleased(object sender, KeyEventArgs args)
        {
            if (Active == false)
            {
                return;
            }
            if (UserProfile.InputType != InputType.Keyboard)
            {
                return;
            }

            if (args.key == Keys.Escape)
            {
                if (GoBackToMainMenuEvent != null)
                {
                    GoBackToMainMenuEvent(this);
                }
            }
        }

        /// <summary>
        /// Matching is by exact string equality with listOptions. A name that matches none of the
        /// four entries does nothing.
        /// </summary>
        public void OnNextOptionSelected(string optionName)
        {
            if (Active == false)
            {
                return;
            }
            
            if (optionName == listOptions[0])
            {
                if (GoToRaceScreenEvent != null)
                {
                    GoToRaceScreenEvent(this);
                }
            }
            else if (optionName == listOptions[1])
            {
                if (SelectDifferentCarEvent != null)
                {
                    SelectDifferentCarEvent(this);
                }
            }
            else if (optionName == listOptions[2])
            {
                if (BuyNewCarEvent != null)
                {
                    BuyNewCarEvent(this);
                }
            }
            else if (optionName == listOptions[3])
            {
                if (GoBackToMainMenuEvent != null)
                {
                    GoBackToMainMenuEvent(this);
                }
            }
        }

        List<string> listOptions;
        HorizontalMenu nextScreenOptions;
    }
}
