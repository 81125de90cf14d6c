/*
 * Shows the icon of one vehicle from the list allowed by a class limitation and lets the active
 * input device step through that list with wrap-around. The keyboard steps once per Left or Right
 * key release, and the gamepad left stick steps when pushed past half and repeats while held. Both
 * paths write through SelectionIndex, whose setter keeps the index inside the list.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics; 
using Microsoft.Xna.Framework.Input;
using Shared.GUI2D;
using Shared.Input;
using MiniRaceSetupInfo;

namespace MiniRaceFrontEnd
{
	public class VehicleSelectionControl : BasicControl
	{
		public Vector2					Pos { get; set; }
		public Vector2					Size { get; set; }

		private int						selectionIndex;
		public int						SelectionIndex
		{
			get { return selectionIndex; }
			set
			{
				// A negative value or an empty list gives 0; otherwise the value wraps by the list
				// size, so with 4 vehicles 5 becomes 1 and 4 becomes 0.
				if( value < 0 || listOfVehicles.Count == 0 )
				{
					selectionIndex = 0;
				}
				else
				{
					selectionIndex = value % listOfVehicles.Count;
				}
			}
			
		}

		public String					SelectedVehicle
		{
			get 
			{	
				// Returns an empty string when the index has no entry, which happens when the list
				// is empty.
				if( selectionIndex < 0 || selectionIndex >= listOfVehicles.Count )
					return "";
				else
					return listOfVehicles[selectionIndex].Name;
			}
		}

		public event BasicControlDelegate OnSelectedVehicleChanged;

		private ReadOnlyCollection<VehicleDesc> listOfVehicles;

		private float					pressingLeftTimer;
		private float					pressingRightTimer;

		public VehicleSelectionControl( Screen screen, Vector2 pos, Vector2 size, int selectionIndex, ClassLimitation classLimitation ) : base( screen )
		{
			Pos = pos;
			Size = size;
			listOfVehicles = AvailableVehicles.GetListOfVehicles( classLimitation );
			// This is set through the property so the starting index is wrapped into range.
			SelectionIndex = selectionIndex;
		}

		public override void LoadResources()
		{
		}

		public override void Activate( InputType inputType )
		{
			// The stored input type decides which device's events the handlers accept.
			this.inputType = inputType;
			pressingLeftTimer = 0.0f;
			pressingRightTimer = 0.0f;

			RegisterCallbacks();
		}

		public override void Deactivate()
		{
			UnregisterCallbacks();
		}

		public override void Render( float elapsedInSecs )
		{
			if( !visible )
				return;

			// Pos and Size are fractions of the screen's window; for example, a window 800 wide at
			// X 0 with Pos.X 0.25 and Size.X 0.5 gives a rectangle starting at x = 200 that is 400
			// wide.
			int windowX = screen.WindowRect.X + (int)( screen.WindowRect.Width * Pos.X );
			int windowY = screen.WindowRect.Y + (int)( screen.WindowRect.Height * Pos.Y );
			int windowW = (int)( screen.WindowRect.Width * Size.X );
			int windowH = (int)( screen.WindowRect.Height * Size.Y );

			Rectangle r = new Rectangle( windowX, windowY, windowW, windowH );

			Texture2D icon = listOfVehicles[ SelectionIndex ].Icon;
			screen.SpriteBatch.Draw( icon, r, Color.White );

		}

		public override void Update( float elapsedInSecs )
		{
		}

		public override void GainFocus()
		{
			focused = true;
		}

		public override void LoseFocus()
		{
			focused = false;
		}

		public override void RegisterCallbacks()
		{	
			screen.InputManager.KeyReleasedEvent += new OnKeyEvent( OnKeyReleased );
			screen.InputManager.GamePadUpdateEvent += new OnGamePadEvent( OnGamePadUpdate );
		}

		public override void UnregisterCallbacks()
		{			
			screen.InputManager.KeyReleasedEvent -= new OnKeyEvent( OnKeyReleased );
			screen.InputManager.GamePadUpdateEvent -= new OnGamePadEvent( OnGamePadUpdate );
		}

		public void OnKeyReleased(  object sender, KeyEventArgs args )
		{
			if( !enabled )
				return;

			if( inputType != InputType.Keyboard )
				return;

			if( args.key == Keys.Left )
			{
				// Left wraps from the first vehicle to the last, and Right wraps from the last to
				// the first.
				int newSelectedIndex = SelectionIndex - 1;
				if( newSelectedIndex < 0 )
				{
					SelectionIndex = listOfVehicles.Count - 1;
				}
				else
				{
					SelectionIndex = newSelectedIndex;
				}

			}
			else if( args.key == Keys.Right )
			{
				SelectionIndex = ( SelectionIndex + 1 ) % listOfVehicles.Count;
			}
		}

		public void OnGamePadUpdate( object sender, GamePadEventArgs args )
		{
			if( !enabled )
				return;

			if( inputType != args.playerIndex )
				return;

			if( args.leftThumbStick.X > 0.5f )
			{
				// The first frame of a push steps once, then the timer counts hold time and resets
				// after passing 0.25 s so the next frame steps again; with 0.1 s frames it goes
				// step, 0.1, 0.2, 0.3 reset to 0, step, which is one step every three frames while
				// held.
				if( pressingRightTimer == 0.0f )
				{
					SelectionIndex = ( SelectionIndex + 1 ) % listOfVehicles.Count;
				}
				
				pressingRightTimer += args.timeElapsed;
				// Pushing right clears the left timer, so a change of direction steps at once.
				pressingLeftTimer = 0.0f;

				if( pressingRightTimer > 0.25f ) // Pressing for more than a quarter of a second
				{
					pressingRightTimer = 0.0f;
				}
			}
			else if( args.leftThumbStick.X < -0.5f )
			{
				if( pressingLeftTimer == 0.0f )
				{
					if( SelectionIndex == 0 )
					{
						SelectionIndex = listOfVehicles.Count - 1;
					}
					else
					{
						SelectionIndex -= 1;
					}
				}

				pressingLeftTimer += args.timeElapsed;
				pressingRightTimer = 0.0f;

				if( pressingLeftTimer > 0.25f ) // Pressing for more than a quarter of a second
				{
					pressingLeftTimer = 0.0f;
				}
			}
			else
			{
				// Inside the dead zone both timers reset, so the next push steps immediately.
				pressingLeftTimer = 0.0f;
				pressingRightTimer = 0.0f;
			}
			
		}
	}
}
