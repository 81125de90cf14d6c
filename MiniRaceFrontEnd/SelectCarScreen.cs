/*
 * Season-mode screen for choosing which owned car to drive and its color. Left/Right on the
 * keyboard or stick cycle through GarageInfo.OwnedCars, and Space or the Y button cycle the color.
 * Each change shows the car in the front-end scene and refreshes the name, class and price labels,
 * and Render adds performance points beside the stat labels. The menu's Select Car option writes
 * the browsed car index and color into the garage. Both menu options, as well as B and Escape,
 * raise GoBackToGarageEvent. Deactivate puts the scene back on the garage's selected car and asks
 * for the profile to be saved.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Shared.GUI2D;
using Microsoft.Xna.Framework.Input;
using Shared.Graphics;
using Shared.Audio;
using Shared.Input;

namespace MiniRaceFrontEnd
{
	public class SelectCarScreen : SeasonBaseScreen
	{
		/// <summary>
		/// Menu texts. OnOptionSelected compares against these entries by position, so their order
		/// matters.
		/// </summary>
		List<string> listOptionNames;
		VerticalMenu selectCarScreenOptions;
		
		ShadowTextLabel classLabel;
		ShadowTextLabel priceLabel;
		ShadowTextLabel accelerationLabel;
		ShadowTextLabel velocityLabel;
		ShadowTextLabel gripLabel;
		ShadowTextLabel carNameLabel;

		/// <summary>
		/// Index into OwnedCars of the car being browsed; a negative value blocks car and color
		/// input.
		/// </summary>
		int vehicleSelected;
		/// <summary>
		/// Index into AvailableColorsToSelect.
		/// </summary>
		int colorSelected;
		/// <summary>
		/// Auto-repeat timers for each stick direction. A zero value means the next update with the
		/// stick held changes the car.
		/// </summary>
		float pressingLeftTimer;
		float pressingRightTimer;

		public event ScreenEventDelegate GoBackToGarageEvent;

		public SelectCarScreen(ContentManager content, 
			GraphicsDevice graphics, 
			SpriteBatch spriteBatch,
			InputManager inputManager, 
			Rectangle windowRect,
			FrontEndScene scene)
			: base(
				content, 
				graphics, 
				spriteBatch,
				inputManager, 
				windowRect,
				"Buy New Car Screen",
				scene)
		{
			vehicleSelected = 0;
			colorSelected = 0;

			listOptionNames = new List<string>() { "Select Car", "Go Back To Garage"};
			
			selectCarScreenOptions = 
				new VerticalMenu(this, "Fonts/FormalFontBig", listOptionNames,
				new Color(0f, 0.1f, 0.2f, 1f), Color.White, 1.25f,
				new Vector2(0.5f, 0.85f),
				VerticalMenuItemsAlingment.Center,
				new Rectangle(140, 650, 1000, 100),
				new Color(0, 0, 0, 0f)
				);
			
			AddControl(selectCarScreenOptions);

			// Car name
			carNameLabel = new ShadowTextLabel(this, "Fonts/FormalFontBig",
				"Car Name",
				Color.LightGreen, Color.DarkGreen, 1, new Vector2(0.5f, 0.7f),
				GUILocation.Center);

			AddControl(carNameLabel);

			// Class
			classLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal",
				"Class: ?",
				Color.Black, Color.White, 1, new Vector2(0.9f, 0.2f),
				GUILocation.UpperRight);

			AddControl(classLabel);

			// Price
			priceLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal",
				"Price: 0 credits",
				Color.Black, Color.White, 1, new Vector2(0.9f, 0.25f),
				GUILocation.UpperRight);

			AddControl(priceLabel);

			// Acceleration
			accelerationLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal",
				"Acceleration:",
				Color.Black, Color.White, 1, new Vector2(0.825f, 0.35f),
				GUILocation.UpperRight);

			AddControl(accelerationLabel);

			// Velocity
			velocityLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal",
				"Velocity:",
				Color.Black, Color.White, 1, new Vector2(0.825f, 0.4f),
				GUILocation.UpperRight);

			AddControl(velocityLabel);

			// Grip
			gripLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal",
				"Grip:",
				Color.Black, Color.White, 1, new Vector2(0.825f, 0.45f),
				GUILocation.UpperRight);

			AddControl(gripLabel);

			// The hint labels are not kept in fields, because nothing here changes them after
			// creation.
			ShadowTextLabel textChangeCarColorLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal",
				"Press SpaceBar or Y to change the Color",
				new Color(0.4f, 0.0f, 0.0f), new Color(1.0f, 0.7f, 0.7f), 1, new Vector2(0.5f, 0.1f),
				GUILocation.Center);

			AddControl(textChangeCarColorLabel);


			ShadowTextLabel textChangeCarLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal",
				"Press Left and Right to change the Selected Car",
				new Color(0.4f, 0.0f, 0.0f), new Color(1.0f, 0.7f, 0.7f), 1, new Vector2(0.5f, 0.15f),
				GUILocation.Center);

			AddControl(textChangeCarLabel);
		}

		public override void Activate(InputType inputType)
		{
			base.Activate(inputType);

			pressingLeftTimer = 0;
			pressingRightTimer = 0;

			MiniRaceSetupInfo.GarageInfo garageInfo = UserProfile.SeasonModeInfo.GarageInfo;
			// Browsing starts from the garage's committed car and its stored color.
			vehicleSelected = garageInfo.SelectedCarIndex;

			colorSelected = garageInfo.SelectedCar.ColorIndex;

			Color vehicleColor = MiniRaceSetupInfo.AvailableVehicles.AvailableColorsToSelect[colorSelected];

			frontEndScene.SetFocusedCar(garageInfo.SelectedCar.Name, vehicleColor);

			UpdateTextLabels();

			// Gives the option menu focus when the screen is entered.
			selectCarScreenOptions.GainFocus();
		}

		public override void Deactivate()
		{
			base.Deactivate();

			MiniRaceSetupInfo.VehicleDesc car = UserProfile.SeasonModeInfo.GarageInfo.SelectedCar;
			string vehicleName = car.Name;
			Color vehicleColor = MiniRaceSetupInfo.AvailableVehicles.AvailableColorsToSelect[car.ColorIndex];

			// Resets the scene to the committed car, so a car that was only browsed does not stay
			// on show after leaving.
			frontEndScene.SetFocusedCar(vehicleName, vehicleColor);

			// Flags the profile for saving, which also covers colors already written onto owned
			// cars.
			UserProfile.MustSaveNextUpdate = true;
		}

		protected override void RegisterCallbacks()
		{
			InputManager.BGamePadButtonReleasedEvent += OnGamePadBButtonReleasedEvent;
            InputManager.YGamePadButtonReleasedEvent += OnGamePadYButtonReleasedEvent;
            InputManager.GamePadUpdateEvent += OnGamePadUpdateEvent;
			
			InputManager.KeyReleasedEvent += OnKeyReleased;

			selectCarScreenOptions.MenuItemSelectedEvent +=
				new MenuItemEventDelegate(OnOptionSelected);
		}

		protected override void UnregisterCallbacks()
		{
			InputManager.BGamePadButtonReleasedEvent -= OnGamePadBButtonReleasedEvent;
            InputManager.YGamePadButtonReleasedEvent -= OnGamePadYButtonReleasedEvent;
            InputManager.GamePadUpdateEvent -= OnGamePadUpdateEvent;
			
			InputManager.KeyReleasedEvent -= OnKeyReleased;

			// Removing a fresh delegate instance works, because delegates compare equal by target
			// and method.
			selectCarScreenOptions.MenuItemSelectedEvent -=
				new MenuItemEventDelegate(OnOptionSelected);
		}

		public override void Render(float elapsedInSecs, RenderTarget2D finalRenderTarget)
		{
			base.Render(elapsedInSecs, finalRenderTarget);

			// Points come from the browsed car, so they follow Left/Right immediately.
			MiniRaceSetupInfo.VehicleDesc vehicle = UserProfile.SeasonModeInfo.GarageInfo.OwnedCars[vehicleSelected];
			int velocityLevel = vehicle.VelocityLevel;
			int accelerationLevel = vehicle.AccelerationLevel;
			int gripLevel = vehicle.GripLevel;
		
			// Points are drawn at 0.83 of the width, just right of the stat labels anchored at
			// 0.825, on rows matching their heights of 0.35, 0.4 and 0.45. For a 1280x720 window
			// this gives x 1062 and rows 252, 288 and 324.
			float xPosition = (float)Math.Round(0.83f * WindowRect.Width);
			float accelYposFinal = (float)Math.Round(0.35f * WindowRect.Height);
			float velYposFinal = (float)Math.Round(0.4f * WindowRect.Height);
			float gripYposFinal = (float)Math.Round(0.45f * WindowRect.Height);

			SpriteBatch.Begin();

			RenderPerformancePoints(new Vector2(xPosition, accelYposFinal), accelerationLevel);

			RenderPerformancePoints(new Vector2(xPosition, velYposFinal), velocityLevel);

			RenderPerformancePoints(new Vector2(xPosition, gripYposFinal), gripLevel);

			SpriteBatch.End();
		}

		private void UpdateSelectedCar()
		{
			// A negative index on either value makes the call do nothing.
			if (vehicleSelected >= 0 && colorSelected >= 0)
			{
				MiniRaceSetupInfo.GarageInfo garageInfo = UserProfile.SeasonModeInfo.GarageInfo;
				MiniRaceSetupInfo.VehicleDesc vehicle = garageInfo.OwnedCars[vehicleSelected];
				// colorSelected follows the newly shown car's stored color, so Y or Space then
				// cycle from there.
				colorSelected = vehicle.ColorIndex;

				Color vehicleColor = MiniRaceSetupInfo.AvailableVehicles.AvailableColorsToSelect[colorSelected];

				frontEndScene.SetFocusedCar(vehicle.Name, vehicleColor);

				// Play beep global sound
				GUIAudioManager.Instance.PlayCue("BeepSound");

				UpdateTextLabels();
			}
		}

		private void UpdateSelectedCarColor()
		{
			if (vehicleSelected >= 0 && colorSelected >= 0)
			{
				MiniRaceSetupInfo.GarageInfo garageInfo = UserProfile.SeasonModeInfo.GarageInfo;
				MiniRaceSetupInfo.VehicleDesc vehicle = garageInfo.OwnedCars[vehicleSelected];

				Color vehicleColor = MiniRaceSetupInfo.AvailableVehicles.AvailableColorsToSelect[colorSelected];

				// The color is written onto the owned car right away, so it stays even if the
				// player leaves through Go Back.
				vehicle.ColorIndex = colorSelected;

				frontEndScene.SetFocusedCar(vehicle.Name, vehicleColor);

				// Play beep global sound
				GUIAudioManager.Instance.PlayCue("BeepSound");
			}
		}

		private void UpdateTextLabels()
		{
			// A negative index or a null garage entry leaves the labels as they are.
			if (vehicleSelected < 0) return;
			
			MiniRaceSetupInfo.GarageInfo garageInfo = UserProfile.SeasonModeInfo.GarageInfo;
			MiniRaceSetupInfo.VehicleDesc vehicle = garageInfo.OwnedCars[vehicleSelected];
			
			if (vehicle == null) return;

			carNameLabel.Text = vehicle.Name;

			string finalText = "Class: ";
			// Any ClassLimitation other than A, B or C shows as "?".
			switch (vehicle.Class)
			{
				case MiniRaceSetupInfo.ClassLimitation.ClassA:
					finalText += "A";
					break;
				case MiniRaceSetupInfo.ClassLimitation.ClassB:
					finalText += "B";
					break;
				case MiniRaceSetupInfo.ClassLimitation.ClassC:
					finalText += "C";
					break;
				default:
					finalText += "?";
					break;
			}

			classLabel.Text = finalText;

			finalText = "Price: " + vehicle.Price + " credits";
			priceLabel.Text = finalText;
		}

		public override void OnGamePadUpdateEvent(object sender, GamePadEventArgs args)
		{
			if (!Active) return;
			// Only the gamepad whose index matches the profile's input type drives this screen.
			if (UserProfile.InputType != args.playerIndex) return;
			if (vehicleSelected < 0) return;

			int lastVehicle = vehicleSelected;
			MiniRaceSetupInfo.GarageInfo garageInfo = UserProfile.SeasonModeInfo.GarageInfo;

			// Stick right steps to the previous index, wrapping to the last car; stick left steps
			// to the next index by modulo. This matches keyboard Right and Left.
			if (args.leftThumbStick.X > 0.5f)
			{
				// The car changes only while the timer is 0. The timer grows while the stick is
				// held and drops back to 0 after passing 0.25 s, so the following update changes
				// the car again. At 1/60 s per update: a change on update 1, the timer passes 0.25
				// on update 16, and the next change comes on update 17.
				if (pressingRightTimer == 0)
				{
					vehicleSelected--;

					if (vehicleSelected < 0)
					{
						vehicleSelected = garageInfo.OwnedCars.Count - 1;
					}
				}

				pressingRightTimer += args.timeElapsed;
				// Pushing one way clears the other timer, so reversing changes the car at once.
				pressingLeftTimer = 0;

				if (pressingRightTimer > 0.25f)
				{
					pressingRightTimer = 0;
				}
			}
			else if (args.leftThumbStick.X < -0.5f)
			{
				if (pressingLeftTimer == 0)
				{
					vehicleSelected = (vehicleSelected + 1) % garageInfo.OwnedCars.Count;
				}

				pressingLeftTimer += args.timeElapsed;
				pressingRightTimer = 0;

				if (pressingLeftTimer > 0.25f)
				{
					pressingLeftTimer = 0;
				}
			}
			else
			{
				pressingLeftTimer = 0;
				pressingRightTimer = 0;
			}

			// The scene, sound and labels refresh only if the index moved. With a single owned
			// car, both wraps return index 0 and nothing happens.
			if (lastVehicle != vehicleSelected)
			{
				UpdateSelectedCar();
			}
		}

		public override void OnGamePadBButtonReleasedEvent(object sender, GamePadEventArgs args)
		{
			if (!Active) return;
			if (UserProfile.InputType != args.playerIndex) return;

			if (GoBackToGarageEvent != null)
				GoBackToGarageEvent(this);
		}

		public void OnGamePadYButtonReleasedEvent(object sender, GamePadEventArgs args)
		{
			if (!Active) return;
			if (UserProfile.InputType != args.playerIndex) return;
			if (vehicleSelected < 0) return;

			// Cycles with wrap-around; for example, with 8 colors, index 7 goes to 0.
			colorSelected = (colorSelected + 1) % MiniRaceSetupInfo.AvailableVehicles.AvailableColorsToSelect.Count;

			UpdateSelectedCarColor();
		}

		public void OnKeyReleased(object sender, KeyEventArgs args)
		{
			if (!Active) return;
			if (UserProfile.InputType != InputType.Keyboard) return;

			// Escape is handled before the vehicle guard, so leaving works whatever the index.
			if (args.key == Keys.Escape)
			{
				if (GoBackToGarageEvent != null)
					GoBackToGarageEvent(this);

				return;
			}

			if (vehicleSelected >= 0)
			{
				MiniRaceSetupInfo.GarageInfo garageInfo = UserProfile.SeasonModeInfo.GarageInfo;

				if (args.key == Keys.Left)
				{
					// Left moves to the next index and Right to the previous one, as on the stick.
					// Unlike the stick, UpdateSelectedCar runs here even when the wrap returns the
					// same index.
					vehicleSelected = (vehicleSelected + 1) % garageInfo.OwnedCars.Count;

					UpdateSelectedCar();
				}
				else if (args.key == Keys.Right)
				{
					vehicleSelected--;

					if (vehicleSelected < 0)
					{
						vehicleSelected = garageInfo.OwnedCars.Count - 1;
					}

					UpdateSelectedCar();
				}
				else if (args.key == Keys.Space)
				{
					colorSelected = (colorSelected + 1) % MiniRaceSetupInfo.AvailableVehicles.AvailableColorsToSelect.Count;

					UpdateSelectedCarColor();
				}
			}
		}

		public void OnOptionSelected(string optionName)
		{
			if (!Active) return;

			if (optionName == listOptionNames[0]) // Select Car
			{
				// Select Car commits the browsed index first, then stores colorSelected on
				// GarageInfo.SelectedCar.
				UserProfile.SeasonModeInfo.GarageInfo.SelectedCarIndex = vehicleSelected;
				
				UserProfile.SeasonModeInfo.GarageInfo.SelectedCar.ColorIndex = colorSelected;
			}
			else if (optionName == listOptionNames[1])
			{
				// Go Back	
			}

			// Both options end by returning to the garage.
			if (GoBackToGarageEvent != null)
				GoBackToGarageEvent(this);
		}

	}
}
