/*
 * Shows a horizontal menu of the available tracks plus a final return entry, draws the focused
 * track's icon, and reports the player's choice through events. The constructor builds the menu
 * and sizes the icon array, LoadResources fills it, and Render draws the icon in a framed box.
 * Activate and Deactivate add and remove the input and menu handlers. Picking a track writes its
 * file name into the shared RaceSetupInfo before TrackSelectedEvent fires; Escape, the B button or
 * the last entry raise GoBackToMainMenuEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.GameStateMachine;

using Shared.GUI2D;
using Shared.Audio;
using Shared.Graphics;
using Shared.Input;
using Graphics;

using MiniRaceSetupInfo;


namespace MiniRaceFrontEnd
{
    public class SelectTrackScreen : MiniRaceScreen
    {
        /// <summary>
        /// Shared with the caller; OnTrackSelected writes the chosen TrackFilename into it.
        /// </summary>
        private RaceSetupInfo raceSetupInfo;
        private List<string> trackNames;
        private HorizontalMenu trackSelect;

        /// <summary>
        /// One icon per track, in the same order as the menu entries, so a menu index can look up
        /// its icon directly.
        /// </summary>
        private Texture2D[] trackImages;

        public event ScreenEventDelegate GoBackToMainMenuEvent;
        public event ScreenEventDelegate TrackSelectedEvent;
     
        /// <summary>
        /// Creates a Track Select Screen.
        /// </summary>
        public SelectTrackScreen(ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch,
          InputManager inputManager, Rectangle windowRect, FrontEndScene scene, RaceSetupInfo raceSetupInfo) :
          base(content, graphics, spriteBatch, inputManager, windowRect, "Select Track", scene)
        {
            this.raceSetupInfo = raceSetupInfo;

            ReadOnlyCollection<TrackDesc> tracks = AvailableTracks.Tracks;
            trackNames = new List<string>();
            foreach (TrackDesc t in tracks)
            {
                trackNames.Add(t.Name);
            }
            // Appended after every track, so its index equals the track count; with 3 tracks,
            // index 3 means go back.
            trackNames.Add("Go Back To Menu");

            trackSelect = new HorizontalMenu(this, "Fonts/FormalFontBig", trackNames, new Color(0f, 0.1f, 0.2f, 1.0f), 
              Color.White,
              1.25f, new Vector2(0.5f, 0.85f), new Vector2(1.2f, 0.15f), new Color(0.25f, 0.3f, 0.4f, 0.5f));
            AddControl(trackSelect);

            // Only allocated here; the entries stay null until LoadResources runs, so that must
            // happen before Render.
            trackImages = new Texture2D[tracks.Count];
        }

        /// <summary>
        /// Loads needed resources.
        /// </summary>
        public override void LoadResources()
        {
            base.LoadResources();

            // The icons are read from the track descriptions only after this call loads them.
            AvailableTracks.LoadTrackIcons(ContentManager);

            ReadOnlyCollection<TrackDesc> tracks = AvailableTracks.Tracks;
            for (int i = 0; i < trackImages.Length; i++)
            {
                trackImages[i] = tracks[i].Icon;
            }
        }

        /// <summary>
        /// Activate the screen.
        /// </summary>
        public override void Activate(InputType inputType)
        {
            // Each Activate must be paired with a Deactivate, or the handlers are added twice and
            // fire twice per input.
            RegisterCallbacks(true);

            trackSelect.GainFocus();

            base.Activate(inputType);
        }

        /// <summary>
        /// Deactivate the visual elements.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            // Removed after the base deactivation so the screen stops reacting to input while
            // hidden.
            RegisterCallbacks(false);
        }

        /// <summary>
        /// Update the screen.
        /// </summary>
        public override void Update(float elapsedInSecs)
        {
            base.Update(elapsedInSecs);
        }

        /// <summary>
        /// Render the current scene.
        /// </summary>
        public override void Render(float elapsedInSecs, RenderTarget2D finalRenderTarget)
        {
            base.Render(elapsedInSecs, finalRenderTarget);

            int index = trackSelect.FocusedItemIndex;
            // The return entry's index equals trackImages.Length, so no icon is drawn while it is
            // focused.
            if (index < trackImages.Length)
            {
                SpriteBatch.Begin();
                // The black rectangle sits one pixel outside the white one, which leaves a 1-pixel
                // black border.
                SpriteBatch.Draw(PlainColorTexture.PlainTexture, new Rectangle(263, 74, 754, 437), Color.Black);
                SpriteBatch.Draw(PlainColorTexture.PlainTexture, new Rectangle(264, 75, 752, 435), Color.White);
                // A 720x405 image at (280,90) leaves a 16-pixel left margin and a 15-pixel top
                // margin inside the white box at (264,75).
                SpriteBatch.Draw(trackImages[index], new Rectangle(280, 90, 720, 405), Color.White);
                SpriteBatch.End();
            }
        }

        /// <summary>
        /// Register or unregister the keyboard, GamePad and menu callbacks.
        /// </summary>
        private void RegisterCallbacks(bool register)
        {
            if (register)
            {
                InputManager.BGamePadButtonReleasedEvent += OnBGamePadButtonReleased;
                InputManager.KeyReleasedEvent += OnKeyReleased;
                trackSelect.MenuItemSelectedEvent += OnTrackSelected;
            }
            else
            {
                InputManager.BGamePadButtonReleasedEvent -= OnBGamePadButtonReleased;
                InputManager.KeyReleasedEvent -= OnKeyReleased;
                trackSelect.MenuItemSelectedEvent -= OnTrackSelected;
            }
        }

        public void OnBGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            // Input events arrive even when another screen is showing, so inactive screens ignore
            // them.
            if (!Active)
            {
                return;
            }

            // Only the pad that matches the profile's InputType goes back.
            if (UserProfile.InputType != args.playerIndex)
            {
                return;
            }

            if (GoBackToMainMenuEvent != null)
            {
                GoBackToMainMenuEvent(this);
            }
        }

        public void OnKeyReleased(object sender, KeyEventArgs args)
        {
            if (!Active)
            {
                return;
            }

            // Escape only counts when the profile uses the keyboard, not a gamepad.
            if (UserProfile.InputType != InputType.Keyboard)
            {
                return;
            }

            if (args.key == Microsoft.Xna.Framework.Input.Keys.Escape)
            {
                if (GoBackToMainMenuEvent != null)
                {
                    GoBackToMainMenuEvent(this);
                }
            }
        }

        /// <summary>
        /// The selection is decided by FocusedItemIndex rather than the itemSelected text.
        /// </summary>
        public void OnTrackSelected(string itemSelected)
        {
            if (!Active)
            {
                return;
            }

            ReadOnlyCollection<TrackDesc> tracks = AvailableTracks.Tracks;
            // An index at or past the track count can only be the appended return entry.
            if (trackSelect.FocusedItemIndex >= tracks.Count)
            {
                if (GoBackToMainMenuEvent != null)
                {
                    GoBackToMainMenuEvent(this);
                }
                return;
            }

            // The setup info is updated before TrackSelectedEvent fires, so listeners already see
            // the new track file.
            raceSetupInfo.TrackFilename = tracks[trackSelect.FocusedItemIndex].TrackFilename;

            if (TrackSelectedEvent != null)
            {
                TrackSelectedEvent(this);
            }
        }
    }
}
