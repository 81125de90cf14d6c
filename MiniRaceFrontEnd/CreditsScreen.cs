namespace MiniRaceFrontEnd
{

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Shared.Input;
using Shared.GUI2D;

/// <summary>
/// Credits screen. Rolls the credits up from the bottom of the screen
/// and goes back to the menu when any key or button is released.
/// </summary>
public class CreditsScreen : MiniRaceScreen
{
    /// <summary>
    /// Target Y of the title, in screen fractions, where the roll stops; every other line keeps its
    /// offset from the title, so the whole block stops with it.
    /// </summary>
    private const float TopTargetCreditsY = 0.15f;
    private const float DistFromTitleToText = 0.125f;
    private const float DistBetweenLines = 0.05f;
    private const float DistToLastMessage = 0.75f;
    /// <summary>
    /// Screen fractions per second. Starting at 1.05 and stopping at 0.15 is 0.9 of the screen, so
    /// the roll lasts 9 seconds.
    /// </summary>
    private const float RollInVelocity = 0.1f;

    private TextLabel[] credits;            //!< Credits labels
    private ScreenEventDelegate GoBackToMenuDelegate;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="content">Content parameter (for loading textures)</param>
    /// <param name="graphics">Graphics (instance that draws to screen)</param>
    /// <param name="spriteBatch">Sprite batch to draw 2D objects</param>
    /// <param name="inputManager">Input manager (mouse/keyboard/joystick input)</param>
    /// <param name="windowRect">Screen's window rectangle</param>
    /// <param name="scene">Parent scene</param>
    public CreditsScreen(ContentManager content, GraphicsDevice graphics,
                        SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect,
                        FrontEndScene scene)
        : base(content, graphics, spriteBatch, inputManager, windowRect, "Credits Screen", scene)
    {
        // Prepare colors
        Color shadowColor1 = new Color(0.5f, 0.75f, 1f);
        // The first colour of each ShadowTextLabel is the text and the second is its shadow, so
        // these lighter colours sit behind the dark text.
        Color shadowColor2 = new Color(1f, 0.4f, 0.2f);

        Color textColor1 = new Color(0.05f, 0.1f, 0.2f);
        Color textColor2 = new Color(0.2f, 0.05f, 0.1f);

        // Base editing position
        Vector2 currentPos = new Vector2(0.5f, 1.05f);

        // Main Pane
        // First format
        credits = new TextLabel[8];
        // The credits start just below the bottom edge (Y 1.05) so they roll in from off-screen;
        // Activate sets the same start again on every visit.
        credits[0] = new ShadowTextLabel(
            this, "Fonts/FormalFontBig", "Credits", Color.White, Color.Black, 1, currentPos, GUILocation.Center);

        // Second format
        currentPos.Y += DistFromTitleToText;
        credits[1] = new ShadowTextLabel(
            this, "Fonts/FormalFontNormal", "Game Idea, Code and Art by Sam Porter", textColor1, shadowColor1, 1, currentPos, GUILocation.Center);

        // These offsets must stay in step with UpdatePositionOfCredits, which repositions each
        // line every frame; a mismatch makes lines jump on the first update.
        currentPos.Y += DistBetweenLines;
        credits[2] = new ShadowTextLabel(
            this, "Fonts/FormalFontNormal", "PR, QA and some design by Jordan Blake", textColor1, shadowColor1, 1, currentPos, GUILocation.Center);

        currentPos.Y += DistFromTitleToText;
        credits[3] = new ShadowTextLabel(
            this, "Fonts/FormalFontNormal", "Music by Casey Morgan", textColor1, shadowColor1, 1, currentPos, GUILocation.Center);

        currentPos.Y += DistFromTitleToText;
        credits[4] = new ShadowTextLabel(
            this, "Fonts/FormalFontNormal", "Special Thanks to", textColor2, shadowColor2, 1, currentPos, GUILocation.Center);

        currentPos.Y += DistBetweenLines;
        credits[5] = new ShadowTextLabel(
            this, "Fonts/FormalFontNormal", "Robin Hale, Kit", textColor2, shadowColor2, 1, currentPos, GUILocation.Center);

        currentPos.Y += DistBetweenLines;
        credits[6] = new ShadowTextLabel(
            this, "Fonts/FormalFontNormal", "and Anyone Else that Helped with their Feedback on the Game", textColor2, shadowColor2, 1, currentPos, GUILocation.Center);

        // The prompt is placed from the title, not from the previous line, so it sits 0.75 below
        // the title however many lines come between.
        currentPos.Y = credits[0].Pos.Y + DistToLastMessage;
        credits[7] = new TextLabel(
            this, "Fonts/FormalFontNormal", "Press any Key or Button to Go Back to Menu", Color.White, currentPos, GUILocation.Center);

        // The labels are added in array order; UpdatePositionOfCredits indexes the same array, so
        // the order and the count of 8 must match it.
        foreach ( TextLabel lbl in credits )
        {
            // Add the credit label
            this.AddControl( lbl );
        }
    }

    /// <summary>
    /// Quit Delegate for event notification
    /// </summary>
    public event ScreenEventDelegate GoBackToMenuEvent
    {
        add
        {
            // Lock-free subscribe: the swap only succeeds if no other thread changed the delegate
            // since it was read, and otherwise it retries with the fresh value.
            ScreenEventDelegate start = GoBackToMenuDelegate;
            ScreenEventDelegate temp;
            do
            {
                temp = start;
                ScreenEventDelegate newValue = (ScreenEventDelegate)Delegate.Combine(temp, value);
                start = System.Threading.Interlocked.CompareExchange(ref GoBackToMenuDelegate, newValue, temp);
            } while (start != temp);
        }
        remove
        {
            ScreenEventDelegate start = GoBackToMenuDelegate;
            ScreenEventDelegate temp;
            do
            {
                temp = start;
                ScreenEventDelegate newValue = (ScreenEventDelegate)Delegate.Remove(temp, value);
                start = System.Threading.Interlocked.CompareExchange(ref GoBackToMenuDelegate, newValue, temp);
            } while (start != temp);
        }
    }


    /// <summary>
    /// Resets the roll on every activation, so going back to the credits replays them from the
    /// bottom instead of showing them already at the top.
    /// </summary>
    public override void Activate(InputType inputType)
    {
        // Call base function
        base.Activate(inputType);

        // Put the test in the initial place
        this.UpdatePositionOfCredits(new Vector2(0.5f, 1.05f));
    }

    public override void Update(float elapsedInSecs)
    {
        // Call base function
        base.Update(elapsedInSecs);

        // Update position of credits to roll them in
        Vector2 creditsPos = credits[0].Pos;
        // Once the title reaches the target, nothing more moves and no positions are rewritten on
        // later frames.
        if ( creditsPos.Y > TopTargetCreditsY )
        {
            // Roll up the test
            creditsPos.Y -= RollInVelocity * elapsedInSecs;
            // Clamp so a long frame cannot overshoot; for example Y 0.16 with a 0.5 s frame would
            // reach 0.11 without it.
            if ( creditsPos.Y < TopTargetCreditsY )
            {
                creditsPos.Y = TopTargetCreditsY;
            }

            // Update
            this.UpdatePositionOfCredits(creditsPos);
        }
    }

    /// <summary>
    /// Register callbacks with input manager to receive events
    /// </summary>
    protected override void RegisterCallbacks()
    {
        // Call parent function
        base.RegisterCallbacks();

        // Register the specific key (Assign to all our players)
        this.InputManager.KeyReleasedEvent += OnKeyReleased;
        // Every listed button leads to the same handler, so any of these buttons leaves the
        // screen.
        this.InputManager.AGamePadButtonReleasedEvent += OnGamePadButtonReleased;
        this.InputManager.BGamePadButtonReleasedEvent += OnGamePadButtonReleased;
        this.InputManager.XGamePadButtonReleasedEvent += OnGamePadButtonReleased;
        this.InputManager.YGamePadButtonReleasedEvent += OnGamePadButtonReleased;
        this.InputManager.BackGamePadButtonReleasedEvent += OnGamePadButtonReleased;
        this.InputManager.StartGamePadButtonReleasedEvent += OnGamePadButtonReleased;
    }

    /// <summary>
    /// Unregister callbacks with input manger to stop receiving events
    /// </summary>
    protected override void UnregisterCallbacks()
    {
        // Unregister the specific key callback
        this.InputManager.KeyReleasedEvent -= OnKeyReleased;
        // This must mirror RegisterCallbacks exactly; a handler left registered would keep firing
        // the go-back event after the screen closes.
        this.InputManager.AGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
        this.InputManager.BGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
        this.InputManager.XGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
        this.InputManager.YGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
        this.InputManager.BackGamePadButtonReleasedEvent -= OnGamePadButtonReleased;
        this.InputManager.StartGamePadButtonReleasedEvent -= OnGamePadButtonReleased;

        // Call parent function
        base.UnregisterCallbacks();
    }

    /// <summary>
    /// Updates position of credits in screen
    /// </summary>
    /// <param name="pos">Position of top-middle element</param>
    private void UpdatePositionOfCredits(Vector2 pos)
    {
        // Main Pane
        // First format
        credits[0].Pos = pos;

        // Second format
        pos.Y += DistFromTitleToText;
        // These offsets repeat the constructor's layout; both places must change together.
        credits[1].Pos = pos;

        pos.Y += DistBetweenLines;
        credits[2].Pos = pos;

        pos.Y += DistFromTitleToText;
        credits[3].Pos = pos;

        pos.Y += DistFromTitleToText;
        credits[4].Pos = pos;

        pos.Y += DistBetweenLines;
        credits[5].Pos = pos;

        pos.Y += DistBetweenLines;
        credits[6].Pos = pos;

        // This is measured from the title's new position, matching the constructor, so the prompt
        // rolls with the block.
        pos.Y = credits[0].Pos.Y + DistToLastMessage;
        credits[7].Pos = pos;
    }


    /// <summary>
    /// Key release event handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void OnKeyReleased(object sender, KeyEventArgs args)
    {
        // Notify the back event
        if ( GoBackToMenuDelegate != null )
        {
            // This runs on any key release, with no key filter and no active-screen check.
            GoBackToMenuDelegate(this);
        }
    }


    /// <summary>
    /// Gamepad release event handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void OnGamePadButtonReleased(object sender, GamePadEventArgs args)
    {
        // Notify the back event
        if ( GoBackToMenuDelegate != null )
        {
            GoBackToMenuDelegate(this);
        }
    }
}

} // namespace MiniRaceFrontEnd
