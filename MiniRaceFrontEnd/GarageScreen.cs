/*
 * Shows a horizontal menu of three garage options and turns each choice, or a back press, into an
 * event for the owning screen to handle. The constructor builds the menu and adds it as a control,
 * and Activate gives the menu focus. The registered handlers route menu selections, the gamepad B
 * button and the Escape key into SelectDifferentCarEvent, BuyNewCarEvent or
 * GoBackToSeasonModeEvent. Every handler returns early while the screen is not Active, and each
 * event is raised only when something has subscribed to it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.GUI2D;
using Shared.Input;
using Shared.Graphics;

namespace MiniRaceFrontEnd
{
	public class GarageScreen : SeasonBaseScreen
	{
		#region Callbacks / Events / Handlers

		//
		// Events from this screen that the parent must handle
		//

		public event ScreenEventDelegate SelectDifferentCarEvent;
		public event ScreenEventDelegate BuyNewCarEvent;
		public event ScreenEventDelegate GoBackToSeasonModeEvent;
		
		#endregion

		private List<String> listOptionNames;
		private HorizontalMenu garageOptions;
		

		public GarageScreen( ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect, FrontEndScene scene )
								: base( content, graphics, spriteBatch, inputManager, windowRect, "Garage Screen", scene )
		{
			// The order of these names matters: OnNextOptionSelected maps entries 0, 1 and 2 to
			// the three events by comparing the selected text against this list.
			listOptionNames = new List<string>() { "Select Car", "Buy a New Car", "Go Back" };

			garageOptions = 
				new HorizontalMenu( this, "Fonts/FormalFontBig", listOptionNames, 
										new Color( 0.0f, 0.1f, 0.2f, 1.0f ), Color.White, 1.25f, new Vector2( 0.5f, 0.85f ), new Vector2( 1.2f, 0.15f ), 
										new Color( 0.25f, 0.3f, 0.4f, 0.5f ) );

			AddControl( garageOptions );
		}

		public override void Activate( InputType inputType )
		{
			base.Activate( inputType );

			// The menu is given focus on every activation, not only the first.
			garageOptions.GainFocus();
		}

		public override void Deactivate()
		{
			base.Deactivate();
		}

		
		protected override void RegisterCallbacks()
		{
			InputManager.BGamePadButtonReleasedEvent += new OnGamePadEvent( OnGamePadBButtonReleasedEvent );
			InputManager.KeyReleasedEvent += new OnKeyEvent( OnKeyReleased );

			garageOptions.MenuItemSelectedEvent += new MenuItemEventDelegate( OnNextOptionSelected );
		}

		// Override of virtual function
		protected override void UnregisterCallbacks()
		{
			// Unsubscribing with a new delegate works because delegates with the same target and
			// method compare equal, so this removes the handler added in RegisterCallbacks.
			InputManager.BGamePadButtonReleasedEvent -= new OnGamePadEvent( OnGamePadBButtonReleasedEvent );
			InputManager.KeyReleasedEvent -= new OnKeyEvent( OnKeyReleased );

			garageOptions.MenuItemSelectedEvent -= new MenuItemEventDelegate( OnNextOptionSelected );
		}

		public override void OnGamePadBButtonReleasedEvent( object sender, GamePadEventArgs args )
		{
			if( !Active )
				return;

			// Only the pad whose input type matches the profile's input type can go back; a B
			// press from any other pad is ignored.
			if( UserProfile.InputType != args.playerIndex )
				return;

			if( GoBackToSeasonModeEvent != null )
				GoBackToSeasonModeEvent(this);
		}

		public void OnKeyReleased(  object sender, KeyEventArgs args )
		{
			if( !Active )
				return;

			// Escape only counts when the profile plays with the keyboard.
			if( UserProfile.InputType != InputType.Keyboard )
				return;

			if( args.key == Keys.Escape )
			{
				if( GoBackToSeasonModeEvent != null )
					GoBackToSeasonModeEvent(this);
			}
			
		}


		public void OnNextOptionSelected( String optionName )
		{
			if( !Active )
				return;

			// Matching is by text, so an option name that is not in the list raises no event.
			if( optionName == listOptionNames[0] ) // Select Car
			{
				if( SelectDifferentCarEvent != null )
					SelectDifferentCarEvent(this);
			}
			else if( optionName == listOptionNames[1] ) // Buy a New Car
			{
				if( BuyNewCarEvent != null )
					BuyNewCarEvent(this);
			}
			else if( optionName == listOptionNames[2] ) // Go Back
			{
				if( GoBackToSeasonModeEvent != null )
					GoBackToSeasonModeEvent(this);
			}
		}

	}
}
