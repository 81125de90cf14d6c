/*
 * Options menu for sound volumes and career-mode AI difficulty, plus a career reset. A vertical
 * menu lists the options, and Update shows and focuses only the combo box for the focused row,
 * which is why all three boxes share one screen position. Activate fills the boxes from the
 * UserProfile and subscribes the input handlers, and Deactivate unsubscribes them. Volumes are
 * written to the profile while browsing. Difficulty is written, and a save requested, only when
 * "Go Back" is chosen. Escape or the gamepad B button raise GoBackEvent without that save request.
 */
using System.Collections.Generic;

using Shared.GUI2D;
using Shared.Input;
using Shared.Utils;
using Shared.Audio;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using MiniRaceSetupInfo;

namespace MiniRaceFrontEnd
{
    public class OptionsScreen : MiniRaceScreen
    {
        private VerticalMenu menuOptions;
        /// <summary>
        /// The item strings double as identifiers: OnOptionSelected compares the selected text
        /// against "Go Back" and "Reset Career Mode", so renaming an entry here needs the same
        /// change there.
        /// </summary>
        private List<string> optionNames;
        private ComboBox musicVolume;
        private ComboBox fxVolume;
        private ComboBox aiDifficulty;
        /// <summary>
        /// Built on demand for each reset request, then removed and set back to null once the
        /// dialog exits; null while no dialog is shown.
        /// </summary>
        private MessageBox confirmResetSeasonMode;
        /// <summary>
        /// Backing fields for the public events; each raise is guarded by a null check because they
        /// have no subscribers until a parent attaches one.
        /// </summary>
        private event ScreenEventDelegate goBackEvent;
        private event ScreenEventDelegate resetCareerMode;
        public event ScreenEventDelegate GoBackEvent
        {
            add { goBackEvent += value; }
            remove { goBackEvent -= value; }
        }

        public event ScreenEventDelegate ResetCareerMode
        {
            add { resetCareerMode += value; }
            remove { resetCareerMode -= value; }
        }


        public OptionsScreen(ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect, FrontEndScene scene)
            : base(content, graphics, spriteBatch, inputManager, windowRect,  "Options", scene)
        {
            // options
            optionNames = new List<string>()
            {
                "FX Volume", 
                "Music Volume", 
                "Career Mode AI Difficulty", 
                "Reset Career Mode", 
                "Go Back"          
            };
            menuOptions = new VerticalMenu(this, "Fonts/FormalFontBig",                 // content's font
                                           optionNames,                                 // menu elements
                                           new Color(0.0f, 0.1f, 0.2f, 1.0F),           // normal background
                                           Color.White,                                 // normal text color
                                           1.25f,                                       // normal scaling factor
                                           new Vector2(0.45f, 0.5f),                    // menu location in screen space (normalized)
                                           VerticalMenuItemsAlingment.Right,            // text alignment relative to the center of the menu
                                           WindowRect,                                  // window rectangle
                                           new Color(0.25f, 0.3f, 0.4f, 0.5f));             // focused background color
            this.AddControl(menuOptions);

            // Each entry is its index times ten, so Activate turns a volume into SelectedIndex by
            // dividing by 10, and the handlers parse the text back into the volume.
            List<string> volumeUntil100 = new List<string>()
            {
                "0",                
                "10",
                "20",
                "30",
                "40",
                "50",
                "60",
                "70",
                "80",
                "90",
                "100"
            };

            // Both volume boxes and the difficulty box occupy the same rectangle, and Update keeps
            // at most one of them visible.
            fxVolume = new ComboBox(this, new Vector2(0.55f, 0.45f), new Vector2(0.25f, 0.075f),
                                    "Fonts/FormalFontBig", new Color(1.0f, 1.0f, 1.0f, 0.70f), Color.DarkBlue, volumeUntil100);
            fxVolume.SelectedElemChangedSound = "BeepSound";
            this.AddControl(fxVolume);

            musicVolume = new ComboBox(this, new Vector2(0.55f, 0.45f), new Vector2(0.25f, 0.075f),
                                     "Fonts/FormalFontBig", new Color(1.0f, 1.0f, 1.0f, 0.70f), Color.DarkBlue, volumeUntil100);
            musicVolume.SelectedElemChangedSound = "BeepSound";
            this.AddControl(musicVolume);

            // The order must match the AIDifficulty enum values, because the index is cast
            // straight to and from that enum in Activate and OnOptionSelected.
            List<string> AIDifficultyNames = new List<string>()
            {
                "Easy",
                "Medium",
                "Hard"
            };
            aiDifficulty = new ComboBox(this, new Vector2(0.55f, 0.45f), new Vector2(0.25f, 0.075f),
                                     "Fonts/FormalFontBig", new Color(1.0f, 1.0f, 1.0f, 0.70f), Color.DarkBlue, AIDifficultyNames);
            aiDifficulty.SelectedElemChangedSound = "BeepSound";
            this.AddControl(aiDifficulty);
        }

        public override void Activate(InputType inputType)
        {
            // Handlers are attached on each activation and detached in Deactivate, so each
            // activation holds exactly one subscription of each.
            RegisterCallbacks(true);

            // Clamping then integer division maps a 0..100 volume onto the list: 73 becomes index
            // 7 ("70"), and 150 clamps to 100, giving index 10.
            this.fxVolume.SelectedIndex = (int)MathHelper.Clamp(this.UserProfile.Options.FXVolume, 0, 100) / 10;
            this.musicVolume.SelectedIndex = (int)MathHelper.Clamp(this.UserProfile.Options.MusicVolume, 0, 100) / 10;
            this.aiDifficulty.SelectedIndex = (int)this.UserProfile.PlayerDesc.CareerModeDifficulty;

            menuOptions.GainFocus();
            base.Activate(inputType);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            RegisterCallbacks(false);
        }

        public override void Update(float elapsedInSecs)
        {
            base.Update(elapsedInSecs);

            // Runs every frame with FocusedItemIndex in optionNames order: 0 is FX volume, 1 is
            // music volume and 2 is difficulty. The reset and back rows fall to default, which
            // hides every box.
            switch (menuOptions.FocusedItemIndex)
            {
                case 0:
                    {
                        this.fxVolume.Visible = true;
                        this.musicVolume.Visible = false;
                        this.aiDifficulty.Visible = false;
                        this.fxVolume.GainFocus();
                        this.musicVolume.LoseFocus();
                        this.aiDifficulty.LoseFocus();

                        int selectedVolume;
                        // Parses the shown text back into a number, for example "40" gives 40,
                        // which is stored as 40f only when it differs from the profile value.
                        StringUtils.AtoI(this.fxVolume.SelectedElement, out selectedVolume);
                        if (selectedVolume != this.UserProfile.Options.FXVolume)
                        {
                            this.UserProfile.Options.FXVolume = (float)selectedVolume;

                        }

                    } break;
                case 1:
                    {
                        this.fxVolume.Visible = false;
                        this.musicVolume.Visible = true;
                        this.aiDifficulty.Visible = false;
                        this.fxVolume.LoseFocus();
                        this.musicVolume.GainFocus();
                        this.aiDifficulty.LoseFocus();

                        int selectedVolume;
                        StringUtils.AtoI(this.musicVolume.SelectedElement, out selectedVolume);
                        if (selectedVolume != this.UserProfile.Options.MusicVolume)
                        {
                            this.UserProfile.Options.MusicVolume = (float)selectedVolume;

                        }

                    } break;
                // Difficulty is read back from the box only when "Go Back" is chosen, so nothing
                // is written here.
                case 2:
                    {
                        this.fxVolume.Visible = false;
                        this.musicVolume.Visible = false;
                        this.aiDifficulty.Visible = true;                        
                        this.fxVolume.LoseFocus();
                        this.musicVolume.LoseFocus();
                        this.aiDifficulty.GainFocus();


                    } break;
                default:
                    {
                        this.fxVolume.Visible = false;
                        this.musicVolume.Visible = false;
                        this.aiDifficulty.Visible = false;
                        this.fxVolume.LoseFocus();
                        this.musicVolume.LoseFocus();
                        this.aiDifficulty.LoseFocus();


                    } break;
            }
        }

        /// <summary>
        /// Adds or removes the same three handlers, so calls must pair true with false to avoid
        /// handling an event twice.
        /// </summary>
        private void RegisterCallbacks(bool register)
        {
            if (register)
            {
                InputManager.BGamePadButtonReleasedEvent += OnBGamePadButtonReleased;
                InputManager.KeyReleasedEvent += OnKeyReleased;
                menuOptions.MenuItemSelectedEvent += OnOptionSelected;
            }
            else
            {
                InputManager.BGamePadButtonReleasedEvent -= OnBGamePadButtonReleased;
                InputManager.KeyReleasedEvent -= OnKeyReleased;
                menuOptions.MenuItemSelectedEvent -= OnOptionSelected;
            }
        }

        /// <summary>
        /// Only input matching the profile's input type can leave the screen; other pads, and any
        /// input while the screen is inactive, are ignored.
        /// </summary>
        public void OnBGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            if (!Active)
                return;

            if (UserProfile.InputType != args.playerIndex)
                return;

            if (goBackEvent != null)
                goBackEvent(this);
        }

        /// <summary>
        /// Escape leaves the screen only when the profile uses the keyboard.
        /// </summary>
        public void OnKeyReleased(object sender, KeyEventArgs args)
        {
            if (!Active)
                return;

            if (UserProfile.InputType != InputType.Keyboard)
                return;

            if (args.key == Microsoft.Xna.Framework.Input.Keys.Escape)
            {
                if (goBackEvent != null)
                    goBackEvent(this);
            }
        }

        /// <summary>
        /// Receives the selected menu item text. On "Go Back" it copies all three box values into
        /// the profile and flags it to be saved on the next update before raising GoBackEvent.
        /// </summary>
        public void OnOptionSelected(string itemSelected)
        {
            if (!Active)
                return;

            if (itemSelected == "Go Back")
            {
                int fxVolume = 0;
                StringUtils.AtoI(this.fxVolume.SelectedElement, out fxVolume);
                this.UserProfile.Options.FXVolume = (float)fxVolume;

                int musicVolume = 0;
                StringUtils.AtoI(this.musicVolume.SelectedElement, out musicVolume);
                this.UserProfile.Options.MusicVolume = (float)musicVolume;

                this.UserProfile.PlayerDesc.CareerModeDifficulty = (AIDifficulty)this.aiDifficulty.SelectedIndex;

                UserProfile.MustSaveNextUpdate = true;

                // go back
                if (goBackEvent != null)
                    goBackEvent(this);
            }
            else
                if (itemSelected == "Reset Career Mode")
                {
                    // A new confirmation box is built each time, loaded, shown for the profile's
                    // input type and added to the screen's controls; its exit handler performs the
                    // reset and removes it again.
                    this.confirmResetSeasonMode = new MessageBox(this, WindowRect,
                                                   "You will lose all your progress and cars.\nAre you sure that you want to reset progress?"
                                                   , MessageBoxButtons.OkAndCancel);
                    this.confirmResetSeasonMode.LoadResources();
                    this.confirmResetSeasonMode.ShowDialog(UserProfile.InputType);
                    this.AddControl(confirmResetSeasonMode);
                    this.confirmResetSeasonMode.ExitMessageBoxEvent += OnConfirmResetSeasonModeExit;
                }
        }

        /// <summary>
        /// Runs for either button. The profile is reset only on Ok, but the dialog is removed and
        /// the field cleared in both cases, so the next request starts a new one.
        /// </summary>
        public void OnConfirmResetSeasonModeExit(object sender, MessageBoxExitArgs args)
        {
            if (args.exitMessage == MessageBoxExitMessage.Ok)
            {
                this.UserProfile.ResetSeasonMode();
                // After the reset, the season's selected car is shown in the scene, with its
                // ColorIndex picking the color from AvailableVehicles.AvailableColorsToSelect.
                VehicleDesc car = this.UserProfile.SeasonModeInfo.GarageInfo.SelectedCar;
                string focusedCarName = car.Name;
                Color focusedCarColor = AvailableVehicles.AvailableColorsToSelect[car.ColorIndex];
                this.frontEndScene.SetFocusedCar(focusedCarName, focusedCarColor);

                UserProfile.MustSaveNextUpdate = true;
            }

            this.RemoveControl(this.confirmResetSeasonMode);
            this.confirmResetSeasonMode = null;
        }
    }
}
