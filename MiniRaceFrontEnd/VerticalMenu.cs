/*
 * A vertical list of text items drawn over a background rectangle, moved through with keyboard or
 * gamepad, that raises MenuItemSelectedEvent with the focused item's text. LoadResources must run
 * before Activate or any focus setter, since it builds menuItems and lays them out in local
 * coordinates. Activate picks the first enabled item, snaps the scroll cursor to it and hooks
 * input. Update then eases cursorPos toward the focused item's local Y, and Render offsets every
 * item by it. menuItemTexts and menuItems share indices, and focusedItemIndex indexes both.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.GUI2D;
using Shared.Input;
using Shared.Audio;

namespace MiniRaceFrontEnd
{
	public class VerticalMenu : BasicControl
	{
		#region Constants & Fields
		private string fontName;
		private SpriteFont font;
		private string[] menuItemTexts;
		private Color normalColor, highlightColor;
		private float highlightScale;
		
		private Vector2 center;

		private VerticalMenuItemsAlingment alignment;
		private Rectangle backgroundRect;
		private Color backgroundColor;

		private const float SeparationBetweenItems = 30.0f;
		
		/// <summary>
		/// Index into both menuItems and menuItemTexts; the focus setters keep it in range.
		/// </summary>
		private int focusedItemIndex;
		
		/// <summary>
		/// Local Y the view is scrolled to, chased toward the focused item's Center.Y by Update;
		/// cursorVel is its speed in units per second.
		/// </summary>
		private float cursorPos;
		private float cursorVel;
		private float controlTotalHeight;

		private MenuItem[] menuItems;

		public const float TimePressingDirToPassToNextItemFirstTime = 0.05f;
		public const float TimePressingDirToPassToNextItem = 0.5f;
		private bool hasAlreadyStartedMovingBecauseOfGamePad = false;
		private float timePressingDirectionInGamePadStick = 0.0f;

		#endregion
		#region Properties
		public VerticalMenuItemsAlingment Alignment
		{
			get { return alignment; }
		}

		public string FocusedItem
		{
			get { return menuItemTexts[focusedItemIndex]; }
			// Compares exact, case-sensitive text, unlike EnableMenuItem. If no text matches, the
			// index stays put and the same item is refocused.
			set
			{
				int prevFocusedItem = focusedItemIndex;
				for(int i = 0; i < menuItems.Length; i++)
				{
					if(menuItemTexts[i] == value)
					{
						focusedItemIndex = i;
						break;
					}
				}
				menuItems[prevFocusedItem].Focused = false;
				menuItems[focusedItemIndex].Focused = true;
			}
		}

		public int FocusedItemIndex
		{
			get { return focusedItemIndex; }
			// Out-of-range values leave focus where it was; Enabled is not checked, so a disabled
			// item can be focused this way.
			set {
				menuItems[focusedItemIndex].Focused = false;
				if( value >= 0 && value < menuItems.Length )
				{
					focusedItemIndex = value;
				}
				menuItems[focusedItemIndex].Focused = true;
			}
		}

		public string FocusedItemChangedSound { get; set; }
		public string SelectedItemSound { get; set; }
		#endregion
		#region Constructor and initialization
		public VerticalMenu(Screen screen, string fontName, List<string> menuItems,
			Color normalColor, Color highlightColor, float highlightScale,
			Vector2 center, VerticalMenuItemsAlingment alignment,
			Rectangle backgroundRect, Color backgroundColor
			)
			: base(screen)
		{
			this.fontName = fontName;
			this.normalColor = normalColor;
			this.highlightColor = highlightColor;
			this.highlightScale = highlightScale;
			this.center = center;
			this.alignment = alignment;
			this.backgroundRect = backgroundRect;
			this.backgroundColor = backgroundColor;
			FocusedItemChangedSound = "ClickSound";
			SelectedItemSound = "BeepSound";

			menuItemTexts = menuItems.ToArray();
		}

		public override void LoadResources()
		{
			font = screen.ContentManager.Load<SpriteFont>(fontName);
			controlTotalHeight = 0.0f;
			int numElements = menuItemTexts.Length;
			menuItems = new MenuItem[numElements];
			for (int i = 0; i < numElements; i++)
			{
				menuItems[i] = new MenuItem(menuItemTexts[i], font, normalColor, highlightColor, highlightScale);
				if (i != 0)
				{
					// Items stack downward from Y 0: each centre sits half the previous height,
					// plus the separation, plus half its own height below the last. With two
					// 40-high items: first at 0, running total 20 + 30 = 50, second at 70.
					controlTotalHeight += menuItems[i].Size.Y * 0.5f;
				}
				float x = 0.0f;
				switch(alignment)
				{
					// Left puts the item's left edge at local X 0, Right its right edge, Center
					// its middle.
					case VerticalMenuItemsAlingment.Left: x = menuItems[i].Size.X * 0.5f; break;
					case VerticalMenuItemsAlingment.Center: x = 0.0f; break;
					case VerticalMenuItemsAlingment.Right: x = -menuItems[i].Size.X * 0.5f; break;
				}
				menuItems[i].Center = new Vector2(x, controlTotalHeight);
				controlTotalHeight += menuItems[i].Size.Y * 0.5f + SeparationBetweenItems;
			}
			// Drops the trailing separation, leaving the distance from the first item's centre to
			// the last item's bottom edge.
			controlTotalHeight -= SeparationBetweenItems;
		}
		#endregion

		#region Basic GUIControl functionality
		public override void Activate(InputType inputType)
		{
			this.inputType = inputType;
			focusedItemIndex = 0;
			// Skips leading disabled items; if all are disabled the index reaches Length and the
			// modulo wraps it to 0.
			while (focusedItemIndex < menuItems.Length && !menuItems[focusedItemIndex].Enabled)
			{
				focusedItemIndex++;
			}
			focusedItemIndex %= menuItems.Length;
			// Snapping instead of easing means the menu appears already scrolled to the focused
			// item.
			cursorPos = menuItems[focusedItemIndex].Center.Y;
			cursorVel = 0.0f;
			menuItems[focusedItemIndex].Color = highlightColor;
			for (int i = 0; i < menuItems.Length; i++)
			{
				menuItems[i].Focused = ( i == focusedItemIndex );
				menuItems[i].TimeInNewState = 0.25f;
			}
			RegisterCallbacks();
		}

		public override void Deactivate()
		{
			UnregisterCallbacks();
		}

		public override void Render(float elapsedInSecs)
		{
			// Draw background
			screen.SpriteBatch.Draw(PlainColorTexture.PlainTexture, backgroundRect, backgroundColor);
			
			Vector2 winCenterPoint;
			// center is a fraction of the window: a window at X 0 and 800 wide with center.X 0.5
			// gives 400.
			winCenterPoint.X = screen.WindowRect.X + screen.WindowRect.Width * center.X;
			winCenterPoint.Y = screen.WindowRect.Y + screen.WindowRect.Height * center.Y;
			// Subtracting cursorPos scrolls the whole list up as the cursor moves down, and every
			// item gets the same base point.
			Vector2 textCenterPoint = winCenterPoint - new Vector2(0.0f, cursorPos);

			// Draw menu items
			foreach (MenuItem item in menuItems)
			{
				switch (alignment)
				{
					case VerticalMenuItemsAlingment.Left:
						// Shifts scaled items right by half their extra width so the left edge
						// stays put: Size.X 100 at Scale 1.2 moves 10. Center alignment keeps X at
						// winCenterPoint.X.
						textCenterPoint.X = winCenterPoint.X + item.Size.X * 0.5f * (item.Scale - 1);
						break;
					case VerticalMenuItemsAlingment.Right:
						textCenterPoint.X = winCenterPoint.X - item.Size.X * 0.5f * (item.Scale - 1);
						break;
				}
				item.Render(screen.SpriteBatch, textCenterPoint);
			}
		}
		
		public override void Update(float elapsedInSecs)
		{
			foreach (MenuItem item in menuItems)
			{
				item.Update(elapsedInSecs);
			}

			float desiredPos = menuItems[focusedItemIndex].Center.Y;
			if (Math.Abs(cursorPos - desiredPos) > 0.1f)
			{
				// Speed is four times the remaining distance, with a floor of
				// SeparationBetweenItems per second so the last few units don't crawl. From 0
				// toward 70 that is 280.
				float desiredVel = (desiredPos - cursorPos) * 4.0f;
				if ( desiredVel > 0 ) {
					desiredVel = System.Math.Max(SeparationBetweenItems, desiredVel);
				} else {
					desiredVel = System.Math.Min(-SeparationBetweenItems, desiredVel);
				}
				bool isGoingFaster = Math.Abs(desiredVel) > Math.Abs(cursorVel);
				// Speeding up is capped at 3000 units/s², slowing or reversing at 10000. At 0.016
				// s per frame, the first step from rest raises cursorVel by 48.
				float maxAccel = isGoingFaster ? 3000.0f * elapsedInSecs : 10000.0f * elapsedInSecs;
				if (Math.Abs(cursorVel - desiredVel) < maxAccel)
				{
					cursorVel = desiredVel;
				}
				else
				{
					cursorVel += (cursorVel - desiredVel < 0.0f ? 1.0f : -1.0f) * maxAccel;
				}
				cursorPos += cursorVel * elapsedInSecs;
			}
			else
			{
				// Within 0.1 of the target the cursor snaps there and stops, ending the easing.
				cursorVel = 0.0f;
				cursorPos = desiredPos;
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
		#endregion

		#region User functions
		public override void RegisterCallbacks()
		{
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

		public event MenuItemEventDelegate MenuItemSelectedEvent;

		public void EnableMenuItem(string name)
		{
			// Matches case-insensitively and changes only the first matching item; an unknown name
			// does nothing. Disabling the focused item does not move focus.
			string lowerCaseName = name.ToLower();
			foreach(MenuItem item in menuItems)
			{
				if (item.Text.ToLower() == lowerCaseName)
				{
					item.Enabled = true;
					return;
				}
			}
		}

		public void DisableMenuItem(string name)
		{
			string lowerCaseName = name.ToLower();
			foreach(MenuItem item in menuItems)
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
			int counter = 0;
			int index = focusedItemIndex;
			do
			{
				// Wraps past the end. The counter stops after Length steps, so with every other
				// item disabled the search returns to the starting index. The sound still plays.
				index = (index + 1) % menuItems.Length;
				counter++;
			} while (!menuItems[index].Enabled && counter < menuItems.Length);
			if (FocusedItemChangedSound != null && GUIAudioManager.Instance != null)
			{
				 GUIAudioManager.Instance.PlayCue(FocusedItemChangedSound);
			}
			FocusedItemIndex = index;
		}

		private void FocusPrevItem()
		{
			int counter = 0;
			int index = focusedItemIndex;
			do
			{
				// Same search as FocusNextItem, but wrapping from index 0 to the last item.
				index = index != 0 ? index - 1 : menuItems.Length - 1;
				counter++;
			} while (!menuItems[index].Enabled && counter < menuItems.Length);
			if (FocusedItemChangedSound != null && GUIAudioManager.Instance != null)
			{
				 GUIAudioManager.Instance.PlayCue(FocusedItemChangedSound);
			}
			FocusedItemIndex = index;
		}
		#endregion
		#region Input
		public virtual void OnKeyReleased(object sender, KeyEventArgs args)
		{
			// Acts on key release, so one press moves focus once; Keys.Right is accepted but does
			// nothing.
			if(!enabled || !focused || inputType != InputType.Keyboard)
				return;

			switch (args.key)
			{
				case Keys.Up:						// Focus previous item
					FocusPrevItem();
					break;
				case Keys.Down:						// Focus next item
					FocusNextItem();
					break;
				case Keys.Enter:					// Item selected
					if (SelectedItemSound != null && GUIAudioManager.Instance != null)
					{
						 GUIAudioManager.Instance.PlayCue(SelectedItemSound);
					}
					if (MenuItemSelectedEvent != null)
					{
						MenuItemSelectedEvent(menuItemTexts[focusedItemIndex]);
					}
					break;
				case Keys.Right:
					break;
			}
		}

		public virtual void OnAGamePadButtonReleased(object sender, GamePadEventArgs args)
		{
			// The gamepad handlers react only when inputType matches the sending pad's player
			// index.
			if(!enabled || !focused || inputType != args.playerIndex)
				return;

			// No button field of args is read, so any release reported by this event selects the
			// focused item.
			if (SelectedItemSound != null && GUIAudioManager.Instance != null)
			{
				 GUIAudioManager.Instance.PlayCue(SelectedItemSound);
			}

			if (MenuItemSelectedEvent != null)
			{
				MenuItemSelectedEvent(menuItemTexts[focusedItemIndex]);
			}
		}

		public virtual void OnGamePadUpdate(object sender, GamePadEventArgs args)
		{
			if (!enabled || !focused || inputType != args.playerIndex)
				return;

			bool movingUp;
			// A stick tilt past half its range counts the same as the matching D-pad button.
			if (args.leftThumbStick.Y > 0.5f || args.DPadUp)
			{
				timePressingDirectionInGamePadStick += args.timeElapsed;
				movingUp = true;
			}
			else if (args.leftThumbStick.Y < -0.5f || args.DPadDown)
			{
				timePressingDirectionInGamePadStick += args.timeElapsed;
				movingUp = false;
			}
			else
			{
				// Returning to neutral resets the hold timer and the repeat state, so the next
				// tilt gets the short first delay again.
				timePressingDirectionInGamePadStick = 0.0f;
				hasAlreadyStartedMovingBecauseOfGamePad = false;
				movingUp = false;
			}

			// The first move happens after just over 0.05 s of holding. Each repeat while still
			// held waits just over 0.5 s, because the timer is reset after every move.
			float timePressingDirToPassToNextItem = hasAlreadyStartedMovingBecauseOfGamePad ? TimePressingDirToPassToNextItem : TimePressingDirToPassToNextItemFirstTime;
			if (timePressingDirectionInGamePadStick > timePressingDirToPassToNextItem)
			{
				// Up moves to the previous item and down to the next, matching the Up and Down
				// keys.
				if (movingUp)
				{
					FocusPrevItem();
				}
				else
				{
					FocusNextItem();
				}
				timePressingDirectionInGamePadStick = 0.0f;
				hasAlreadyStartedMovingBecauseOfGamePad = true;
			}
		}
		#endregion
	}
}
