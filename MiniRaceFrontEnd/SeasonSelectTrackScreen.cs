/*
 * Shows the one track assigned to the current season week and describes whether it is a
 * championship race or a challenge race. When "Start Race" is chosen, it fills the RaceSetupInfo
 * it was given and raises StartSeasonRaceEvent. Activate reads the challenge state, picks the
 * week's track and rewrites the labels in that order. Rendering draws two translucent panels as
 * the background, runs the base render, and then draws the track icon on top. RaceSetupInfo is
 * kept as a shared reference and written field by field, so whoever listens for
 * StartSeasonRaceEvent can read the filled setup from that same object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Shared.Input;
using MiniRaceSetupInfo;
using Shared.GUI2D;
using Graphics;
using Sound;
using System.Collections.ObjectModel;

namespace MiniRaceFrontEnd
{
    public class SeasonSelectTrackScreen : SeasonBaseScreen
    {
        public SeasonSelectTrackScreen(
            ContentManager content,
            GraphicsDevice graphics,
            SpriteBatch spriteBatch,
            InputManager inputManager,
            Rectangle windowRect,
            FrontEndScene scene,
            RaceSetupInfo raceSetupInfo)
            : base(
            content, graphics, spriteBatch, inputManager, windowRect, "Season Select Track", scene)
        {
            // Kept as a reference; FillRaceSetupInfo sets its fields but never replaces the
            // object.
            this.raceSetupInfo = raceSetupInfo;

            // Index 0 starts the race and index 1 goes back; OnMenuOptionSelected compares against
            // these exact strings.
            menuOptionNames = new List<string>(new string[] { "Start Race", "Go Back" });

            trackSelectMenu = new HorizontalMenu(
                this,
                "Fonts/FormalFontBig",
                menuOptionNames,
                new Color(0.00f, 0.10f, 0.20f, 1f),
                Color.White,
                1.25f,
                new Vector2(0.50f, 0.85f),
                new Vector2(1.2f, 0.15f),
                new Color(0.25f, 0.3f, 0.4f, 0.5f));
            AddControl(trackSelectMenu);

            // The texts set here are placeholders. On activation, UpdateLabels replaces the track
            // name, event type and challenge points. The class, points and prize texts change only
            // when SelectTrackThisWeek meets one of its four classes.
            trackNameLabel = new ShadowTextLabel(
                this,
                "Fonts/FormalFontNormal",
                "Track Name",
                Color.White,
                Color.Black,
                1,
                new Vector2(0.39f, 0.15f),
                GUILocation.TOP_CENTERED);
            AddControl(trackNameLabel);

            eventTypeLabel = new ShadowTextLabel(
                this,
                "Fonts/FormalFontNormal",
                "Championship Race",
                Color.DarkOliveGreen,
                Color.White,
                1,
                new Vector2(0.265f, 0.5f));
            AddControl(eventTypeLabel);

            classLabel = new ShadowTextLabel(
                this,
                "Fonts/FormalFontNormal",
                "Class B",
                Color.DarkRed,
                Color.White,
                1,
                new Vector2(0.265f, 0.55f));
            AddControl(classLabel);

            pointsLabel = new TextLabel(
                this,
                "Fonts/FormalFontNormal",
                "X Points for 1st place",
                Color.Black,
                new Vector2(0.265f, 0.6f));
            AddControl(pointsLabel);

            prizeLabel = new TextLabel(
                this,
                "Fonts/FormalFontNormal",
                "5000 credits for winning",
                Color.Black,
                new Vector2(0.265f, 0.65f));
            AddControl(prizeLabel);

            nextChallengePointsLabel = new ShadowTextLabel(
                this,
                "Fonts/FormalFontNormal",
                "X Points to the next Challenge",
                Color.DarkBlue,
                Color.White,
                1,
                new Vector2(0.6f, 0.125f));
            AddControl(nextChallengePointsLabel);

            raceDescriptionLabel = new TextLabel[14];
            for (int i=0; i<14; i++)
            {
                raceDescriptionLabel[i] = new TextLabel(
                    this,
                    "Fonts/FormalFontSmall",
                    "",
                    Color.Black,
                    new Vector2(0.6f, 0.25f + i * 0.03f));
            }

            foreach (TextLabel label in raceDescriptionLabel)
            {
                AddControl(label);
            }
        }

        public event ScreenEventDelegate GoBackToSeasonMenuEvent;
        public event ScreenEventDelegate StartSeasonRaceEvent;

        public override void LoadResources()
        {
            base.LoadResources();

            // Loads the icons of all available tracks, so that RenderTrackImages can draw the icon
            // of whichever track is picked later.
            MiniRaceSetupInfo.AvailableTracks.LoadTrackIcons(ContentManager);
        }

        /// <summary>
        /// The order matters. isChallengeRace must be set before UpdateLabels reads it, and
        /// currTrack must be chosen before UpdateLabels uses its name. Unlike the main screen,
        /// base.Activate runs last here.
        /// </summary>
        public override void Activate(InputType inputType)
        {
            isChallengeRace = UserProfile.SeasonModeInfo.IsReadyForChallenge();

            SelectTrackThisWeek();
            UpdateLabels();
            trackSelectMenu.GainFocus();

            base.Activate(inputType);
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        public override void Update(float elapsedInSecs)
        {
            base.Update(elapsedInSecs);
        }

        /// <summary>
        /// The track image is drawn after the base render, so it appears over everything the base
        /// draws. RenderTrackImages opens and closes its own sprite batch.
        /// </summary>
        public override void Render(float elapsedInSecs, RenderTarget2D finalRenderTarget)
        {
            base.Render(elapsedInSecs, finalRenderTarget);
            RenderTrackImages();
        }

        /// <summary>
        /// The left panel spans 25% to 52% of the width and holds the track icon; the right panel
        /// spans 58% to 98% and sits behind the description. Both run from 12% to 72% of the
        /// height. For a 1280×720 window, the left panel is x=320, w=345 and the right one is
        /// x=742, w=512, both with y=86 and h=432; the float products are truncated by the int
        /// casts.
        /// </summary>
        protected override void RenderBackground(float elapsedInSecs)
        {
            Color selectedSquareColor = new Color(0.9f, 1.0f, 0.9f, 0.7f);
            Color squareColor = new Color(0.4f, 0.4f, 0.4f, 0.7f);

            int squareWidth = (int)((float)WindowRect.Width * 0.27f);
            int squareHeight = (int)((float)WindowRect.Height * 0.6f);
            int squareY = (int)((float)WindowRect.Height * 0.12f);

            Rectangle rectangleL = new Rectangle(
                (int)(0.25f * WindowRect.Width),
                squareY,
                squareWidth,
                squareHeight);
            Rectangle rectangleR = new Rectangle(
                (int)(0.58f * WindowRect.Width),
                squareY,
                (int)(0.4f * WindowRect.Width),
                squareHeight);

            // The plain texture is tinted by the colour passed to Draw, so the lighter left panel
            // and the grey right panel differ only in that colour.
            Texture2D squareTexture = PlainColorTexture.PlainTexture;
            SpriteBatch.Draw(squareTexture, rectangleL, selectedSquareColor);
            SpriteBatch.Draw(squareTexture, rectangleR, squareColor);
        }

        protected override void RegisterCallbacks()
        {
            InputManager.BGamePadButtonReleasedEvent += OnBGamePadButtonReleased;
            InputManager.KeyReleasedEvent += OnKeyReleased;
            trackSelectMenu.MenuItemSelectedEvent += OnMenuOptionSelected;
        }

        protected override void UnregisterCallbacks()
        {
            InputManager.BGamePadButtonReleasedEvent -= OnBGamePadButtonReleased;
            InputManager.KeyReleasedEvent -= OnKeyReleased;
            trackSelectMenu.MenuItemSelectedEvent -= OnMenuOptionSelected;
        }

        /// <summary>
        /// If the profile or its season info is missing, it falls back to week 0 and Class C. It
        /// keeps the tracks that suit the class in season mode and cycles through them by week
        /// number.
        /// </summary>
        private void SelectTrackThisWeek()
        {
            int currWeek = 0;
            ClassLimitation currClass = ClassLimitation.ClassC;
            if (UserProfile != null && UserProfile.SeasonModeInfo != null)
            {
                currWeek = UserProfile.SeasonModeInfo.CurrentWeek;
                currClass = UserProfile.SeasonModeInfo.CurrentClass;
            }

            Random rand = new Random(currWeek);
            List<TrackDesc> suitableTracks = new List<TrackDesc>();
            ReadOnlyCollection<TrackDesc> tracks = AvailableTracks.Tracks;
            foreach (TrackDesc desc in tracks)
            {
                if (desc.SuitableForClassLimitationInSeasonMode(currClass) == true)
                {
                    suitableTracks.Add(desc);
                }
            }

            // For example, week 7 with 3 suitable tracks gives 7 % 3 = 1, the second suitable
            // track. The same week and class always give the same track. At least one track must
            // suit the class, since a count of zero makes the modulo throw DivideByZeroException.
            int index = currWeek % suitableTracks.Count;
            currTrack = suitableTracks[index];

            // Class 3 is shown as C, 2 as B and 1 as A, so a lower limit means a higher class.
            // AnyCar is shown as the finished tournament. Any other value leaves the labels
            // from the previous activation.
            switch (currClass)
            {
                case ClassLimitation.ClassC:
                    classLabel.Text = "Class C";
                    pointsLabel.Text = "4 Points for 1st place";
                    prizeLabel.Text = "5000 credits for winning";
                    break;
                case ClassLimitation.ClassB:
                    classLabel.Text = "Class B";
                    pointsLabel.Text = "6 Points for 1st place";
                    prizeLabel.Text = "10000 credits for winning";
                    break;
                case ClassLimitation.ClassA:
                    classLabel.Text = "Class A";
                    pointsLabel.Text = "10 Points for 1st place";
                    prizeLabel.Text = "20000 credits for winning";
                    break;
                case ClassLimitation.AnyCar:
                    classLabel.Text = "Tournament Finished";
                    pointsLabel.Text = "0 Points for 1st place";
                    prizeLabel.Text = "25000 credits for winning";
                    break;
            }
        }

        /// <summary>
        /// Every one of the 14 description lines is written in both branches, so no text from a
        /// previous activation is left behind when the race type changes.
        /// </summary>
        private void UpdateLabels()
        {
            trackNameLabel.Text = currTrack.Name;
            ClassLimitation classLim =
                UserProfile.SeasonModeInfo.GarageInfo.SelectedCar.Class;

            // The challenge state chooses both the text and the colour, so the two always agree.
            eventTypeLabel.Text = isChallengeRace == true ?
                "Challenge Race" :
                "Championship Race";
            eventTypeLabel.Color = isChallengeRace == true ?
                Color.DarkOrange :
                Color.DarkOliveGreen;

            // The value from the season info is shown exactly as returned, with no clamping or
            // formatting.
            int points = UserProfile.SeasonModeInfo.PointsToNextChallengeRace();
            nextChallengePointsLabel.Text =
                points.ToString() + " Points to the next Challenge Race";

            if (isChallengeRace == true)
            {
                raceDescriptionLabel[0].Text = "This is a Challenge Race! Hope you are up for the";
                raceDescriptionLabel[1].Text = "challenge mate, 'cause this ain't going to be easy.";
                raceDescriptionLabel[2].Text = "";
                raceDescriptionLabel[3].Text = "You've done well so far in this class, but now you'll";
                raceDescriptionLabel[4].Text = "have to measure yourself against the best. This is a";
                raceDescriptionLabel[5].Text = "1 on 1 race against the top driver of the class.";
                raceDescriptionLabel[6].Text = "";
                raceDescriptionLabel[7].Text = "Winning this race will grant you a lot of money and";
                raceDescriptionLabel[8].Text = "is the only way to get access to the races in the";
                raceDescriptionLabel[9].Text = "next class. But losing will take points off your";
                raceDescriptionLabel[10].Text = "classification. So be ready for a tough one here,";
                raceDescriptionLabel[11].Text = "your opponent is not going give anything away.";
                raceDescriptionLabel[12].Text = "";
                raceDescriptionLabel[13].Text = "Good luck!";
            }
            else
            {
                raceDescriptionLabel[0].Text = "Race against 7 normal opponents in this championship";
                raceDescriptionLabel[1].Text = "race. Finishing in the top positions will award";
                raceDescriptionLabel[2].Text = "you with points and credits.";
                raceDescriptionLabel[3].Text = "";
                raceDescriptionLabel[4].Text = "You may use the credits to access to new and faster";
                raceDescriptionLabel[5].Text = "cars. You will need to get points to access to the";
                raceDescriptionLabel[6].Text = "challenge races. Challenge races are the main event";
                raceDescriptionLabel[7].Text = "of the tournament and the only way to progress to the";
                raceDescriptionLabel[8].Text = "next class level.";
                raceDescriptionLabel[9].Text = "";
                raceDescriptionLabel[10].Text = "The class level determines what vehicles will your";
                raceDescriptionLabel[11].Text = "opponents drive.";
                raceDescriptionLabel[12].Text = "";
                raceDescriptionLabel[13].Text = "";
            }
        }

        /// <summary>
        /// Scales the icon to 24% of the window width and keeps its aspect ratio. For a 1280×720
        /// window and a 256×128 icon, the width is 307, the scale is 307/256 ≈ 1.199 and the height
        /// is 153; the icon is placed at x=339, y=162, inside the left background panel. Begin and
        /// End are always paired, even when there is no icon to draw.
        /// </summary>
        private void RenderTrackImages()
        {
            SpriteBatch.Begin();
            if (currTrack != null && currTrack.Icon != null)
            {
                Size trackImageSize = new Size(currTrack.Icon.Width, currTrack.Icon.Height);

                int imageWidth = (int)(WindowRect.Width * 0.24f);
                float imageWidthScale = (float)imageWidth / (float)trackImageSize.Width;
                int imageHeight = (int)(imageWidthScale * trackImageSize.Height);

                int imageY = (int)(WindowRect.Height * 0.225f);
                Rectangle trackRect = new Rectangle(
                    (int)(0.265f*WindowRect.Width),
                    imageY,
                    imageWidth,
                    imageHeight);

                if (currTrack.Icon != null)
                {
                    SpriteBatch.Draw(currTrack.Icon, trackRect, Color.White);
                }
            }
            SpriteBatch.End();
        }

        /// <summary>
        /// Colours are assigned last, because AssignUniqueColorsForCars works on raceSetupInfo
        /// after PlayerInfos has been filled by either branch.
        /// </summary>
        private void FillRaceSetupInfo()
        {
            if (isChallengeRace == true)
            {
                FillChallengeRaceSetupInfo();
            }
            else
            {
                FillNormalRaceSetupInfo();
            }

            AvailableVehicles.AssignUniqueColorsForCars(raceSetupInfo);
        }

        /// <summary>
        /// Builds an eight-car championship race of 3 laps on the week's track. The initial skill
        /// is the skill for the profile's career difficulty plus DCB from the season info.
        /// </summary>
        public void FillNormalRaceSetupInfo()
        {
            ClassLimitation currClass = UserProfile.SeasonModeInfo.CurrentClass;

            raceSetupInfo.AIDifficulty = UserProfile.PlayerDesc.CareerModeDifficulty;
            raceSetupInfo.InitialSkill =
                SkillHelper.GetSkill(raceSetupInfo.AIDifficulty) +
                UserProfile.SeasonModeInfo.DCB;

            raceSetupInfo.ClassLimitation = currClass;
            raceSetupInfo.EventType = EventType.ChampionshipRace;
            raceSetupInfo.TotalLaps = 3;
            raceSetupInfo.TrackFilename = currTrack.TrackFilename;

            PlayerDesc[] playerInfos = new PlayerDesc[8];
            // The human always takes slot 0 with the profile's input type, which is how the race
            // knows which device drives this car.
            playerInfos[0] = UserProfile.PlayerDesc.Clone();
            playerInfos[0].IsHumanPlayer = true;
            playerInfos[0].Vehicle = UserProfile.SeasonModeInfo.GarageInfo.SelectedCar.Clone();
            playerInfos[0].InputType = UserProfile.InputType;
            // Slots 1 to 7 are AI drivers with a random name, a random vehicle from the current
            // class and a random colour index.
            for (int i = 1; i < 8; i++)
            {
                playerInfos[i] = new PlayerDesc();
                playerInfos[i].IsHumanPlayer = false;
                playerInfos[i].CareerModeDifficulty = raceSetupInfo.AIDifficulty;
                playerInfos[i].Name = MiniRaceUtils.PickUpRandomAIPlayerName();
                playerInfos[i].Vehicle = AvailableVehicles.PickRandomVehicle(currClass).Clone();
                playerInfos[i].Vehicle.ColorIndex = AvailableVehicles.PickRandomColorIndex();
            }

            raceSetupInfo.PlayerInfos = playerInfos;
        }

        /// <summary>
        /// Builds a one-on-one challenge race of 3 laps with the same difficulty and skill rules as
        /// the championship race. The only opponent gets the challenger name for the class and the
        /// best vehicle of the class, and no colour index is set for it here.
        /// </summary>
        public void FillChallengeRaceSetupInfo()
        {
            ClassLimitation currClass = UserProfile.SeasonModeInfo.CurrentClass;

            raceSetupInfo.AIDifficulty = UserProfile.PlayerDesc.CareerModeDifficulty;
            raceSetupInfo.InitialSkill =
                SkillHelper.GetSkill(raceSetupInfo.AIDifficulty) +
                UserProfile.SeasonModeInfo.DCB;

            raceSetupInfo.ClassLimitation = currClass;
            raceSetupInfo.EventType = EventType.ChallengeRace;
            raceSetupInfo.TotalLaps = 3;
            raceSetupInfo.TrackFilename = currTrack.TrackFilename;

            PlayerDesc[] playerInfos = new PlayerDesc[2];
            playerInfos[0] = UserProfile.PlayerDesc.Clone();
            playerInfos[0].IsHumanPlayer = true;
            playerInfos[0].Vehicle = UserProfile.SeasonModeInfo.GarageInfo.SelectedCar.Clone();
            playerInfos[0].InputType = UserProfile.InputType;

            playerInfos[1] = new PlayerDesc();
            playerInfos[1].IsHumanPlayer = false;
            playerInfos[1].CareerModeDifficulty = raceSetupInfo.AIDifficulty;
            playerInfos[1].Name = MiniRaceUtils.PickUpChallengerName(currClass);
            playerInfos[1].Vehicle = AvailableVehicles.PickBestVehicle(currClass).Clone();

            raceSetupInfo.PlayerInfos = playerInfos;
        }

        /// <summary>
        /// A B release returns to the season menu, the same as the "Go Back" option.
        /// </summary>
        public void OnBGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            if (Active == false)
            {
                return;
            }
            // Only the pad whose player index matches the human's InputType is handled.
            if (UserProfile.InputType != args.playerIndex)
            {
                return;
            }

            if (GoBackToSeasonMenuEvent != null)
            {
                GoBackToSeasonMenuEvent(this);
            }
        }

        /// <summary>
        /// Escape counts only when the profile plays with the keyboard; any other key is ignored.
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
                if (GoBackToSeasonMenuEvent != null)
                {
                    GoBackToSeasonMenuEvent(this);
                }
            }
        }

        public void OnMenuOptionSelected(string itemSelected)
        {
            if (Active == false)
            {
                return;
            }

            // The race setup is filled before the event is raised, so listeners see a complete
            // RaceSetupInfo. It is filled even when no one is listening.
            if (itemSelected == menuOptionNames[0])
            {
                FillRaceSetupInfo();

                if (StartSeasonRaceEvent != null)
                {
                    StartSeasonRaceEvent(this);
                }
            }
            else if (itemSelected == menuOptionNames[1])
            {
                if (GoBackToSeasonMenuEvent != null)
                {
                    GoBackToSeasonMenuEvent(this);
                }
            }
        }

        List<string> menuOptionNames;
        HorizontalMenu trackSelectMenu;
        ShadowTextLabel trackNameLabel;
        TextLabel eventTypeLabel;
        TextLabel classLabel;
        TextLabel pointsLabel;
        TextLabel prizeLabel;
        TextLabel nextChallengePointsLabel;
        TextLabel[] raceDescriptionLabel;

        /// <summary>
        /// Stays null until the first Activate; after that it holds the track chosen at the most
        /// recent activation.
        /// </summary>
        TrackDesc currTrack;
        /// <summary>
        /// Read once per activation, so it is not updated if the season state changes while the
        /// screen stays active.
        /// </summary>
        bool isChallengeRace;
        RaceSetupInfo raceSetupInfo;
    }
}
