/*
 * Runs the season-mode car shop: the player browses cars not yet in the garage, previews them in
 * the 3D scene with a chosen color, and buys one. Activate rebuilds the not-owned list and either
 * shows the first car with its stats, or switches to a "no more vehicles" state where
 * vehicleSelected is -1 and the buy item is disabled. Stick, arrow keys, Y and Space change
 * vehicleSelected or colorSelected, then call UpdateSelectedCar or UpdateSelectedCarColor, which
 * push the choice to frontEndScene and refresh the labels. Choosing "Buy Car" with enough money
 * opens a yes/no box, and every input handler ignores input while confirmSellMsgBox is non-null.
 * OnSellConfirmed charges the price, adds the car to the garage, selects it and raises
 * GoBackToGarageEvent, and Deactivate then shows the garage's selected car again.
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

using Shared.GUI2D;
using Shared.Input;

using MiniRaceSetupInfo;

namespace MiniRaceFrontEnd
{
    public class BuyNewCarScreen : SeasonBaseScreen
    {
        /// <summary>
        /// Menu item texts; the handlers compare against index 0 ("Buy Car") and index 1 ("Go Back
        /// To Garage"), so the order they are added in matters.
        /// </summary>
        private List<string> listOptionNames;
        private VerticalMenu buyScreenOptions;

        // Info about the car
        private ShadowTextLabel classLabel;
        private ShadowTextLabel priceLabel;
        private ShadowTextLabel accelerationLabel;
        private ShadowTextLabel velocityLabel;
        private ShadowTextLabel gripLabel;
        private ShadowTextLabel carNameLabel;
        private ShadowTextLabel changeColorLabel;
        private ShadowTextLabel changeCarLabel;

        /// <summary>
        /// Shown only when every available vehicle is already owned; Activate and OnSellConfirmed
        /// toggle them against the rest of the labels.
        /// </summary>
        private ShadowTextLabel noMoreVehiclesLabel1;
        private ShadowTextLabel noMoreVehiclesLabel2;

        // Screen Event Handlers
        public event ScreenEventDelegate GoBackToGarageEvent;

        // Message Boxes
        private MessageBox confirmSellMsgBox;

        // State fields
        private List<string> listVehiclesNotOwned;
        /// <summary>
        /// Index into listVehiclesNotOwned, or -1 when that list is empty; the input handlers and
        /// Render check for -1 before indexing.
        /// </summary>
        private int vehicleSelected;
        /// <summary>
        /// Index into AvailableVehicles.AvailableColorsToSelect, or -1 when there is no car to
        /// show.
        /// </summary>
        private int colorSelected;

        /// <summary>
        /// Auto-repeat timers for a held thumbstick: a move happens only while a timer is 0, and a
        /// timer is reset to 0 once it passes 0.25 s.
        /// </summary>
        private float pressingLeftTimer;
        private float pressingRightTimer;
        

        /// <summary>
        /// Reading this while vehicleSelected is -1 makes the List indexer throw
        /// ArgumentOutOfRangeException, so callers should only use it when the list is non-empty.
        /// </summary>
        public string VehicleSelected
        {
            get
            {
                return listVehiclesNotOwned[vehicleSelected];
            }
        }


        /// <summary>
        /// Builds the list and every control once; which labels are visible and which car is
        /// focused is decided later in Activate.
        /// </summary>
        public BuyNewCarScreen( ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch,
               InputManager inputManager, Rectangle windowRect, FrontEndScene scene)
               : base(content, graphics, spriteBatch, inputManager, windowRect, "Buy New Car Screen", scene)
        {
            vehicleSelected = 0;
            colorSelected = 0;

            // The null checks inside let this run before a profile is ready; Activate rebuilds the
            // list each time anyway.
            GenerateListOfNotOwnedVehicles();
            
            // Create the set of options
            listOptionNames = new List<string>();
            listOptionNames.Add("Buy Car");
            listOptionNames.Add("Go Back To Garage");
           


            // The menu gets the same name strings the handlers later compare, so EnableMenuItem,
            // DisableMenuItem and OnOptionSelected all address items by these texts.
            buyScreenOptions = new VerticalMenu(this, "Fonts/FormalFontBig", listOptionNames,
                         new Color(0.0f, 0.1f, 0.2f, 1.0f), Color.White,
                         1.25f, new Vector2(0.5f, 0.85f), 
                         VerticalMenuItemsAlingment.Center, 
                         new Rectangle(140, 650, 1000, 100), new Color(0.0f, 0.0f, 0.0f, 0.0f));

            this.AddControl(buyScreenOptions);

            // Text Labels
            carNameLabel = new ShadowTextLabel(this, "Fonts/FormalFontBig", "Car Name", Color.LightGreen, Color.DarkGreen,
                                1, new Vector2(0.5f, 0.7f), GUILocation.Center);
            this.AddControl(carNameLabel);

            classLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", "Class: ?", Color.Black, Color.White,
                                1, new Vector2(0.9f, 0.2f), GUILocation.UpperRight);
            this.AddControl(classLabel);

            priceLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", "Price: 0 credits", Color.Black, Color.White,
                                1, new Vector2(0.9f, 0.25f), GUILocation.UpperRight);
            this.AddControl(priceLabel);
            
            accelerationLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", "Acceleration:", Color.Black, Color.White,
                               1, new Vector2(0.825f, 0.35f), GUILocation.UpperRight);
            this.AddControl(accelerationLabel);

            velocityLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", "Velocity:", Color.Black, Color.White,
                                1, new Vector2(0.825f, 0.40f), GUILocation.UpperRight);
            this.AddControl(velocityLabel);

            gripLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", "Grip:", Color.Black, Color.White,
                                1, new Vector2(0.825f, 0.45f), GUILocation.UpperRight);
            this.AddControl(gripLabel);


            // The hint texts name the keys that OnKeyReleased and OnGamePadYButtonReleasedEvent
            // actually handle.
            string hintText = "Press SpaceBar or Y to change the Color";
            changeColorLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", hintText, new Color(0.4f, 0.0f, 0.0f), new Color(1.0f, 0.7f, 0.7f),
                               1, new Vector2(0.5f, 0.1f), GUILocation.Center);
            this.AddControl(changeColorLabel);

            hintText = "Press Left and Right to change the Selected Car";
            changeCarLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", hintText, new Color(0.4f, 0.0f, 0.0f), new Color(1.0f, 0.7f, 0.7f),
                               1, new Vector2(0.5f, 0.15f), GUILocation.Center);
            this.AddControl(changeCarLabel);


            // These two labels use scale 2 and are added like any other control; Activate decides
            // whether they are enabled.
            this.noMoreVehiclesLabel1 = new ShadowTextLabel(this, "Fonts/FormalFontBig", "No More Vehicles", Color.DarkRed, Color.White,
                                2, new Vector2(0.5f, 0.4f), GUILocation.Center);
            this.noMoreVehiclesLabel2 = new ShadowTextLabel(this, "Fonts/FormalFontBig", "Available In Store", Color.DarkRed, Color.White,
                                2, new Vector2(0.5f, 0.6f), GUILocation.Center);

            this.AddControl(this.noMoreVehiclesLabel1);
            this.AddControl(this.noMoreVehiclesLabel2);

        }


        /// <summary>
        /// No resources of its own; the controls load theirs through the base screen.
        /// </summary>
        public override void LoadResources()
        {
            base.LoadResources();
        }


        /// <summary>
        /// Runs each time the screen is shown, so the list, the selection and which controls are
        /// visible always match the garage at that moment.
        /// </summary>
        public override void Activate(InputType inputType)
        {
            base.Activate(inputType);

            // Zeroed timers mean the first stick tilt after entering moves the selection at once.
            pressingLeftTimer = pressingRightTimer = 0.0f;

            // Rebuilt here because every purchase adds a car to the garage, so it must drop out of
            // the shop list.
            GenerateListOfNotOwnedVehicles();

            if (listVehiclesNotOwned.Count > 0)
            {
                vehicleSelected = 0;
                VehicleDesc vehicle = AvailableVehicles.GetVehicleInfo(listVehiclesNotOwned[vehicleSelected]);
                // Starts from the color stored on the car's description, so a color picked for
                // this car earlier comes back.
                colorSelected = vehicle.ColorIndex;
                Color color = AvailableVehicles.AvailableColorsToSelect[colorSelected];
                this.frontEndScene.SetFocusedCar(listVehiclesNotOwned[vehicleSelected], color);

                this.noMoreVehiclesLabel1.Enabled = false;
                this.noMoreVehiclesLabel2.Enabled = false;
                changeColorLabel.Enabled = true;
                classLabel.Enabled = true;
                priceLabel.Enabled = true;
                accelerationLabel.Enabled = true;
                velocityLabel.Enabled = true;
                gripLabel.Enabled = true;

                // The buy item may have been disabled on an earlier visit when nothing was left,
                // so it is enabled again here.
                buyScreenOptions.EnableMenuItem(listOptionNames[0]);
                buyScreenOptions.FocusedItemIndex = 0;
            }
            else
            {
                // The -1 sentinels make the stick, Y, key and Render paths skip all list and color
                // indexing.
                vehicleSelected = -1;
                colorSelected = -1;

                this.noMoreVehiclesLabel1.Enabled = true;
                this.noMoreVehiclesLabel2.Enabled = true;
                changeColorLabel.Enabled = false;
                classLabel.Enabled = false;
                priceLabel.Enabled = false;
                accelerationLabel.Enabled = false;
                velocityLabel.Enabled = false;
                gripLabel.Enabled = false;
                this.frontEndScene.SetNoFocusedCar();

                buyScreenOptions.DisableMenuItem(listOptionNames[0]);
                // With "Buy Car" disabled, focus goes to the only usable item, "Go Back To
                // Garage".
                buyScreenOptions.FocusedItemIndex = 1;
            }

            
            // Returns early in the empty case, leaving the hidden labels with their old text.
            UpdateTextLabels();

            buyScreenOptions.GainFocus();
        }


        /// <summary>
        /// The scene was previewing a shop car, so the garage's selected car is put back in focus;
        /// after a purchase that is the new car, because OnSellConfirmed moved SelectedCarIndex to
        /// it.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            // Check with which car we must represent for selected
            VehicleDesc selectedCar = UserProfile.SeasonModeInfo.GarageInfo.SelectedCar;
            string carName = selectedCar.Name;
            Color carColor = AvailableVehicles.AvailableColorsToSelect[selectedCar.ColorIndex];
            this.frontEndScene.SetFocusedCar(carName, carColor);

            // Asks for the profile to be saved, which covers both the purchase and any color
            // written into a description.
            UserProfile.MustSaveNextUpdate = true;
        }


        /// <summary>
        /// Draws the stat dots beside the labels; the dots are not controls, so they are drawn here
        /// on each frame.
        /// </summary>
        public override void Render(float elapsedInSecs, RenderTarget2D finalRenderTarget)
        {
            base.Render(elapsedInSecs, finalRenderTarget);

            // The bounds check also covers the empty state, where vehicleSelected is -1.
            if (vehicleSelected >= 0 && vehicleSelected < listVehiclesNotOwned.Count)
            {
                // Render Performance Points of the current Vehicle
                VehicleDesc vehicleDesc = AvailableVehicles.GetVehicleInfo(listVehiclesNotOwned[vehicleSelected]);
                int velocityLevel = vehicleDesc.VelocityLevel;
                int accelerationLevel = vehicleDesc.AccelerationLevel;
                int gripLevel = vehicleDesc.GripLevel;

                // Positions are rounded to whole pixels, each beside its label: acceleration at
                // 0.35, velocity at 0.40 and grip at 0.45.
                float posX = (float)Math.Round(0.83f * WindowRect.Width);
                float velPosY = (float)Math.Round(0.40f * WindowRect.Height);
                float accPosY = (float)Math.Round(0.35f * WindowRect.Height);
                float gripPosY = (float)Math.Round(0.45f * WindowRect.Height);
                // One Begin/End pair wraps all three draws; RenderPerformancePoints expects a
                // batch that is already open.
                this.SpriteBatch.Begin();
                {
                    this.RenderPerformancePoints(new Vector2(posX, velPosY), velocityLevel);
                    this.RenderPerformancePoints(new Vector2(posX, accPosY), accelerationLevel);
                    this.RenderPerformancePoints(new Vector2(posX, gripPosY), gripLevel);
                }
                this.SpriteBatch.End();
            }
        }


        /// <summary>
        /// Keep this list and UnregisterCallbacks in step; a handler added here but not removed
        /// there stays attached to the shared InputManager.
        /// </summary>
        protected override void RegisterCallbacks()
        {
            this.InputManager.BGamePadButtonReleasedEvent += this.OnGamePadBButtonReleasedEvent;
            this.InputManager.YGamePadButtonReleasedEvent += this.OnGamePadYButtonReleasedEvent;
            this.InputManager.GamePadUpdateEvent += OnGamePadUpdateEvent;

            this.InputManager.KeyReleasedEvent += this.OnKeyReleased;

            buyScreenOptions.MenuItemSelectedEvent += OnOptionSelected;
        }


        protected override void UnregisterCallbacks()
        {
            this.InputManager.BGamePadButtonReleasedEvent -= this.OnGamePadBButtonReleasedEvent;
            this.InputManager.YGamePadButtonReleasedEvent -= this.OnGamePadYButtonReleasedEvent;
            this.InputManager.GamePadUpdateEvent -= OnGamePadUpdateEvent;

            this.InputManager.KeyReleasedEvent -= this.OnKeyReleased;

            buyScreenOptions.MenuItemSelectedEvent -= OnOptionSelected;
        }


        /// <summary>
        /// Starts from every vehicle of any class, then removes those whose Name matches an owned
        /// car; if the profile or garage is missing, the full list is kept.
        /// </summary>
        private void GenerateListOfNotOwnedVehicles()
        {
            ReadOnlyCollection<VehicleDesc> availableVehicles = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
            listVehiclesNotOwned = new List<string>();
            foreach (VehicleDesc availableVehicle in availableVehicles)
            {
                listVehiclesNotOwned.Add(availableVehicle.Name);
            }

            if ((UserProfile != null) && (UserProfile.SeasonModeInfo != null)
                 && (UserProfile.SeasonModeInfo.GarageInfo != null))
            {
                // We remove from the list the vehicles that already own
                GarageInfo garageInfo = UserProfile.SeasonModeInfo.GarageInfo;
                // The index only moves forward when nothing was removed, because RemoveAt shifts
                // the next name into slot v. For [A,B,C] owning A and B: v=0 removes A, then v=0
                // removes B, then C is kept and v becomes 1, ending the loop.
                int v = 0;
                while (v < listVehiclesNotOwned.Count)
                {
                    string currVehicle = listVehiclesNotOwned[v];

                    bool exists = garageInfo.OwnedCars.Exists(delegate(VehicleDesc desc)
                    {
                        return (desc.Name == currVehicle);
                    });

                    if (exists == true)
                    {
                        listVehiclesNotOwned.RemoveAt(v);
                    }
                    else
                    {
                        v++;
                    }
                }
            }
        }


        /// <summary>
        /// Used after the car changes: it replaces colorSelected with the new car's stored
        /// ColorIndex, so each car is shown in its own saved color, not the previous car's.
        /// </summary>
        private void UpdateSelectedCar()
        {
            // False in the empty state, where both indices are -1, so nothing is indexed.
            if ((vehicleSelected >= 0) && (colorSelected >= 0))
            {
                VehicleDesc vehicle = AvailableVehicles.GetVehicleInfo(listVehiclesNotOwned[vehicleSelected]);
                colorSelected = vehicle.ColorIndex;
                Color color = AvailableVehicles.AvailableColorsToSelect[colorSelected];
                this.frontEndScene.SetFocusedCar(listVehiclesNotOwned[vehicleSelected], color);

                GUIAudioManager.Instance.PlayCue("BeepSound");

                UpdateTextLabels();
            }
        }


        /// <summary>
        /// Used after the color changes: it shows the car in the new color and writes the index
        /// into that description's ColorIndex, the field Activate and UpdateSelectedCar read when a
        /// car is shown.
        /// </summary>
        private void UpdateSelectedCarColor()
        {
            if (vehicleSelected >= 0 && colorSelected >= 0)
            {
                Color color = AvailableVehicles.AvailableColorsToSelect[colorSelected];
                this.frontEndScene.SetFocusedCar(listVehiclesNotOwned[vehicleSelected], color);

                VehicleDesc vehicleDesc = AvailableVehicles.GetVehicleInfo(listVehiclesNotOwned[vehicleSelected]);
                vehicleDesc.ColorIndex = colorSelected;

                GUIAudioManager.Instance.PlayCue("BeepSound");

                UpdateTextLabels();
            }
        }


        /// <summary>
        /// Only the name, class and price change per car; the stat labels keep fixed text, and
        /// their dots are drawn in Render.
        /// </summary>
        private void UpdateTextLabels()
        {
            if (vehicleSelected < 0)
                return;

            VehicleDesc vehicle = AvailableVehicles.GetVehicleInfo(listVehiclesNotOwned[vehicleSelected]);
            if (vehicle == null)
                return;

            // Car name
            carNameLabel.Text = vehicle.Name;

            // Car Class
            string labelStr = "Class: ";
            // Classes other than A, B and C show "?".
            switch (vehicle.Class)
            {
                case ClassLimitation.ClassA:
                    labelStr += "A";
                    break;

                case ClassLimitation.ClassB:
                    labelStr += "B";
                    break;
                case ClassLimitation.ClassC:
                    labelStr += "C";
                    break;

                default:
                    labelStr += "?";
                    break;
            }
            classLabel.Text = labelStr;

            // Car Price
            labelStr = "Price: " + vehicle.Price + " credits";
            priceLabel.Text = labelStr;
            // Red means too expensive. It uses the same rule as the buy check: price 5000 with
            // 5000 credits is green and can be bought, and with 4999 credits it is red.
            if (vehicle.Price > UserProfile.SeasonModeInfo.Money)
            {
                priceLabel.Color = Color.DarkRed;
            }
            else
            {
                priceLabel.Color = Color.DarkGreen;
            }
        }


        /// <summary>
        /// Called on every pad update; it turns held stick tilts into car changes with a
        /// quarter-second repeat.
        /// </summary>
        public override void OnGamePadUpdateEvent(object sender, GamePadEventArgs args)
        {
            if (!this.Active)
                return;

            // Only the pad whose index matches the profile's input type is handled.
            if (UserProfile.InputType != args.playerIndex)
                return;

            // While the purchase box is open, the stick must not change the car that
            // OnSellConfirmed will buy.
            if (confirmSellMsgBox != null)
                return;

            if (vehicleSelected < 0)
                return;

            int lastVehicleSelected = vehicleSelected;
            // A tilt to the right steps to the previous index and wraps from 0 to Count-1, the
            // same direction as the Right key in OnKeyReleased.
            if (args.leftThumbStick.X > 0.5f)
            {
                if (pressingRightTimer == 0.0f)
                {
                    vehicleSelected--;
                    if (vehicleSelected < 0)
                    {
                        vehicleSelected = listVehiclesNotOwned.Count - 1;
                    }
                }
                // Repeat trace at about 0.0167 s per update: the move happens on frame 1, the
                // timer passes 0.25 around frame 16 and resets, and frame 17 moves again.
                pressingRightTimer += args.timeElapsed;
                // Zeroing the opposite timer makes a direct switch of direction move right away.
                pressingLeftTimer = 0.0f;
                if (pressingRightTimer > 0.25f)
                {
                    pressingRightTimer = 0.0f;
                }

            }
            else if (args.leftThumbStick.X < -0.5f)
            {
                if (pressingLeftTimer == 0.0f)
                {
                    // The modulo wraps forward: with 3 cars, index 2 becomes 0.
                    vehicleSelected = (vehicleSelected + 1) % listVehiclesNotOwned.Count;
                }
                pressingLeftTimer += args.timeElapsed;
                pressingRightTimer = 0.0f;
                if (pressingLeftTimer > 0.25f)
                {
                    pressingLeftTimer = 0.0f;
                }
            }
            else
            {
                // A stick back inside the ±0.5 dead zone clears both timers, so the next tilt
                // moves immediately.
                pressingLeftTimer = pressingRightTimer = 0.0f;
            }

            // With a single car both directions land back on 0, so no beep or refresh happens.
            if (lastVehicleSelected != vehicleSelected)
            {
                UpdateSelectedCar();
            }
        }


        /// <summary>
        /// B leaves for the garage without buying, except while the confirmation box is open.
        /// </summary>
        public override void OnGamePadBButtonReleasedEvent(object sender, GamePadEventArgs args)
        {
            if (!this.Active)
                return;

            if (UserProfile.InputType != args.playerIndex)
                return;

            if (confirmSellMsgBox != null)
                return;

            if (GoBackToGarageEvent != null)
            {
                GoBackToGarageEvent(this);
            }
        }


        /// <summary>
        /// Y cycles through the shared color table, wrapping from the last color back to 0.
        /// </summary>
        public void OnGamePadYButtonReleasedEvent(object sender, GamePadEventArgs args)
        {
            if (!this.Active)
                return;

            if (UserProfile.InputType != args.playerIndex)
                return;

            if (confirmSellMsgBox != null)
                return;

            if (vehicleSelected < 0)
                return;

            colorSelected = (colorSelected + 1) % AvailableVehicles.AvailableColorsToSelect.Count;
            UpdateSelectedCarColor();
        }


        /// <summary>
        /// Keyboard input counts only when the profile uses the keyboard; Escape is checked first
        /// and returns only if someone listens to GoBackToGarageEvent.
        /// </summary>
        public void OnKeyReleased(object sender, KeyEventArgs args)
        {
            if (!this.Active)
                return;

            if (UserProfile.InputType != InputType.Keyboard)
                return;

            if (args.key == Keys.Escape)
            {
                if (GoBackToGarageEvent != null)
                {
                    GoBackToGarageEvent(this);

                    return;
                }
            }

            if ((vehicleSelected >= 0) && (confirmSellMsgBox == null))
            {
                bool updateVehicle = false;
                bool updateColor = false;
                
                // Left steps to the next index and Right to the previous one, matching the stick
                // mapping above.
                if (args.key == Keys.Left)
                {
                    vehicleSelected = (vehicleSelected + 1) % listVehiclesNotOwned.Count;
                    updateVehicle = true;
                }
                else if (args.key == Keys.Right)
                {
                    vehicleSelected--;
                    if (vehicleSelected < 0)
                    {
                        vehicleSelected = listVehiclesNotOwned.Count - 1;
                    }
                    updateVehicle = true;
                }
                else if (args.key == Keys.Space)
                {
                    colorSelected = (colorSelected + 1) % AvailableVehicles.AvailableColorsToSelect.Count;
                    updateColor = true;
                }

                // The flags defer the refresh so each key triggers at most one update call.
                if (updateVehicle)
                {
                    UpdateSelectedCar();
                }
                if (updateColor)
                {
                    UpdateSelectedCarColor();
                }
                
            }

            
        }


        /// <summary>
        /// Called by the menu with the item's text; the buy branch only opens a confirmation, and
        /// the purchase itself happens in OnSellConfirmed.
        /// </summary>
        public void OnOptionSelected(string optionName)
        {
            if (!this.Active)
                return;

            if (optionName == listOptionNames[0])
            {
                // The range check on vehicleSelected stops an empty list (-1) from reaching the
                // indexer.
                if (listVehiclesNotOwned.Count >= 0 && vehicleSelected >= 0 && vehicleSelected < listVehiclesNotOwned.Count)
                {
                    VehicleDesc selectedDesc =
                        AvailableVehicles.GetVehicleInfo(listVehiclesNotOwned[vehicleSelected]);

                    // We check if the user have money to buy it...
                    if (selectedDesc != null && selectedDesc.Price <= UserProfile.SeasonModeInfo.Money)
                    {
                        // The box is 50 px in from each side, so it spans the window width minus
                        // 100.
                        confirmSellMsgBox = new MessageBox(this, new Rectangle(50, 100, this.WindowRect.Width - 100, 300),
                                                        "Are you sure you want to purchase this car?", MessageBoxButtons.YesNo);
                        this.confirmSellMsgBox.LoadResources();
                        // Controls[0] is buyScreenOptions, the first control added in the
                        // constructor, so the box takes the menu's input type.
                        confirmSellMsgBox.ShowDialog(this.Controls[0].InputType);
                        this.AddControl(confirmSellMsgBox);
                        // From here until OnSellConfirmed sets the field back to null, every input
                        // handler returns early, so vehicleSelected still names the car the box
                        // asked about.
                        this.confirmSellMsgBox.ExitMessageBoxEvent += OnSellConfirmed;
                    }
                    else
                    {
                        GUIAudioManager.Instance.PlayCue("WrongSound");
                    }

                    // Returns whether or not the box opened, so a failed purchase stays on this
                    // screen.
                    return;
                }
            }
            else if (optionName == listOptionNames[1])
            {
                if (GoBackToGarageEvent != null)
                {
                    GoBackToGarageEvent(this);
                }
            }
        }

        /// <summary>
        /// The box is removed and the field cleared first, so input works again on both answers.
        /// </summary>
        public void OnSellConfirmed(object sender, MessageBoxExitArgs args)
        {
            this.RemoveControl(confirmSellMsgBox);
            confirmSellMsgBox = null;

            if (args.exitMessage == MessageBoxExitMessage.Yes)
            {
                SeasonModeInfo seasonInfo = UserProfile.SeasonModeInfo;

                VehicleDesc selectedDesc =
                    AvailableVehicles.GetVehicleInfo(listVehiclesNotOwned[vehicleSelected]);

                // Affordability was checked before the box opened, and nothing in this screen
                // changes Money while it is open.
                seasonInfo.Money -= selectedDesc.Price;

                // We save the current color on the description
                selectedDesc.ColorIndex = colorSelected;

                // We add the vehicle to the set of vehicles we own
                seasonInfo.GarageInfo.OwnedCars.Add(selectedDesc);

                // We update the selectedCarIndex
                seasonInfo.GarageInfo.SelectedCarIndex = seasonInfo.GarageInfo.OwnedCars.Count - 1;
                               
                // We reassign the car positions of the 3D scene
                frontEndScene.AssignCarPositions(UserProfile);

                // Carry On
                if (GoBackToGarageEvent != null)
                {
                    GoBackToGarageEvent(this);
                }
            }
            else
            {
                // After "No" the list is unchanged, so this restores the same label state Activate
                // chose.
                if (listVehiclesNotOwned.Count > 0)
                {
                    this.noMoreVehiclesLabel1.Enabled = false;
                    this.noMoreVehiclesLabel2.Enabled = false;
                }
                else
                {
                    this.noMoreVehiclesLabel1.Enabled = true;
                    this.noMoreVehiclesLabel2.Enabled = true;
                }
                
            }
        }
        

        
    }
}
