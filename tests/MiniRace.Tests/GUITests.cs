/*
 * Tests the 2D GUI layer directly, with no game state around it. A screen subclass records the
 * keys released while it is active, and a shared input manager is advanced by Tap. The tests check
 * four things: an activated screen passes input to its focused control and to its own callbacks
 * until deactivated; a message box answered by key consumes that key so the focused button behind
 * it does not fire; a vehicle selector steps on Right; and a box shown for a pad ignores the
 * keyboard. Each test deactivates what it activated, because the input manager and its event
 * subscribers outlive the test.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.GUI2D;
using Shared.Input;
using Xunit;

namespace MiniRace.Tests
{
    public class GUITests
    {
        // A screen as the game writes them: it subscribes to input in its RegisterCallbacks override.
        class KeyScreen : Screen
        {
            /// <summary>
            /// Filled by OnKey only while the screen is registered for input.
            /// </summary>
            public List<Keys> Released = new List<Keys>();
            public KeyScreen(InputManager input, GraphicsDevice device)
                : base(new ContentManager(null, "Content"), device, new SpriteBatch(device), input, new Rectangle(0, 0, 1280, 720), "Test") { }
            /// <summary>
            /// These two must stay symmetric; if Unregister left the handler attached, the second
            /// Tap in the first test would add another key after Deactivate.
            /// </summary>
            protected override void RegisterCallbacks() { InputManager.KeyReleasedEvent += OnKey; }
            protected override void UnregisterCallbacks() { InputManager.KeyReleasedEvent -= OnKey; }
            void OnKey(object sender, KeyEventArgs args) { Released.Add(args.key); }
        }

        /// <summary>
        /// Static and shared by every test in the class, so a screen or box left active would still
        /// get the next test's keys.
        /// </summary>
        static InputManager input = new InputManager(new Rectangle(0, 0, 1280, 720));

        static KeyScreen NewScreen()
        {
            var device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, new PresentationParameters());
            // The plain-color texture is created on each new device before a screen is built on
            // it.
            PlainColorTexture.CreatePlainTexture(device);
            return new KeyScreen(input, device);
        }

        static void Tap(Keys key)
        {
            // The key is down for the first update and up for the second, so a release-driven
            // event can only come from the second update.
            Keyboard.SetPressedKeys(key);
            input.Update(0.016f);
            Keyboard.SetPressedKeys();
            input.Update(0.016f);
        }

        [Fact]
        public void ActivatedScreenPassesKeysToItsControlsAndItselfUntilDeactivated()
        {
            var screen = NewScreen();
            var button = new Button(screen, new[] { "InGamePause\\ResumeGame_Normal", "InGamePause\\ResumeGame_Focused", "InGamePause\\ResumeGame_Pressed" }, new Vector2(0.05f, 0.3f));
            button.ValidInputTypes = new List<InputType> { InputType.Keyboard };
            int presses = 0;
            button.ButtonPressedEvent += (s, e) => presses++;
            screen.AddControl(button);
            screen.AddControl(new ShadowTextLabel(screen, "Fonts/FormalFontBig", "Paused", Color.White, Color.Black, 1, new Vector2(0.5f, 0.1f), GUILocation.Center));
            screen.LoadResources();

            // Activation registers the screen's callbacks; focusing the button lets the Enter tap
            // reach it.
            screen.Activate(InputType.Keyboard);
            button.GainFocus();
            Tap(Keys.Enter);
            screen.Update(0.016f);
            screen.Render(0.016f);

            Assert.True(screen.Active);
            // A single Enter tap gives one button press and one recorded release.
            Assert.Equal(1, presses);
            Assert.Equal(Keys.Enter, Assert.Single(screen.Released));

            screen.Deactivate();
            Tap(Keys.Enter);

            Assert.False(screen.Active);
            // After deactivation the same tap must reach neither the button nor the screen.
            Assert.Equal(1, presses);
            Assert.Single(screen.Released);
        }

        [Fact]
        public void MessageBoxAnsweredWithAKeyExitsOnceAndKeepsTheKeyFromTheFocusedControl()
        {
            var screen = NewScreen();
            var button = new Button(screen, new[] { "InGamePause\\BackToMenu_Normal", "InGamePause\\BackToMenu_Focused", "InGamePause\\BackToMenu_Pressed" }, new Vector2(0.05f, 0.45f));
            button.ValidInputTypes = new List<InputType> { InputType.Keyboard };
            int presses = 0;
            button.ButtonPressedEvent += (s, e) => presses++;
            screen.AddControl(button);
            screen.LoadResources();
            screen.Activate(InputType.Keyboard);
            button.GainFocus();
            var box = new MessageBox(screen, new Rectangle(50, 100, 1180, 300), "Are you sure?\nReally?", MessageBoxButtons.YesNo);
            box.LoadResources();
            // The box is shown for the keyboard, so it takes keyboard input while it is up.
            box.ShowDialog(InputType.Keyboard);
            screen.AddControl(box);
            var answers = new List<MessageBoxExitMessage>();
            // The handler removes the box from the screen as soon as it answers, so a later Enter
            // can only reach the button.
            box.ExitMessageBoxEvent += (s, args) => { answers.Add(args.exitMessage); screen.RemoveControl(box); };
            screen.Render(0.016f);

            // Right moves the box's focus from Yes to No, and Enter answers No.
            Tap(Keys.Right);
            Tap(Keys.Enter);

            Assert.Equal(MessageBoxExitMessage.No, Assert.Single(answers));
            // The button kept focus but saw no press, so the box consumed the Enter; only the
            // button is left among the controls.
            Assert.Equal(0, presses);
            Assert.True(button.Focus);
            Assert.Equal(new IControl[] { button }, screen.Controls);

            // With the box gone, the next Enter reaches the button, and the removed box gives no
            // second answer.
            Tap(Keys.Enter);

            Assert.Single(answers);
            Assert.Equal(1, presses);
            screen.Deactivate();
        }

        [Fact]
        public void VehicleControlActivatedForTheKeyboardStepsToTheNextCar()
        {
            // The control is never added to a screen; it is activated on its own, starting at
            // index 0, and one Right must move it to index 1.
            var control = new MiniRaceFrontEnd.VehicleSelectionControl(NewScreen(), Vector2.Zero, new Vector2(0.08f, 0.08f), 0, MiniRaceSetupInfo.ClassLimitation.AnyCar);
            control.Activate(InputType.Keyboard);

            Tap(Keys.Right);
            control.Deactivate();

            Assert.Equal(1, control.SelectionIndex);
        }

        [Fact]
        public void MessageBoxShownForAPadIgnoresTheKeyboard()
        {
            var screen = NewScreen();
            var box = new MessageBox(screen, new Rectangle(50, 100, 1180, 300), "Quit?", MessageBoxButtons.OkAndCancel);
            box.LoadResources();
            // Shown for pad one, so keyboard keys must not answer it, not even Escape.
            box.ShowDialog(InputType.GamePadOne);
            bool exited = false;
            box.ExitMessageBoxEvent += (s, args) => exited = true;

            Tap(Keys.Escape);

            Assert.False(exited);
            // Unsubscribes the box from the shared input manager.
            box.Deactivate();
        }
    }
}
