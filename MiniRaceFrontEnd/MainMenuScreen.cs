/*
 * Shows the front end's main menu as a horizontal list of five labels, and turns the player's
 * choice into one of five screen events that outside code subscribes to. Activate hooks the input
 * manager's B-button and key-release events and the menu's selection event, and Deactivate unhooks
 * them, so the handlers only run while the screen is shown. Choosing Leave game, pressing B on the
 * player's pad and pressing Escape on the keyboard all raise the same go-back event.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.GUI2D;
using Shared.Input;
using Shared.GameStateMachine;

namespace MiniRaceFrontEnd
{
    public class MainMenuScreen : MiniRaceScreen
    {
        /// <summary>
        /// The only control on the screen. Its item labels are the strings OnMenuItemSelected
        /// matches against, so renaming an item in the constructor means changing the matching
        /// string below.
        /// </summary>
        private HorizontalMenu menu;

        /// <summary>
        /// Backing delegates for the public events below. Each is null until someone subscribes,
        /// which is why every place that raises one checks for null first.
        /// </summary>
        private ScreenEventDelegate CareerModeSelected;
        private ScreenEventDelegate SingleRaceSelected;
        private ScreenEventDelegate OptionsSelected;
        private ScreenEventDelegate CreditsSelected;
        private ScreenEventDelegate GoBackToInitialScreen;

        /// <summary>
        /// The custom accessors lock on the screen itself so that handlers added and removed from
        /// different threads are not lost. Raising the events is not done under this lock.
        /// </summary>
        public event ScreenEventDelegate CareerModeSelectedEvent
        {
            add
            {
                lock (this)
                {
                    CareerModeSelected += value;
                }
            }
            remove
            {
                lock (this)
                {
                    CareerModeSelected -= value;
                }
            }
        }
        public event ScreenEventDelegate SingleRaceSelectedEvent
        {
            add
            {
                lock (this)
                {
                    SingleRaceSelected += value;
                }
            }
            remove
            {
                lock (this)
                {
                    SingleRaceSelected -= value;
                }
            }
        }
        public event ScreenEventDelegate OptionsSelectedEvent
        {
            add
            {
                lock (this)
                {
                    OptionsSelected += value;
                }
            }
            remove
            {
                lock (this)
                {
                    OptionsSelected -= value;
                }
            }
        }
        public event ScreenEventDelegate CreditsSelectedEvent
        {
            add
            {
                lock (this)
                {
                    CreditsSelected += value;
                }
            }
            remove
            {
                lock (this)
                {
                    CreditsSelected -= value;
                }
            }
        }
        public event ScreenEventDelegate GoBackToInitialScreenEvent
        {
            add
            {
                lock (this)
                {
                    GoBackToInitialScreen += value;
                }
            }
            remove
            {
                lock (this)
                {
                    GoBackToInitialScreen -= value;
                }
            }
        }


        /// <summary>
        /// The label list is handed to the menu unchanged, and OnMenuItemSelected compares these
        /// same labels case-insensitively to decide which event to raise.
        /// </summary>
        public MainMenuScreen(ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect, FrontEndScene scene)
            : base(content, graphics, spriteBatch, inputManager, windowRect, "Main Menu", scene) 
        {
            //create the menu
            List<string> items = new List<string>() { "Career mode", "Single race", "Options", "Credits", "Leave game" };
            menu = new HorizontalMenu(this, "Fonts/FormalFontBig", items, 
                new Color(0.0f, 0.1f, 0.2f, 1.0f), Color.White, 1.25f,new Vector2(0.5f, 0.85f), 
                new Vector2(1.2f, 0.15f), new Color(0.25f, 0.3f, 0.4f, 0.5f));
            //add the control
            AddControl(menu);
        }

        public override void Activate(InputType inputType)
        {
            // Subscribes before the base activation runs. Each call adds one more subscription, so
            // every Activate must be matched by one Deactivate or a single input would reach the
            // handlers more than once.
            RegisterCallbacks(true);
            
            //have the focus
            menu.GainFocus();

            //base
            base.Activate(inputType);
        }
        public override void Deactivate()
        {
            //base
            base.Deactivate();

            // Unsubscribes after the base deactivation, the reverse of Activate's order.
            RegisterCallbacks(false);
        }

        /// <summary>
        /// Removal works with freshly created delegates because delegates compare equal when they
        /// wrap the same method on the same target, so the new instances match the ones added on
        /// registration.
        /// </summary>
        private void RegisterCallbacks(bool register)
        {
            if (register)
            {
                //register for generic events
                this.InputManager.BGamePadButtonReleasedEvent += new OnGamePadEvent(OnBGamePadButtonReleased);
                this.InputManager.KeyReleasedEvent += new OnKeyEvent(OnKeyReleased);
                menu.MenuItemSelectedEvent += new MenuItemEventDelegate(OnMenuItemSelected);
            }
            else
            {
                this.InputManager.BGamePadButtonReleasedEvent -= new OnGamePadEvent(OnBGamePadButtonReleased);
                this.InputManager.KeyReleasedEvent -= new OnKeyEvent(OnKeyReleased);
                menu.MenuItemSelectedEvent -= new MenuItemEventDelegate(OnMenuItemSelected);
            
            }
        }

        

        /// <summary>
        /// Ignored unless the screen is active and the event's player index equals the profile's
        /// input type, so another pad cannot back out of this menu.
        /// </summary>
        public void OnBGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            //check that we are active
            if (!this.Active)
                return;

            //check that it has come from the active player
            if (UserProfile.InputType != args.playerIndex)
                return;

            //go back
            if (GoBackToInitialScreen != null)
                GoBackToInitialScreen(this);
        }

        /// <summary>
        /// Only Escape counts, and only when the profile uses the keyboard; all other keys are
        /// ignored.
        /// </summary>
        public void OnKeyReleased(object sender, KeyEventArgs args)
        {
            //check that we are active
            if (!this.Active)
                return;

            //check it is keyboard / mouse
            if (UserProfile.InputType != InputType.Keyboard)
                return;

            //go back
            if (args.key == Keys.Escape && GoBackToInitialScreen != null)
                GoBackToInitialScreen(this);
        }
       
        public void OnMenuItemSelected(string itemSelected)
        {
            //check that we are active
            if (!this.Active)
                return;

            // Lowercasing makes the match case-insensitive, so "Career mode" and "CAREER MODE"
            // both raise CareerModeSelected. A label that matches none of the five strings does
            // nothing.
            string lowerCaseString = itemSelected.ToLower();

            //career mode
            if (lowerCaseString == "career mode")
            {
                if (CareerModeSelected != null)
                    CareerModeSelected(this);
            }
            //single race
            else if (lowerCaseString == "single race")
            {
                if (SingleRaceSelected != null)
                    SingleRaceSelected(this);
            }
            //options
            else if (lowerCaseString == "options")
            {
                if (OptionsSelected != null)
                    OptionsSelected(this);
            }
            //credits
            else if (lowerCaseString == "credits")
            {
                if (CreditsSelected != null)
                    CreditsSelected(this);
            }
            //goto previous screen
            else if (lowerCaseString == "leave game")
            {
                // Raises the same event as B or Escape, so subscribers cannot tell these three
                // inputs apart.
                if (GoBackToInitialScreen != null)
                    GoBackToInitialScreen(this);
            
            }
        
        }
  
        
    }
}
