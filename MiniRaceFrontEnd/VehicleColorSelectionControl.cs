/*
 * Keeps an index into AvailableVehicles.AvailableColorsToSelect, draws that colour as a filled
 * rectangle sized from the screen's window, and moves the index on keyboard releases or on
 * per-frame pad updates. Activate resets the hold timers and subscribes both handlers. The enabled
 * flag and the input type stored at Activate decide which events count, and SelectPrevious and
 * SelectNext keep the index inside the list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Shared.GUI2D;
using Shared.Input;
using MiniRaceSetupInfo;

namespace MiniRaceFrontEnd
{
	/// <summary>
	/// Shows one of the colours a car can be painted in as a swatch; up and down on the keyboard,
	/// or the left stick or D-pad of its pad, step through AvailableVehicles.AvailableColorsToSelect
	/// and wrap at both ends.
	/// </summary>
	public class VehicleColorSelectionControl : BasicControl
	{
		public Vector2					Pos { get; set; }
		public Vector2					Size { get; set; }

		private int						selectionIndex;
		public int						SelectionIndex
		{
			get { return selectionIndex; }
		}

		private float					pressingUpTimer;
		private float					pressingDownTimer;

		public VehicleColorSelectionControl(Screen screen, Vector2 pos, Vector2 size, int selectionIndex) : base(screen)
		{
			Pos = pos;
			Size = size;
			// The modulo brings a starting index at or past the end back into range, so 7 with 5
			// colours starts at 2.
			this.selectionIndex = selectionIndex % AvailableVehicles.AvailableColorsToSelect.Count;
		}

		/// <summary>
		/// This override does not call base.Activate, so it stores the input type and subscribes
		/// the handlers itself.
		/// </summary>
		public override void Activate(InputType inputType)
		{
			this.inputType = inputType;
			// Zeroed timers let the first pad push after activation move at once.
			pressingUpTimer = 0.0f;
			pressingDownTimer = 0.0f;

			RegisterCallbacks();
		}

		public override void Render(float elapsedInSecs)
		{
			if (!visible)
				return;

			// Pos and Size are fractions of the window, so with a 1280x720 window at X 0, a Pos.X
			// of 0.5 gives x 640 and a Size.X of 0.1 gives a width of 128 pixels.
			int windowX = screen.WindowRect.X + (int)(screen.WindowRect.Width * Pos.X);
			int windowY = screen.WindowRect.Y + (int)(screen.WindowRect.Height * Pos.Y);
			int windowW = (int)(screen.WindowRect.Width * Size.X);
			int windowH = (int)(screen.WindowRect.Height * Size.Y);

			Rectangle r = new Rectangle(windowX, windowY, windowW, windowH);
			screen.SpriteBatch.Draw(PlainColorTexture.PlainTexture, r, AvailableVehicles.AvailableColorsToSelect[selectionIndex]);
		}

		public override void RegisterCallbacks()
		{
			screen.InputManager.KeyReleasedEvent += new OnKeyEvent(OnKeyReleased);
			screen.InputManager.GamePadUpdateEvent += new OnGamePadEvent(OnGamePadUpdate);
		}

		public override void UnregisterCallbacks()
		{
			screen.InputManager.KeyReleasedEvent -= new OnKeyEvent(OnKeyReleased);
			screen.InputManager.GamePadUpdateEvent -= new OnGamePadEvent(OnGamePadUpdate);
		}

		public void OnKeyReleased(object sender, KeyEventArgs args)
		{
			if (!enabled)
				return;

			if (inputType != InputType.Keyboard)
				return;

			if (args.key == Keys.Up)
			{
				SelectPrevious();
			}
			else if (args.key == Keys.Down)
			{
				SelectNext();
			}
		}

		public void OnGamePadUpdate(object sender, GamePadEventArgs args)
		{
			if (!enabled)
				return;

			// The pad's player index is compared with the stored input type, so only the pad
			// chosen at Activate steers this control.
			if (inputType != args.playerIndex)
				return;

			if (args.leftThumbStick.Y > 0.5f || args.DPadUp)
			{
				// Moves on the first update of a push and again every quarter of a second while
				// it is held, as the vehicle control does.
				if (pressingUpTimer == 0.0f)
				{
					SelectPrevious();
				}

				// At 60 updates a second, the timer passes 0.25 on the 16th update and returns to
				// zero, so the 17th update moves again, about 0.27 s after the first move.
				pressingUpTimer += args.timeElapsed;
				// Clearing the opposite timer lets a change of direction move on its first update.
				pressingDownTimer = 0.0f;

				if (pressingUpTimer > 0.25f)
				{
					pressingUpTimer = 0.0f;
				}
			}
			else if (args.leftThumbStick.Y < -0.5f || args.DPadDown)
			{
				if (pressingDownTimer == 0.0f)
				{
					SelectNext();
				}

				pressingDownTimer += args.timeElapsed;
				pressingUpTimer = 0.0f;

				if (pressingDownTimer > 0.25f)
				{
					pressingDownTimer = 0.0f;
				}
			}
			else
			{
				// With the stick centred and no D-pad held, both timers go back to zero, so the
				// next push moves immediately.
				pressingUpTimer = 0.0f;
				pressingDownTimer = 0.0f;
			}
		}

		private void SelectPrevious()
		{
			int count = AvailableVehicles.AvailableColorsToSelect.Count;
			// Adding count before subtracting keeps the value non-negative: index 0 with 5 colours
			// gives (0 + 5 - 1) % 5 = 4, the last colour.
			selectionIndex = (selectionIndex + count - 1) % count;
		}

		private void SelectNext()
		{
			// With 5 colours, index 4 gives (4 + 1) % 5 = 0, wrapping to the first colour.
			selectionIndex = (selectionIndex + 1) % AvailableVehicles.AvailableColorsToSelect.Count;
		}
	}
}
