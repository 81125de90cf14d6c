using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.GUI2D;
using Shared.Input;

using MiniRaceSetupInfo;

namespace MiniRaceFrontEnd
{
    /// <summary>
    /// Race settings of a single race, between the track and the vehicle selection: the number of
    /// laps and the AI difficulty, each shown in a combo box beside its menu row as the options
    /// screen does. "Continue" writes them into the race setup.
    /// </summary>
    public class RaceConfigScreen : MiniRaceScreen
    {
        private RaceSetupInfo raceSetupInfo;
        private VerticalMenu menu;
        private ComboBox laps;
        private ComboBox aiDifficulty;

        public event ScreenEventDelegate NextScreenEvent;
        public event ScreenEventDelegate GoBackEvent;

        public RaceConfigScreen(ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch,
          InputManager inputManager, Rectangle windowRect, FrontEndScene scene, RaceSetupInfo raceSetupInfo) :
          base(content, graphics, spriteBatch, inputManager, windowRect, "Race Settings", scene)
        {
            this.raceSetupInfo = raceSetupInfo;

            // "Continue" and "Go Back" are matched literally in OnMenuItemSelected.
            List<string> rows = new List<string>() { "Laps", "AI Difficulty", "Continue", "Go Back" };
            menu = new VerticalMenu(this, "Fonts/FormalFontBig", rows, new Color(0.0f, 0.1f, 0.2f, 1.0f),
                Color.White, 1.25f, new Vector2(0.45f, 0.5f), VerticalMenuItemsAlingment.Right,
                WindowRect, new Color(0.25f, 0.3f, 0.4f, 0.5f));
            AddControl(menu);

            // Entry i is i + 1 laps.
            laps = new ComboBox(this, new Vector2(0.55f, 0.45f), new Vector2(0.25f, 0.075f), "Fonts/FormalFontBig",
                new Color(1.0f, 1.0f, 1.0f, 0.70f), Color.DarkBlue, new List<string>() { "1", "2", "3", "4", "5" });
            laps.SelectedElemChangedSound = "BeepSound";
            AddControl(laps);

            // In the order of AIDifficulty, so the index is the value.
            aiDifficulty = new ComboBox(this, new Vector2(0.55f, 0.45f), new Vector2(0.25f, 0.075f), "Fonts/FormalFontBig",
                new Color(1.0f, 1.0f, 1.0f, 0.70f), Color.DarkBlue, new List<string>() { "Easy", "Medium", "Hard", "No AI" });
            aiDifficulty.SelectedElemChangedSound = "BeepSound";
            AddControl(aiDifficulty);
        }

        /// <summary>
        /// The boxes start from the settings already in the race setup.
        /// </summary>
        public override void Activate(InputType inputType)
        {
            RegisterCallbacks(true);

            laps.SelectedIndex = raceSetupInfo.TotalLaps - 1;
            aiDifficulty.SelectedIndex = (int)raceSetupInfo.AIDifficulty;

            menu.GainFocus();
            base.Activate(inputType);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            RegisterCallbacks(false);
        }

        /// <summary>
        /// Only the box of the focused row shows and takes Left/Right.
        /// </summary>
        public override void Update(float elapsedInSecs)
        {
            base.Update(elapsedInSecs);

            laps.Visible = menu.FocusedItemIndex == 0;
            aiDifficulty.Visible = menu.FocusedItemIndex == 1;
            if (laps.Visible)
                laps.GainFocus();
            else
                laps.LoseFocus();
            if (aiDifficulty.Visible)
                aiDifficulty.GainFocus();
            else
                aiDifficulty.LoseFocus();
        }

        private void RegisterCallbacks(bool register)
        {
            if (register)
            {
                InputManager.BGamePadButtonReleasedEvent += OnBGamePadButtonReleased;
                InputManager.KeyReleasedEvent += OnKeyReleased;
                menu.MenuItemSelectedEvent += OnMenuItemSelected;
            }
            else
            {
                InputManager.BGamePadButtonReleasedEvent -= OnBGamePadButtonReleased;
                InputManager.KeyReleasedEvent -= OnKeyReleased;
                menu.MenuItemSelectedEvent -= OnMenuItemSelected;
            }
        }

        public void OnBGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            if (!Active)
                return;

            if (UserProfile.InputType != args.playerIndex)
                return;

            if (GoBackEvent != null)
                GoBackEvent(this);
        }

        public void OnKeyReleased(object sender, KeyEventArgs args)
        {
            if (!Active)
                return;

            if (UserProfile.InputType != InputType.Keyboard)
                return;

            if (args.key == Keys.Escape && GoBackEvent != null)
                GoBackEvent(this);
        }

        public void OnMenuItemSelected(string itemSelected)
        {
            if (!Active)
                return;

            if (itemSelected == "Continue")
            {
                // Written before the event is raised, so the vehicle selection and the race read
                // them.
                raceSetupInfo.TotalLaps = laps.SelectedIndex + 1;
                raceSetupInfo.AIDifficulty = (AIDifficulty)aiDifficulty.SelectedIndex;
                raceSetupInfo.InitialSkill = SkillHelper.GetSkill(raceSetupInfo.AIDifficulty);

                if (NextScreenEvent != null)
                    NextScreenEvent(this);
            }
            else if (itemSelected == "Go Back")
            {
                if (GoBackEvent != null)
                    GoBackEvent(this);
            }
        }
    }
}
