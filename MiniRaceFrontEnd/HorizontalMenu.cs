/*
 * Scrolling one-row menu of text items. LoadResources loads the font and places each MenuItem
 * along an x axis. Activate picks the first enabled item and subscribes to input. Update glides a
 * scroll position toward the focused item, and Render draws a background band with a line above
 * and below, then the items shifted by that scroll position. Keyboard Left/Right and the gamepad
 * stick or D-pad move focus across enabled items with wrap-around, while Enter or the gamepad
 * button handler raise MenuItemSelectedEvent with the focused text. LoadResources must run before
 * Activate or any focus change, since those index into menuItems.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Shared.Graphics;
using Shared.Input;
using Shared.GUI2D;
using Shared.Audio;

namespace MiniRaceFrontEnd
{
	public class HorizontalMenu : BasicControl
	{
		/// <summary>
		/// Gap added between the edges of neighbouring items, in the same units as MenuItem.Size,
		/// when LoadResources lays them out.
		/// </summary>
		const float SeparationBetweenItems = 50;

		// Variables to auto increase the speed in which the user
		// change the current value set in the menu
		public const float TimePressingDirToPassToNextItemFirstTime = 0.05f;
		/// <summary>
		/// Repeat delay once holding a direction has already moved focus. The constant above is the
		/// shorter delay before that first move, and OnGamePadUpdate picks between the two.
		/// </summary>
		public const float TimePressingDirToPassToNextItem = 0.5f;

		// Menu Items Font
		string fontName;
		SpriteFont font;
		/// <summary>
		/// Item texts in the order given. Index i matches menuItems[i], and the selection event
		/// reports text taken from this array.
		/// </summary>
		string[] menuItemTexts;

		Color normalColor;
		Color highlightColor;
		float highlightScale;
		Vector2 center;
		Vector2 backgroundSize;
		Color backgroundColor;
		
		int focusedItemIndex;
		/// <summary>
		/// Scroll position on the items' x axis. Render shifts the row left of the control's center
		/// by this amount, and Update moves it toward the focused item's Center.X.
		/// </summary>
		float cursorPos;
		/// <summary>
		/// Scroll speed per second; each Update changes it by at most a bounded acceleration.
		/// </summary>
		float cursorVel;
		float controlTotalWidth;
		MenuItem[] menuItems;

		/// <summary>
		/// Gamepad auto-repeat state: whether holding the current direction has already moved
		/// focus, and how long it has been held since the last move.
		/// </summary>
		bool hasAlreadyStartedMovingBecauseOfGamePad;
		float timePressingDirectionInGamePadStick;

		public event MenuItemEventDelegate MenuItemSelectedEvent;

		public string FocusedItem
		{
			get { return menuItemTexts[focusedItemIndex]; }
			// Takes the first item whose text equals value exactly. With no match the index is
			// kept and the same item is simply re-marked as focused.
			set 
			{ 
				int oldIndex = focusedItemIndex;
				for (int i = 0; i < menuItems.Length; i++)
				{
					if (menuItemTexts[i] == value)
					{
						focusedItemIndex = i;
						break;
					}
				}
				menuItems[oldIndex].Focused = false;
				menuItems[focusedItemIndex].Focused = true;
			}
		}

		public int FocusedItemIndex
		{
			get { return focusedItemIndex; }
			set 
			{
				menuItems[focusedItemIndex].Focused = false;
				// Out-of-range values are ignored and leave focus where it was; the Focused flags
				// are refreshed either way.
				if (value >= 0 && value < menuItems.Length)
				{
					focusedItemIndex = value;
				}
				menuItems[focusedItemIndex].Focused = true;
			}
		}

		/// <summary>
		/// Cue names played through GUIAudioManager; setting either one to null silences it.
		/// </summary>
		public string FocusedItemChangedSound { get; set; }

		public string SelectedItemSound { get; set; }

		public HorizontalMenu(Screen screen, 
			String fontName, List<String> menuItems, 
			Color normalColor, Color highlightColor, float highlightScale,
			Vector2 center, Vector2 backgroundSize, Color backgroundColor)
			: base(screen)
		{
			this.fontName = fontName;
			
			this.normalColor = normalColor;
			this.highlightColor = highlightColor;
			this.highlightScale = highlightScale;

			this.center = center;

			this.backgroundSize = backgroundSize;
			this.backgroundColor = backgroundColor;

			FocusedItemChangedSound = "ClickSound";
			SelectedItemSound = "BeepSound";

			// Only the texts are kept here. MenuItem objects are built in LoadResources once the
			// font is loaded.
			menuItemTexts = menuItems.ToArray();
		}

		public override void LoadResources()
		{
			font = screen.ContentManager.Load<SpriteFont>(fontName);

			controlTotalWidth = 0;

			int numMenuItems = menuItemTexts.Length;

			this.menuItems = new MenuItem[numMenuItems];

			// Each Center.X is a running width: half the previous item, the gap, then half this
			// item, with the first item at 0. Example with widths 100, 60 and 80: the centers are
			// 0, 130 and 250.
			for (int i = 0; i < numMenuItems; ++i)
			{
				menuItems[i] = new MenuItem(menuItemTexts[i], font, normalColor, highlightColor, highlightScale);

				if (i != 0)
				{
					controlTotalWidth += menuItems[i].Size.X * 0.5f;
				}

				menuItems[i].Center = new Vector2(controlTotalWidth, 0);

				controlTotalWidth += menuItems[i].Size.X * 0.5f + SeparationBetweenItems;
			}

			// Removes the gap added after the last item. In the example above the total ends at
			// 290, which is the distance from the first center to the last item's right edge.
			controlTotalWidth -= SeparationBetweenItems;
		}

		public override void Activate(Shared.Input.InputType inputType)
		{
			this.inputType = inputType;

			focusedItemIndex = 0;
			// If the First Item is not enable that assing the Second One and so on...
			while (focusedItemIndex < menuItems.Length && !menuItems[focusedItemIndex].Enabled)
			{
				focusedItemIndex++;
			}
			// If every item is disabled, the loop stops at Length and the modulo wraps back to 0;
			// for example, 3 disabled items give 3 % 3 = 0. An empty menu divides by zero here.
			focusedItemIndex %= menuItems.Length;			
			
			// Set the cursor position in the focused item
			cursorPos = menuItems[focusedItemIndex].Center.X;
			// The row starts centred on the focused item and at rest, so nothing scrolls on entry.
			cursorVel = 0;

			menuItems[focusedItemIndex].Color = highlightColor;

			for (int i = 0; i < menuItems.Length; i++)
			{
				menuItems[i].Focused = (i == focusedItemIndex);
				
				menuItems[i].TimeInNewState = 0.25f;
			}

			// Subscribes last, so no input reaches the handlers before focus and cursor are set.
			// Deactivate undoes this.
			RegisterCallbacks();
			
		}

		public override void Deactivate()
		{
			UnregisterCallbacks();
			
		}

		public override void Render(float elapsedInSecs)
		{
			// Control center in window pixels: the WindowRect origin plus this.center taken as a
			// fraction of the window size.
			Vector2 center = new Vector2(
				screen.WindowRect.X + screen.WindowRect.Width * this.center.X,
				screen.WindowRect.Y + screen.WindowRect.Height * this.center.Y);

			// Offset handed to every item. As cursorPos grows, the whole row slides left.
			Vector2 pos = center - new Vector2(cursorPos, 0);

			// Draw Background
			Texture2D plainTexture = PlainColorTexture.PlainTexture;

			// The band is backgroundSize (fractions of the window) centred on the same point.
			// Example: a 1280-wide window at X 0, center.X 0.5 and backgroundSize.X 0.8 give X =
			// 128 and width = 1024.
			int finalX = screen.WindowRect.X + (int)((this.center.X - 0.5f * backgroundSize.X) * screen.WindowRect.Width);
			int finalY = screen.WindowRect.Y + (int)((this.center.Y - 0.5f * backgroundSize.Y) * screen.WindowRect.Height);
			int finalWidth = (int)(screen.WindowRect.Width * backgroundSize.X);
			int finalHeight = (int)(screen.WindowRect.Height * backgroundSize.Y);

			Rectangle bgRect = new Rectangle(
				finalX,
				finalY,
				finalWidth,
				finalHeight);

			screen.SpriteBatch.Draw(plainTexture, bgRect, backgroundColor);

			// Line on top
			int lineHeight = finalHeight / 20;
			// The top line is one twentieth of the band height and sits just above it; a height of
			// 100 gives a 5-pixel strip from finalY-5 to finalY.
			bgRect.Y -= lineHeight;
			bgRect.Height = lineHeight;

			// RGB comes from normalColor and alpha from backgroundColor, so the lines share the
			// band's transparency.
			Color lineColor = new Color(normalColor.ToVector4().X, normalColor.ToVector4().Y, normalColor.ToVector4().Z, backgroundColor.ToVector4().W);

			screen.SpriteBatch.Draw(plainTexture, bgRect, lineColor);

			// Line on Bottom
			bgRect.Y += finalHeight + lineHeight;

			// After moving down by finalHeight + lineHeight, the strip starts at finalY +
			// finalHeight, directly under the band.
			screen.SpriteBatch.Draw(plainTexture, bgRect, lineColor);

			// Render the actual options
			foreach (MenuItem menuItem in menuItems)
			{
				menuItem.Render(screen.SpriteBatch, pos);
			}
		}

		public override void Update(float elapsedInSecs)
		{
			foreach (MenuItem item in menuItems)
			{
				item.Update(elapsedInSecs);
			}

			// Move the menu to point to the focused item
			{
				float focusedPos = menuItems[focusedItemIndex].Center.X;

				// Within 0.1 of the target the scroll snaps into place and stops; farther away it
				// keeps moving.
				if (Math.Abs(cursorPos - focusedPos) > 0.1f)
				{
					// Target speed is four times the remaining distance, but at least 30 per
					// second in either direction so the last stretch does not crawl.
					float vel = (focusedPos - cursorPos) * 4;

					if (vel > 0)
					{
						vel = Math.Max(30, vel);
					}
					else
					{
						vel = Math.Min(-30, vel);
					}

					bool speedingUp = Math.Abs(vel) > Math.Abs(cursorVel);
					// Acceleration caps are 3000/s² when the target speed is larger in magnitude
					// than the current one, and 10000/s² otherwise. Example at 1/60 s per frame:
					// cursor 0 and target 130 give vel 520 and maxAccel 50, so cursorVel goes from
					// 0 to 50 and cursorPos to about 0.83.
					float maxAccel = speedingUp ? 3000 * elapsedInSecs : 10000 * elapsedInSecs;

					if (Math.Abs(cursorVel - vel) < maxAccel)
					{
						cursorVel = vel;
					}
					else
					{
						// Steps cursorVel toward vel by exactly maxAccel.
						float direction = vel - cursorVel >= 0 ? 1 : -1;

						cursorVel += direction * maxAccel;
					}

					cursorPos += cursorVel * elapsedInSecs;
				}
				else
				{
					cursorVel = 0;
					cursorPos = focusedPos;
				}
			}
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
			// The handlers check enabled, focused and inputType themselves, so being subscribed
			// alone does not make the control react.
			screen.InputManager.KeyReleasedEvent += OnKeyReleased;
			screen.InputManager.AGamePadButtonReleasedEvent += OnAGamePadButtonReleased;
			screen.InputManager.GamePadUpdateEvent += OnGamePadUpdate;
		}

		public override void UnregisterCallbacks()
		{
			screen.InputManager.KeyReleasedEvent -= OnKeyReleased;
			screen.InputManager.AGamePadButtonReleasedEvent -= OnAGamePadButtonReleased;
			screen.InputManager.GamePadUpdateEvent -= OnGamePadUpdate;
		}

		public void EnableMenuItem(String name)
		{
			// Case-insensitive match. Only the first item with that text changes, and an unknown
			// name does nothing.
			String lowerCaseName = name.ToLower();

			foreach(MenuItem item in menuItems)
			{
				if (item.Text.ToLower() == lowerCaseName)
				{
					item.Enabled = true;

					return;
				}
			}
		}

		/// <summary>
		/// Same lookup as EnableMenuItem. Disabling the focused item does not move focus.
		/// </summary>
		public void DisableMenuItem(String name)
		{
			String lowerCaseName = name.ToLower();

			foreach (MenuItem item in menuItems)
			{
				if (item.Text.ToLower() == lowerCaseName)
				{
					item.Enabled = false;

					return;
				}
			}
		}

		private void FocusNextItem()
		{
			// Moving for left to right
			// Focus the next enabled item
			int itemsTried = 0;
			// Walks right with wrap-around for at most Length steps; if nothing else is enabled,
			// it lands back on the current index. Example: with 4 items, focus on 1 and item 2
			// disabled, it tries 2 and stops at 3.
			int nextFocusedItemIndex = focusedItemIndex;
			do
			{
				nextFocusedItemIndex = (nextFocusedItemIndex + 1) % menuItems.Length;
				itemsTried++;
			} while (!menuItems[nextFocusedItemIndex].Enabled &&
				itemsTried < menuItems.Length);

			// Play selection sound
			if (FocusedItemChangedSound != null && 
				GUIAudioManager.Instance != null)
			{
				// The cue plays even when the walk ends on the same item.
				GUIAudioManager.Instance.PlayCue(FocusedItemChangedSound);
			}

			// Assigning through the property clears the old item's Focused flag and sets the new
			// one.
			FocusedItemIndex = nextFocusedItemIndex;
		}

		private void FocusPrevItem()
		{
			// Moving 	from right to left
			// Focus the previous enabled item
			int itemsTried = 0;
			int nextFocusedItemIndex = focusedItemIndex;
			do
			{
				// Index 0 wraps to Length - 1. The stopping rule is the same as in FocusNextItem.
				nextFocusedItemIndex = (nextFocusedItemIndex != 0) ? nextFocusedItemIndex - 1 : (menuItems.Length - 1);
				itemsTried++;
			} while (!menuItems[nextFocusedItemIndex].Enabled &&
				itemsTried < menuItems.Length);

			// Play selection sound
			if (FocusedItemChangedSound != null &&
				GUIAudioManager.Instance != null)
			{
				GUIAudioManager.Instance.PlayCue(FocusedItemChangedSound);
			}

			FocusedItemIndex = nextFocusedItemIndex;
		}

		public virtual void OnKeyReleased(Object sender, KeyEventArgs args)
		{
			// Ignore events if not enabled/focused or Keyboard isn't the input device
			if (!enabled || !focused || inputType != InputType.Keyboard)
			{
				return;
			}

			// Left and Right move focus; Enter plays SelectedItemSound and reports the focused
			// text. Other keys are ignored.
			switch (args.key)
			{
				case Keys.Left:
					FocusPrevItem();
					break;

				case Keys.Right:
					FocusNextItem();
					break;

				case Keys.Enter:
					{
						// Play selection sound
						if (SelectedItemSound != null &&
							GUIAudioManager.Instance != null)
						{
							GUIAudioManager.Instance.PlayCue(SelectedItemSound);
						}

						// Notify selection
						if (MenuItemSelectedEvent != null)
						{
							MenuItemSelectedEvent(menuItemTexts[focusedItemIndex]);
						}
						break;
					}
			}
		}

		/// <summary>
		/// Any release delivered through AGamePadButtonReleasedEvent by the pad matching inputType
		/// selects the focused item, just as Enter does.
		/// </summary>
		public virtual void OnAGamePadButtonReleased(Object sender, GamePadEventArgs args)
		{
			// Ignore events if not enabled/focused or GamePad isn't the input device
			if (!enabled || !focused || inputType != args.playerIndex)
			{
				return;
			}

			// Play selection sound
			if (SelectedItemSound != null &&
				GUIAudioManager.Instance != null)
			{
				GUIAudioManager.Instance.PlayCue(SelectedItemSound);
			}

			// Notify selection
			if (MenuItemSelectedEvent != null)
			{
				MenuItemSelectedEvent(menuItemTexts[focusedItemIndex]);
			}
		}

		public virtual void OnGamePadUpdate(Object sender, GamePadEventArgs args)
		{
			// Ignore events if not enabled/focused or GamePad isn't the input device
			if (!enabled || !focused || inputType != args.playerIndex)
			{
				return;
			}

			bool movingRight;
			// Half travel on the stick, or the D-pad, counts as held; right is checked before
			// left.
			if (args.leftThumbStick.X > 0.5f || args.DPadRight)
			{
				// Move to the right
				this.timePressingDirectionInGamePadStick += args.timeElapsed;
				movingRight = true;
			}
			else if (args.leftThumbStick.X < -0.5f || args.DPadLeft)
			{
				// Move to the left
				this.timePressingDirectionInGamePadStick += args.timeElapsed;
				movingRight = false;
			}
			else
			{
				// Returning to neutral resets the repeat state, so the next push uses the short
				// first delay again.
				timePressingDirectionInGamePadStick = 0;
				hasAlreadyStartedMovingBecauseOfGamePad = false;
				movingRight = false;
			}

			// Adjust the time to increment automatically
			// the current value the user is set for this option
			float timeToIncrementValue =
				hasAlreadyStartedMovingBecauseOfGamePad ? TimePressingDirToPassToNextItem : TimePressingDirToPassToNextItemFirstTime;

			// Example at 1/60 s per update: the fourth update reaches about 0.067, which is over
			// 0.05, and moves focus once. Each further move while holding needs more than 0.5 s.
			// Switching direction without passing through neutral keeps the time already
			// accumulated.
			if (this.timePressingDirectionInGamePadStick > timeToIncrementValue) 
			{
				if (movingRight)
				{
					FocusNextItem();
				}
				else
				{
					FocusPrevItem();
				}
				this.timePressingDirectionInGamePadStick = 0;
				this.hasAlreadyStartedMovingBecauseOfGamePad = true;
			}
		}

	}
}
