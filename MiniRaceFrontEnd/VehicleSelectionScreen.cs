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
using MiniRaceSetupInfo;
using System.Collections.Generic;

/// <summary>
/// Screen that the users uses to pick their vehicle and color before the race
/// Lets the different player's to join, each using a controller. To move to the next
/// screen (the track selection screen), each player must select "ready", which
/// will only happen when both players agree.
/// </summary>
public class VehicleSelectionScreen : MiniRaceScreen
{
    // Language properties
    private const string PlayerNotInTheRaceString = "Press Enter or A to enter the race";
    /// <summary>
    /// Shown once a player has joined but is not ready yet; pressing Enter or A again marks that
    /// player ready.
    /// </summary>
    private const string PlayerNotReadyString = "Press Enter or A to start the race";
    private const string PlayerReadyString = "Waiting for other players";

    #region Private Members
    private RaceSetupInfo raceSetupInfo;

    // Common 2D elements
    private TextLabel instructions;

    // Array of info about each player
    private InputType[] playersInput = new InputType[4];
    /// <summary>
    /// The four slots below are parallel arrays indexed by the same slot number 0 to 3.
    /// </summary>
    private bool[] playerReady = new bool[4] { false, false, false, false };
    private TextLabel[] playerNames = new TextLabel[4];
    private TextLabel[] playerReadyText = new TextLabel[4];
    private VehicleColorSelectionControl[] playerColors = new VehicleColorSelectionControl[4];
    private VehicleSelectionControl[] playerVehicles = new VehicleSelectionControl[4];

    // Background
    private Rectangle headerBackground;
    private Rectangle headerBackgroundFrame;

    private Rectangle[] playerBackgrounds = new Rectangle[4];
    private Rectangle[] playerBackgroundFrames = new Rectangle[4];

    // Delegate for go back event notification
    private ScreenEventDelegate GoBackDelegate = null;

    // Delegate for all players ready event notification
    private ScreenEventDelegate AllPlayersReadyDelegate = null;
    #endregion

    #region public Properties
    /// <summary>
    /// Delegate for go back event notification
    /// </summary>
    public event ScreenEventDelegate GoBackEvent
    {
        add
        {
            // Lock-free subscribe, the same pattern as the other events: it retries until the
            // compare-exchange sees an unchanged delegate.
            ScreenEventDelegate start = GoBackDelegate;
            ScreenEventDelegate temp;
            do
            {
                temp = start;
                ScreenEventDelegate newValue = (ScreenEventDelegate)Delegate.Combine(temp, value);
                start = System.Threading.Interlocked.CompareExchange(ref GoBackDelegate, newValue, temp);
            } while (start != temp);
        }
        remove
        {
            ScreenEventDelegate start = GoBackDelegate;
            ScreenEventDelegate temp;
            do
            {
                temp = start;
                ScreenEventDelegate newValue = (ScreenEventDelegate)Delegate.Remove(temp, value);
                start = System.Threading.Interlocked.CompareExchange(ref GoBackDelegate, newValue, temp);
            } while (start != temp);
        }
    }

    /// <summary>
    /// Delegate for all players ready event notification
    /// </summary>
    public event ScreenEventDelegate AllPlayersReady
    {
        add
        {
            ScreenEventDelegate start = AllPlayersReadyDelegate;
            ScreenEventDelegate temp;
            do
            {
                temp = start;
                ScreenEventDelegate newValue = (ScreenEventDelegate)Delegate.Combine(temp, value);
                start = System.Threading.Interlocked.CompareExchange(ref AllPlayersReadyDelegate, newValue, temp);
            } while (start != temp);
        }
        remove
        {
            ScreenEventDelegate start = AllPlayersReadyDelegate;
            ScreenEventDelegate temp;
            do
            {
                temp = start;
                ScreenEventDelegate newValue = (ScreenEventDelegate)Delegate.Remove(temp, value);
                start = System.Threading.Interlocked.CompareExchange(ref AllPlayersReadyDelegate, newValue, temp);
            } while (start != temp);
        }
    }
    #endregion

    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="content">Content parameter (for loading textures)</param>
    /// <param name="graphics">Graphics (instance that draws to screen)</param>
    /// <param name="spriteBatch">Sprite batch to draw 2D objects</param>
    /// <param name="inputManager">Input manager (mouse/keyboard/joystick input)</param>
    /// <param name="windowRect">Screen's window rectangle</param>
    /// <param name="scene">Parent scene</param>
    public VehicleSelectionScreen(ContentManager content, GraphicsDevice graphics,
        SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect,
        FrontEndScene scene, RaceSetupInfo raceSetupInfo)
        : base(content, graphics, spriteBatch, inputManager,windowRect, "Vehicle Selection Screen", scene)
    {
        // Kept by reference; UpdateRaceSetupInfo writes the chosen players back into this shared
        // object.
        this.raceSetupInfo = raceSetupInfo;

        // Get screen and window dimensions
        int screenWidth = this.WindowRect.Width;
        int screenHeight = this.WindowRect.Height;
        int windowX = this.WindowRect.X;
        int windowY = this.WindowRect.Y;

        // Calculate size of pane and elements on the screen
        int headerBackgroundHeight = (int)(0.1f * screenHeight);
        // Rows use 87.5% of the width starting at 7% from the left, leaving 5.5% on the right.
        int backgroundWidth = (int)(0.875f * screenWidth);

        headerBackground = new Rectangle(
            windowX + (int)(0.07f * screenWidth), 
            windowY + (int)(0.12f * screenHeight),
            backgroundWidth, headerBackgroundHeight);
        // The frame is the background grown by 5 pixels on each side, drawn first so it shows as a
        // border.
        headerBackgroundFrame = new Rectangle(
            headerBackground.X - 5, headerBackground.Y - 5,
            backgroundWidth + 10, headerBackgroundHeight + 10);

        Color headerTextColor = new Color(0.85f, 0.95f, 1f);

        TextLabel playerNameTitle = new TextLabel(
            this, "Fonts/FormalFontBig", "", headerTextColor, new Vector2(0.1f, 0.14f));
        playerNameTitle.Text = "Player's Name";
        this.AddControl(playerNameTitle);

        TextLabel playerVehicleTitle = new TextLabel(
            this, "Fonts/FormalFontBig", "", headerTextColor, new Vector2(0.37f, 0.14f));
        playerVehicleTitle.Text = "Vehicle";
        this.AddControl(playerVehicleTitle);

        TextLabel playerColorTitle = new TextLabel(
            this, "Fonts/FormalFontBig", "", headerTextColor, new Vector2(0.5f, 0.14f));
        playerColorTitle.Text = "Color";
        this.AddControl(playerColorTitle);

        TextLabel playerReadyTitle = new TextLabel(
            this, "Fonts/FormalFontBig", "", headerTextColor, new Vector2(0.6f, 0.14f));
        playerReadyTitle.Text = "State";
        this.AddControl(playerReadyTitle);

        // The first player row is at 30% of the height and each later row is 15% lower, so rows
        // sit at 0.30, 0.45, 0.60 and 0.75.
        float playerOffsetY = 0.3f;
        for ( int i = 0; i < 4; ++i )
        {
            // Setup player's background rectangle
            playerBackgrounds[i] = new Rectangle(
                windowX + (int)(0.07f * screenWidth), 
                windowY + (int)(playerOffsetY * screenHeight) - 14,
                backgroundWidth, headerBackgroundHeight);
            playerBackgroundFrames[i] = new Rectangle(
                playerBackgrounds[i].Left - 5, playerBackgrounds[i].Top - 5,
                backgroundWidth + 10, headerBackgroundHeight + 10);

            // Player name
            playerNames[i] = new TextLabel(this, "Fonts/FormalFontBig", 
                "", Color.White, new Vector2(0.1f, playerOffsetY));
            this.AddControl(playerNames[i]);

            // Player vehicle
            playerVehicles[i] = new VehicleSelectionControl(
                this, new Vector2(0.37f, playerOffsetY - 0.01f), new Vector2(0.08f, 0.08f), 
                0, raceSetupInfo.ClassLimitation);
            this.AddControl(playerVehicles[i]);

            // Player's color
            playerColors[i] = new VehicleColorSelectionControl(
                this, new Vector2(0.5f, playerOffsetY - 0.01f), new Vector2(0.08f, 0.08f), 
                0);
            this.AddControl(playerColors[i]);

            // Player's ready status
            playerReadyText[i] = new TextLabel(this, "Fonts/FormalFontNormal", 
                PlayerNotInTheRaceString, Color.White, 
                new Vector2(0.59f, playerOffsetY + 0.005f) );
            this.AddControl(playerReadyText[i]);

            playerOffsetY += 0.15f;
        }

        // Space to describe what each button does
        instructions = new ShadowTextLabel(this, "Fonts/FormalFontSmall",
                "Press Left and Right to change the car and Up and Down to change the color. Press B or Escape to remove your player from the race",
                new Color(0f, 0f, 0.2f), Color.White, 1,
                new Vector2(0.5f, 0.92f), GUILocation.Center);

        this.AddControl(instructions);
    }
    #endregion // constructor

    #region public methods
    /// <summary>
    /// Called when the screen has been activated
    /// </summary>
    /// <param name="inputType">Controller that has activated the screen</param>
    public override void Activate(InputType inputType)
    {
        base.Activate(inputType);

        // When we activate the screen, remove the players from the race
        this.ResetPlayersInputs();

        // Add logged in player
        this.AddPlayerToRace(UserProfile.InputType, UserProfile.Name);
    }

    /// <summary>
    /// Callbacks are removed here as well as by the base class, so handlers stop once the screen is
    /// left even if the base class keeps them.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();

        // Unregister event call backs now
        this.UnregisterCallbacks();
    }

    /// <summary>
    /// Removes a player from the race
    /// (Called after the player has logged out)
    /// </summary>
    /// <param name="inputType">Input type of the player that we need to remove</param>
    public void SignOutPlayer(InputType inputType)
    {
        this.RemovePlayerFromRace(inputType);
    }
    #endregion // public methods

    #region protected methods
    /// <summary>
    /// Renders the different backgrounds
    /// </summary>
    /// <param name="elapsedInSecs">Elapsed game-time in seconds</param>
    protected override void RenderBackground(float elapsedInSecs)
    {
        Texture2D pixel = PlainColorTexture.PlainTexture;

        Color backgroundColor = new Color(0.4f, 0.35f, 0.45f);
        Color frameColor = new Color(0.05f, 0.1f, 0.2f);

        frameColor.A = 128;
        backgroundColor.A = 128;
        SpriteBatch.Draw(pixel, this.headerBackgroundFrame, frameColor );
        SpriteBatch.Draw(pixel, this.headerBackground, backgroundColor);

        for ( int i = 0; i < 4; ++i )
        {
            // InputType.Invalid marks an empty slot throughout this class; empty rows are tinted red
            // and joined rows blue.
            frameColor = this.playersInput[i] == InputType.Invalid ?
                new Color(0.2f, 0.1f, 0.1f) :
                new Color(0.05f, 0.1f, 0.2f);
            frameColor.A = 128;
            SpriteBatch.Draw(pixel, this.playerBackgroundFrames[i], frameColor);

            backgroundColor = this.playersInput[i] == InputType.Invalid ?
                new Color(0.4f, 0.2f, 0.2f) :
                new Color(0.25f, 0.5f, 0.8f);
            backgroundColor.A = 128;
            SpriteBatch.Draw(pixel, this.playerBackgrounds[i], backgroundColor);
        }
    }

    /// <summary>
    /// Register callbacks with input manager to receive events
    /// </summary>
    protected override void RegisterCallbacks()
    {
        // Only A, B and keys are handled here; the base class registration is not called.
        this.InputManager.AGamePadButtonReleasedEvent +=OnGamePadAButtonReleasedEvent;
        this.InputManager.BGamePadButtonReleasedEvent +=OnBGamePadButtonReleased;
        this.InputManager.KeyReleasedEvent +=OnKeyReleased;
    }

    /// <summary>
    /// Unregister callbacks with input manger to stop receiving events
    /// </summary>
    protected override void UnregisterCallbacks()
    {
        this.InputManager.AGamePadButtonReleasedEvent -=OnGamePadAButtonReleasedEvent;
        this.InputManager.BGamePadButtonReleasedEvent -=OnBGamePadButtonReleased;
        this.InputManager.KeyReleasedEvent -=OnKeyReleased;
    }
    #endregion // protected methods

    #region private methods
    /// <summary>
    /// Resets (Empty) the player's input array
    /// </summary>
    private void ResetPlayersInputs()
    {
        for ( int i = 0; i < this.playersInput.Length; ++i )
        {
            this.playersInput[i] = InputType.Invalid;
            this.playerReady[i] = false;
            // Empty slots hide and disable their controls so no input reaches a row that has no
            // owner; only the join prompt stays visible.
            this.playerNames[i].Enabled = false;
            this.playerNames[i].Visible = false;
            this.playerReadyText[i].Visible = true;
            this.playerReadyText[i].Text = PlayerNotInTheRaceString;

            this.playerVehicles[i].Enabled = false;
            this.playerVehicles[i].Visible = false;
            this.playerVehicles[i].InputType = InputType.Invalid;
            this.playerColors[i].InputType = InputType.Invalid;
            this.playerColors[i].Enabled = false;
            this.playerColors[i].Visible = false;
        }
    }

    /// <summary>
    /// Adds a player to the race
    /// </summary>
    /// <param name="inputType">ID of player that we are adding</param>
    /// <param name="name">Name of the player</param>
    private void AddPlayerToRace(InputType inputType, string name)
    {
        // Find empty slot
        int playerIndex = 0;
        // Takes the first empty slot, so a player who leaves frees a gap that the next joiner
        // fills.
        for ( ; playerIndex < this.playersInput.Length; ++playerIndex )
        {
            if ( this.playersInput[playerIndex] == InputType.Invalid )
            {
                break;
            }
        }

        // If the player index is the same as the total number of players,
        // then we can't add the player since there are no more slots left
        if ( playerIndex >= this.playersInput.Length )
        {
            // With all four slots taken, an extra join is ignored silently.
            return;
        }

        this.playersInput[playerIndex] = inputType;
        this.playerNames[playerIndex].Text = name;
        this.playerNames[playerIndex].Enabled = true;
        this.playerNames[playerIndex].Visible = true;
        this.playerReadyText[playerIndex].Text = PlayerNotReadyString;

        this.playerVehicles[playerIndex].Enabled = true;
        this.playerVehicles[playerIndex].Visible = true;
        this.playerVehicles[playerIndex].InputType = inputType;
        this.playerColors[playerIndex].Enabled = true;
        this.playerColors[playerIndex].Visible = true;
        this.playerColors[playerIndex].InputType = inputType;
    }

    /// <summary>
    /// Finds the input array index of the player we want
    /// </summary>
    /// <param name="playerInput">input type of the player we want to find</param>
    /// <returns>The player's slot index</returns>
    public int FindIndexOfPlayer(InputType playerInput)
    {
        // Returns -1 when the input is not in any slot, including when it is InputType.Invalid and
        // no slot is empty.
        for ( int i = 0; i < this.playersInput.Length; ++i )
        {
            if ( this.playersInput[i] == playerInput )
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Removes a player from the race
    /// </summary>
    /// <param name="inputType">InputType of player that we are removing</param>
    private void RemovePlayerFromRace(InputType inputType)
    {
        // Find index of player
        int playerIndex = this.FindIndexOfPlayer(inputType);

        // Return if the player wasn't logged in
        if ( playerIndex < 0 )
        {
            return;
        }

        this.playersInput[playerIndex] = InputType.Invalid;
        this.playerReady[playerIndex] = false;
        this.playerNames[playerIndex].Enabled = false;
        this.playerNames[playerIndex].Visible = false;
        this.playerNames[playerIndex].Text = "";
        // This prompt text differs from the one ResetPlayersInputs uses for an empty slot.
        this.playerReadyText[playerIndex].Text = "Press A to enter the Race";

        this.playerVehicles[playerIndex].Enabled = false;
        this.playerVehicles[playerIndex].Visible = false;
        this.playerVehicles[playerIndex].InputType = InputType.Invalid;
        this.playerColors[playerIndex].Enabled = false;
        this.playerColors[playerIndex].Visible = false;
        this.playerColors[playerIndex].InputType = InputType.Invalid;
    }

    /// <summary>
    /// Sets a player as ready to move
    /// </summary>
    /// <param name="inputType">Type of input of the player that we are settings as ready</param>
    /// <param name="isReady">New status</param>
    private void SetPlayerReady(InputType inputType, bool isReady)
    {
        int playerIndex = this.FindIndexOfPlayer(inputType);
        if ( playerIndex >= 0 )
        {
            SetPlayerReady(playerIndex, isReady);
        }
    }
    
    /// <summary>
    /// Sets a player as ready to move
    /// </summary>
    /// <param name="playerIndex">Index of the player that we need to set as ready or not</param>
    /// <param name="isReady">new status</param>
    private void SetPlayerReady(int playerIndex, bool isReady)
    {
        this.playerReady[playerIndex] = isReady;
        if ( isReady )
        {
            this.playerReadyText[playerIndex].Text = PlayerReadyString;
            // Vehicle and colour are locked while the player is ready.
            this.playerVehicles[playerIndex].Enabled = false;
            this.playerColors[playerIndex].Enabled = false;
        }
        else
        {
            this.playerReadyText[playerIndex].Text = PlayerNotReadyString;
            this.playerVehicles[playerIndex].Enabled = true;
            this.playerColors[playerIndex].Enabled = true;
        }
    }

    /// <summary>
    /// Checks if all players in the race are ready
    /// </summary>
    /// <returns>True iff all players are ready to move</returns>
    private bool CheckAllPlayersReady()
    {
        // Empty slots are skipped. With no one joined this returns true, but callers only check
        // after finding a joined player.
        bool allPlayersReady = true;
        for ( int i = 0; i < 4; ++i )
        {
            if ( this.playersInput[i] != InputType.Invalid )
            {
                allPlayersReady = allPlayersReady && this.playerReady[i];
            }
        }

        return allPlayersReady;
    }

    /// <summary>
    /// Updates the game-side race setup info (number of players, number of AI, players' info)
    /// </summary>
    private void UpdateRaceSetupInfo()
    {
        // Get number of active players
        int numHumanPlayers = CountNumHumanPlayers();

        // Get total number of players in a race
        int numTotalPlayers = 8;

        // If we have all vs AI race, we need to assign only as many players
        // as humans are in the race
        if ( raceSetupInfo.AIDifficulty == AIDifficulty.NoAI )
        {
            // In NoAI mode no computer drivers are added; otherwise the grid is always 8.
            numTotalPlayers = numHumanPlayers;
        }

        // Array with all player descriptions will have as many slots as total players
        raceSetupInfo.PlayerInfos = new PlayerDesc[numTotalPlayers];

        // If total is greater than the amount of humans, we need to fill the AI players
        if ( numTotalPlayers > numHumanPlayers )
        {
            // Slots 0 to 3 are copied as they stand, so an empty slot in the middle becomes a
            // computer driver at that grid position, and slots 4 to 7 are always computer drivers.
            for ( int i = 0; i < numTotalPlayers; ++i )
            {
                raceSetupInfo.PlayerInfos[i] = new PlayerDesc();
                UpdatePlayerSetupInfo(raceSetupInfo.PlayerInfos[i], i);
            }
        }
        // Otherwise, we only add the human players
        else
        {
            // Here only humans are written, packed into the front of the array without gaps.
            int backIndex = 0;
            for ( int i = 0; i < 4; ++i )
            {
                if ( this.playersInput[i] != InputType.Invalid )
                {
                    raceSetupInfo.PlayerInfos[backIndex] = new PlayerDesc();
                    UpdatePlayerSetupInfo(raceSetupInfo.PlayerInfos[backIndex], i);
                    ++backIndex;
                }
            }
        }

        // Now, once we have setup the base player info, let's assign them
        // unique colors
        AvailableVehicles.AssignUniqueColorsForCars(raceSetupInfo);
    }

    /// <summary>
    /// Update player setup info for a given player
    /// </summary>
    /// <param name="playerDesc">Player description that we want to fill up</param>
    /// <param name="playerIndex">Player index (slot) that we need to udpate</param>
    private void UpdatePlayerSetupInfo(PlayerDesc playerDesc, int playerIndex)
    {
        // The index check comes first, so grid slots 4 to 7 never read past the four-element
        // playersInput array.
        bool isHumanPlayer = playerIndex < 4 && 
            this.playersInput[playerIndex] != InputType.Invalid;
        playerDesc.IsHumanPlayer = isHumanPlayer;

        // If player is human, assign data of the user
        if ( isHumanPlayer )
        {
            // Cloned so that setting ColorIndex does not change the shared vehicle entry in the
            // catalogue.
            VehicleDesc vehicleDesc = AvailableVehicles.GetVehicleInfo(playerVehicles[playerIndex].SelectedVehicle).Clone();
            vehicleDesc.ColorIndex = playerColors[playerIndex].SelectionIndex;
            
            playerDesc.Name = playerNames[playerIndex].Text;
            playerDesc.Vehicle = vehicleDesc;
            playerDesc.InputType = playersInput[playerIndex];
        }
        // If player is AI controlled, pick a random vehicle, color and name
        else
        {
            // The random vehicle respects the race's class limit, the same one the human vehicle
            // controls use.
            VehicleDesc vehicleDesc = AvailableVehicles.PickRandomVehicle(raceSetupInfo.ClassLimitation).Clone();
            vehicleDesc.ColorIndex = AvailableVehicles.PickRandomColorIndex();
            playerDesc.Vehicle = vehicleDesc;
            playerDesc.InputType = InputType.Invalid;
            playerDesc.Name = MiniRaceUtils.PickUpRandomAIPlayerName();
        }
    }

    /// <summary>
    /// Counts the number of human players in the race
    /// </summary>
    /// <returns>Number of human players in the race</returns>
    private int CountNumHumanPlayers()
    {
        int numHumanPlayers = 0;
        for ( int i = 0; i < 4; ++i )
        {
            if ( this.playersInput[i] != InputType.Invalid )
            {
                ++numHumanPlayers;
            }
        }

        return numHumanPlayers;
    }
    
    /// <summary>
    /// Gamepad A- button event handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void OnGamePadAButtonReleasedEvent(object sender, GamePadEventArgs args)
    {
        // Return if this screen is currently not the main screen in the stack
        if ( !this.Active )
        {
            return;
        }

        // Get who called the left method
        InputType playerInputType = args.playerIndex;

        // Find the index of the player that called the method
        int playerIndex = FindIndexOfPlayer(playerInputType);
        if ( playerIndex >= 0 )
        {
            // If the player was not ready, set as ready
            if ( !this.playerReady[playerIndex] )
            {
                this.SetPlayerReady(playerIndex, true);
            }

            // Finally, check if all the other players are also ready
            if ( this.CheckAllPlayersReady() )
            {
                this.UpdateRaceSetupInfo();

                // Notify the all players ready event
                if ( AllPlayersReadyDelegate != null )
                {
                    AllPlayersReadyDelegate(this);
                }
            }
        }
        // Else, we might need to add the player
        else
        {
            // Joiners other than the signed-in user are always named "Guest".
            AddPlayerToRace(playerInputType, "Guest");
        }
    }

    /// <summary>
    /// Back event handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void OnBGamePadButtonReleased(object sender, GamePadEventArgs args)
    {
        // Return if this screen is currently not the main screen in the stack
        if ( !this.Active )
        {
            return;
        }

        InputType playerInputType = args.playerIndex;
        int playerIndex = this.FindIndexOfPlayer(playerInputType);

        if ( playerIndex >= 0 )
        {
            // B first cancels ready, and only a second press leaves the race.
            if ( this.playerReady[playerIndex] )
            {
                this.SetPlayerReady(playerIndex, false);
            }
            else
            {
                this.RemovePlayerFromRace(playerInputType);
            }
        }

        // If the logged in player is no longer in the race, we will go back
        bool isTheLoggedInPlayer = false;
        // Checked after any change, even for an unjoined pad, so the screen closes once the
        // signed-in user has left.
        for ( int i = 0; i < this.playersInput.Length && !isTheLoggedInPlayer; ++i )
        {
            isTheLoggedInPlayer = this.playersInput[i] == UserProfile.InputType;
        }

        if ( !isTheLoggedInPlayer && GoBackDelegate != null )
        {
            GoBackDelegate(this);
        }
    }

    /// <summary>
    /// Key release event handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void OnKeyReleased(object sender, KeyEventArgs args)
    {
        // Return if this screen is currently not the main screen in the stack
        if ( !this.Active )
        {
            return;
        }

        // Pass the controller info
        InputType inputType = InputType.Keyboard;

        // Find the index of the player that called the method
        int playerIndex = FindIndexOfPlayer(inputType);

        switch ( args.key )
        {
            // Start/Enter button pressed
            case Keys.Enter:
                // This mirrors the A-button handler; keep the two in step.
                if ( playerIndex >= 0 )
                {
                    // If the player was not ready, set as ready
                    if ( !this.playerReady[playerIndex] )
                    {
                        this.SetPlayerReady(playerIndex, true);
                    }

                    // Finally, check if all the other players are also ready
                    if ( this.CheckAllPlayersReady() )
                    {
                        this.UpdateRaceSetupInfo();

                        // Notify the all players ready event
                        if ( AllPlayersReadyDelegate != null )
                        {
                            AllPlayersReadyDelegate(this);
                        }
                    }
                }
                else
                {
                    AddPlayerToRace(inputType, "Guest");
                }
                break;

            // B - Back
            case Keys.Escape:

                // This mirrors the B-button handler: it first cancels ready, then leaves the race,
                // then goes back if the signed-in user is gone.
                if ( playerIndex >= 0 )
                {
                    if ( this.playerReady[playerIndex] )
                    {
                        this.SetPlayerReady(playerIndex, false);
                    }
                    else
                    {
                        this.RemovePlayerFromRace(inputType);
                    }
                }

                // If the logged in player is no longer in the race, we will go back
                bool isTheLoggedInPlayer = false;
                for ( int i = 0; i < this.playersInput.Length && !isTheLoggedInPlayer; 
                    ++i )
                {
                    isTheLoggedInPlayer = this.playersInput[i] == UserProfile.InputType;
                }

                if ( !isTheLoggedInPlayer && GoBackDelegate != null )
                {
                    GoBackDelegate(this);
                }
                break;
        }

    }
    #endregion // private methods

} // class VehicleSelectionScreen

} // namespace MiniRaceFrontEnd
