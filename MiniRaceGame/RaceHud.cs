/*
 * Draws the race overlay for the current race state and turns released keyboard keys and gamepad
 * buttons into pause, skip, restart and back-to-menu actions. LoadResources must run before Update
 * or Render. It loads fonts and textures, builds the pause menu, subscribes the input handlers,
 * computes one screen rectangle per human player and creates the minimap; UnloadResources undoes
 * this. Each frame, Update advances the message timer and the pause menu, and Render picks a
 * routine by game.RaceState, drawing the pause menu on top when paused. One StringBuilder is
 * shared by all HUD text and time formatting, and the message and messageTime pair is shared by
 * the countdown, lap and respot notices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Shared.GUI2D;
using Shared.Input;
using Shared.Utils;
using PlayerLogic;
using System;
using System.Text;

namespace MiniRaceGame
{
    public class RaceHud
    {
        public bool Paused
        {
            get
            {
                return paused;
            }

            // Forces false while the state is PlayerFinished or RaceFinished, so toggling in those
            // states can only unpause. The null checks matter because the constructor sets Paused
            // before game is assigned and before LoadResources creates the pause menu.
            protected set
            {
                // No pausing once the player or the race has finished
                if (game != null && ( game.RaceState == RaceState.PlayerFinished || game.RaceState == RaceState.RaceFinished ))
                {
                    paused = false;
                }
                else
                {
                    paused = value;
                }

                if (pauseMenuScreen != null)
                {
                    // Opening the pause menu always activates it for keyboard input, whichever
                    // device toggled the pause.
                    if (paused)
                    {
                        pauseMenuScreen.Activate(InputType.Keyboard);
                    }
                    else
                    {
                        pauseMenuScreen.Deactivate();
                    }
                }
            }
        }

        private bool CanRestartRace
        {
            get
            {
                // Restarting is offered only for QuickRace events, both in the prompt and in the
                // keyboard and pad handlers.
                return game.SetupInfo.EventType == MiniRaceSetupInfo.EventType.QuickRace;
            }
        }

        // Time to have message visible at max fade in/out with a 2s duration
        private const float TimeToHaveMessageFullIntensity = 1.0f;
        private const float TimeToMakeMessageDisappear = 2.0f;
        /// <summary>
        /// Seconds since the current message started. A negative value stops Update from advancing
        /// it. RenderRaceHUD draws the message while the value is below 1 + 2 = 3.
        /// </summary>
        private float messageTime = -1.0f;

        /// <summary>
        /// Reused for position, lap and time strings. Each build clears it by setting Length to 0,
        /// so every text must be copied out with ToString before the next build starts.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder(128);
        private static Color ShadowColor = Color.Black;
        private static Color CountdownMessageColor = new Color(0.5f, 1, 0.8f);
        private static Color WaitingForOtherPlayersColor = new Color(1, 0.5f, 0.6f);
        private static Color RaceHudColor = new Color(0.7f, 0.75f, 1);
        private MiniRace game = null;
        private InputManager inputManager = null;

        private SpriteFont messagesFont = null;
        private SpriteFont textFont = null;
        private SpriteFont raceHudFont = null;

        private Texture2D leaderboardBackground = null;
        private Texture2D PressAToStartTheRaceTexture = null;
        private Texture2D PressAToGoBackToMenuTexture = null;
        private Texture2D PressXToRestartTheRaceTexture = null;

        private SpriteBatch spriteBatch = null;

        private float raceTime = 0;
        private string message;
        private bool paused = false;

        private PauseMenuScreen pauseMenuScreen;

        private MiniMap miniMap;

        /// <summary>
        /// One rectangle per screen slot, indexed by human player order rather than by
        /// PlayerManager index.
        /// </summary>
        private Rectangle[] playerViewports = null;

        /// <summary>
        /// Set once Update has reported the finished race, so the report and event fire a single
        /// time. LoadResources resets it.
        /// </summary>
        private bool goBackToMenuEventTriggered;

        /// <summary>
        /// Raised with no arguments from Update after RaceFinished, or from OnGoBackToMenu.
        /// </summary>
        public MiniRaceDelegate GoBackToMenuEvent;
        public MiniRaceDelegate RestartRaceEvent;

        public RaceHud(MiniRace game)
        {
            // game is still null here, so the setter skips its race-state check, and the pause
            // menu does not exist yet.
            this.Paused = false;
            this.game = game;
            inputManager = game.SetupInfo.InputManager;
        }

        public void LoadResources(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            messagesFont = content.Load<SpriteFont>("Fonts/MessagesFont");
            textFont = content.Load<SpriteFont>("Fonts/RaceHudTextFont");
            raceHudFont = content.Load<SpriteFont>("Fonts/RaceHudFont");

            leaderboardBackground = content.Load<Texture2D>("RaceHUD/LeaderboardsBackground");
            PressAToGoBackToMenuTexture = content.Load<Texture2D>("RaceHUD/Press_A_to_go_back_to_menu_PC");
            PressAToStartTheRaceTexture = content.Load<Texture2D>("RaceHUD/Press_A_to_start_the_race_PC");
            PressXToRestartTheRaceTexture = content.Load<Texture2D>("RaceHUD/Press_X_to_restart_the_race_PC");

            // This batch is also handed to the pause menu, so both draw through the same
            // SpriteBatch.
            spriteBatch = new SpriteBatch(game.SetupInfo.Graphics);

            int gameWidth = MiniRaceSetupInfo.GameConstants.NativeGameWidth;
            int gameHeight = MiniRaceSetupInfo.GameConstants.NativeGameHeight;

            // Preparing list of human controlled inputs (used to fill up a list of messages in the pauseMenuScreen)
            System.Collections.Generic.List<InputType> humanPlayersInputTypeList = new System.Collections.Generic.List<InputType>();
            // Only human players' input types are collected. For example, one keyboard human plus
            // one AI gives a list holding just Keyboard.
            int numberOfPlayers = game.SetupInfo.NumberOfPlayers;
            for (int n = 0; n < numberOfPlayers; n++)
            {
                if (game.SetupInfo.PlayerInfos[n].IsHumanPlayer)
                {
                    humanPlayersInputTypeList.Add(game.SetupInfo.PlayerInfos[n].InputType);
                }
            }
            pauseMenuScreen = new PauseMenuScreen(game.ContentManager, game.GraphicsDevice, spriteBatch, inputManager, new Rectangle(0, 0, gameWidth, gameHeight), humanPlayersInputTypeList);
            pauseMenuScreen.LoadResources();

            // Must follow the pause menu's creation, because it subscribes to that menu's
            // ResumeGameEvent and GoBackToMenuEvent.
            RegisterCallbacks();

            // RenderPlayersHUD and RenderMiniMap index playerViewports, so it must be filled
            // before any Render call.
            CalculatePlayerViewports();

            miniMap = new MiniMap(game.GraphicsDevice, game.Track, game.PlayerManager);
            miniMap.LoadResources(game.ContentManager);

            goBackToMenuEventTriggered = false;
        }

        public void UnloadResources()
        {
            // Runs first because UnregisterCallbacks dereferences inputManager and
            // pauseMenuScreen, and both are cleared below.
            UnregisterCallbacks();

            miniMap.UnloadResources();
            miniMap = null;

            if (pauseMenuScreen.Active)
                pauseMenuScreen.Deactivate();
            pauseMenuScreen = null;

            spriteBatch.Dispose();
            spriteBatch = null;
            messagesFont = null;
            textFont = null;
            raceHudFont = null;
            inputManager = null;
            // Update, Render and every input handler dereference game, so none of them may run
            // after this.
            game = null;
        }

        private void RegisterCallbacks()
        {
            // With no input manager nothing is attached, including the pause menu's two events;
            // UnregisterCallbacks skips its removals the same way.
            if (inputManager == null)
                return;

            inputManager.KeyReleasedEvent += OnKeyReleased;
            inputManager.StartGamePadButtonReleasedEvent += OnStartGamePadButtonReleased;
            inputManager.AGamePadButtonReleasedEvent += OnGamePadAButtonReleased;
            inputManager.BGamePadButtonReleasedEvent += OnGamePadBButtonReleased;
            inputManager.XGamePadButtonReleasedEvent += OnGamePadXButtonReleased;
            inputManager.YGamePadButtonReleasedEvent += OnGamePadYButtonReleased;

            pauseMenuScreen.ResumeGameEvent += OnResumeGame;
            pauseMenuScreen.GoBackToMenuEvent += OnGoBackToMenu;
        }

        private void UnregisterCallbacks()
        {
            if (inputManager == null)
                return;

            inputManager.KeyReleasedEvent -= OnKeyReleased;
            inputManager.StartGamePadButtonReleasedEvent -= OnStartGamePadButtonReleased;
            inputManager.AGamePadButtonReleasedEvent -= OnGamePadAButtonReleased;
            inputManager.BGamePadButtonReleasedEvent -= OnGamePadBButtonReleased;
            inputManager.XGamePadButtonReleasedEvent -= OnGamePadXButtonReleased;
            inputManager.YGamePadButtonReleasedEvent -= OnGamePadYButtonReleased;
            pauseMenuScreen.ResumeGameEvent -= OnResumeGame;
            pauseMenuScreen.GoBackToMenuEvent -= OnGoBackToMenu;
        }

        /// <summary>
        /// With 1 human the slot is the whole native screen. With 2 humans each gets a full-height
        /// half, left and right. Any other count (3, 4 or even 0) gets four quadrants in reading
        /// order; with 3 humans the bottom-right quadrant stays unused.
        /// </summary>
        private void CalculatePlayerViewports()
        {
            int gameWidth = MiniRaceSetupInfo.GameConstants.NativeGameWidth;
            int gameHeight = MiniRaceSetupInfo.GameConstants.NativeGameHeight;

            switch (game.PlayerInputManager.NumHumanPlayers)
            {
                case 1:
                    playerViewports = new Rectangle[1];
                    playerViewports[0] = new Rectangle(0, 0, gameWidth, gameHeight);
                    break;
                case 2:
                    playerViewports = new Rectangle[2];
                    playerViewports[0] = new Rectangle(0, 0, gameWidth / 2, gameHeight);
                    playerViewports[1] = new Rectangle(gameWidth / 2, 0, gameWidth / 2, gameHeight);
                    break;
                default:
                    playerViewports = new Rectangle[4];
                    playerViewports[0] = new Rectangle(0, 0, gameWidth / 2, gameHeight / 2);
                    playerViewports[1] = new Rectangle(gameWidth / 2, 0, gameWidth / 2, gameHeight / 2);
                    playerViewports[2] = new Rectangle(0, gameHeight / 2, gameWidth / 2, gameHeight / 2);
                    playerViewports[3] = new Rectangle(gameWidth / 2, gameHeight / 2, gameWidth / 2, gameHeight / 2);
                    break;
            }
        }

        public void Update(float deltaTime)
        {
            // raceTime only advances during the Race state.
            if (game.RaceState == RaceState.Race)
            {
                this.raceTime += deltaTime;
            }

            // Once a message has started (messageTime 0 or more), it keeps ageing in every state,
            // which drives the fade in RenderRaceHUD.
            if (this.messageTime >= 0.0f)
            {
                messageTime += deltaTime;
            }

            if (paused)
            {
                pauseMenuScreen.Update(deltaTime);
            }

            // The flag makes the results report and menu event fire once per race, not on every
            // frame in RaceFinished.
            if (game.RaceState == RaceState.RaceFinished && game.SetupInfo.LoopingTracks != null && !goBackToMenuEventTriggered)
            {
                // Only player 0's race time and lap times are reported. GoBackToMenuEvent is
                // raised here directly rather than through OnGoBackToMenu, so ResultsInfo is not
                // filled on this path.
                PlayerStats playerStats = game.PlayerManager.Players[0].Stats;
                game.SetupInfo.LoopingTracks.RaceFinished(playerStats.RaceTime, playerStats.LapTimes);
                goBackToMenuEventTriggered = true;
                if (GoBackToMenuEvent != null)
                {
                    GoBackToMenuEvent();
                }
            }
        }

        public void Render()
        {
            // States not listed here draw no overlay. The pause menu below is drawn after the
            // state overlay so it sits on top.
            switch( game.RaceState )
            {
                case RaceState.PreRace:
                    RenderPreRace();
                    break;
                case RaceState.Countdown:
                    RenderCountdown();
                    break;
                case RaceState.Race:
                    RenderRaceHUD();
                    break;
                case RaceState.PlayerFinished:
                    RenderPlayerFinished();
                    break;
                case RaceState.RaceFinished:
                    RenderRaceFinished();
                    break;
            }

            if (paused)
            {
                RenderPauseMenu();
            }
        }

        private void RenderPreRace()
        {
            Viewport vp = game.GraphicsDevice.Viewport;
            // Anchor at the horizontal centre and 65% of the height. Subtracting half the texture
            // size turns that centre into the top-left corner that Draw expects.
            Vector2 messagePos = new Vector2(vp.X + 0.5f * vp.Width, vp.Y + 0.65f * vp.Height);
            Vector2 messageSize = new Vector2(PressAToStartTheRaceTexture.Width, PressAToStartTheRaceTexture.Height);
            messagePos -= 0.5f * messageSize;

            spriteBatch.Begin();
            spriteBatch.Draw(PressAToStartTheRaceTexture, messagePos, Color.White);

            RenderPlayersHUD();

            spriteBatch.End();
        }

        private void RenderCountdown()
        {
            float timer = game.PlayerManager.CountdownTimer;
            string message;
            // Maps the remaining countdown time to a label with 0.1 s of margin. For example, 2.5
            // shows "3", 1.5 shows "2", 0.5 shows "1", and 0.05 shows "Go!".
            if (timer > 2.1f)
            {
                message = "3";
            }
            else if (timer > 1.1f)
            {
                message = "2";
            }
            else if (timer > 0.1f)
            {
                message = "1";
            }
            else
            {
                message = "Go!";
            }

            Viewport vp = game.GraphicsDevice.Viewport;
            Vector2 messagePos = new Vector2(vp.X + 0.5f * vp.Width, vp.Y + 0.30f * vp.Height);
            Vector2 messageSize = messagesFont.MeasureString(message);
            messagePos -= 0.5f * messageSize;

            spriteBatch.Begin();
            // The shadow is drawn first, 2 pixels down and right, so the coloured text lands on
            // top of it.
            spriteBatch.DrawString(messagesFont, message, messagePos + new Vector2(2, 2), ShadowColor);
            spriteBatch.DrawString(messagesFont, message, messagePos, CountdownMessageColor);

            RenderPlayersHUD();

            spriteBatch.End();

            // This runs on every countdown frame, so messageTime is reset to 0 for as long as the
            // countdown lasts. The "Go!" fade therefore starts only when the race begins: 1 s at
            // full strength, then 2 s of fading.
            this.StartMessage("Go!");
        }

        private void RenderRaceHUD()
        {
            Viewport vp = game.GraphicsDevice.Viewport;

            spriteBatch.Begin();
            // Respot notices are shown only when there is at most one human player.
            if (game.PlayerInputManager.NumHumanPlayers <= 1)
            {
                // In single player mode, warn every time the player is respotted
                if (game.RespotManager.Output.playerOutput[0].showRespotMessage)
                {
                    // Starting at the full-intensity time skips the steady phase. A respot message
                    // begins fading at once and is gone after 2 s.
                    this.messageTime = TimeToHaveMessageFullIntensity;
                    this.message = game.RespotManager.Output.playerOutput[0].respotMessage;
                }
            }

            // Uses whichever message was set last, whether from a respot, a lap, or "Go!".
            if (messageTime < TimeToHaveMessageFullIntensity + TimeToMakeMessageDisappear)
            {
                Vector2 messagePos = new Vector2(vp.X + 0.5f * vp.Width, vp.Y + 0.30f * vp.Height);
                Vector2 messageSize = messagesFont.MeasureString(message);
                messagePos -= 0.5f * messageSize;

                float alpha = 1.0f;
                if (messageTime > TimeToHaveMessageFullIntensity)
                {
                    // Example: at messageTime 2.0, t = (2 − 1) / 2 = 0.5, so alpha is 0.5. At 3.0
                    // alpha reaches 0 and the condition above stops drawing.
                    float t = (messageTime - TimeToHaveMessageFullIntensity) / TimeToMakeMessageDisappear;
                    alpha = 1.0f - t;
                }
                Color shadowColor = ShadowColor;
                Color color = CountdownMessageColor;
                // Multiplying a Color scales all four channels. With SpriteBatch's default alpha
                // blending this fades the text toward transparent.
                shadowColor *= alpha;
                color *= alpha;

                spriteBatch.DrawString(messagesFont, message, messagePos + new Vector2(2, 2), shadowColor);
                spriteBatch.DrawString(messagesFont, message, messagePos, color);
            }

            RenderPlayersHUD();

            spriteBatch.End();
        }

        private void RenderPlayerFinished()
        {
            // Rounds up so the number never shows 0 early. For example, 2.3 s left displays 3.
            float timeLeft = (float)Math.Ceiling((double)game.PlayerManager.FinishTimer);
            int secondsLeft = (int)timeLeft;
            string message = string.Format("Waiting for the other players to finish - " + secondsLeft.ToString()) ;

            Viewport vp = game.GraphicsDevice.Viewport;
            Vector2 messagePos = new Vector2(vp.X + 0.5f * vp.Width, vp.Y + 0.50f * vp.Height);
            Vector2 messageSize = messagesFont.MeasureString(message);
            messagePos -= 0.5f * messageSize;

            spriteBatch.Begin();
            spriteBatch.DrawString(messagesFont, message, messagePos + new Vector2(2, 2), ShadowColor);
            spriteBatch.DrawString(messagesFont, message, messagePos, WaitingForOtherPlayersColor);

            RenderPlayersHUD();

            spriteBatch.End();
        }

        private void RenderRaceFinished()
        {
            Viewport vp = game.GraphicsDevice.Viewport;
            // Four column anchors at 12%, 37.5%, 58% and 72.5% of the width, with the header row
            // at 8% of the height. Each row below sits 37.5 pixels lower.
            Vector2 columnAPos = new Vector2(vp.X + 0.12f * vp.Width, vp.Y + 0.08f * vp.Height);
            Vector2 columnBPos = new Vector2(vp.X + 0.375f * vp.Width, vp.Y + 0.08f * vp.Height);
            Vector2 columnCPos = new Vector2(vp.X + 0.58f * vp.Width, vp.Y + 0.08f * vp.Height);
            Vector2 columnDPos = new Vector2(vp.X + 0.725f * vp.Width, vp.Y + 0.08f * vp.Height);

            spriteBatch.Begin();

            // The background is placed at the screen origin, not at the viewport's X and Y.
            spriteBatch.Draw(leaderboardBackground, Vector2.Zero, Color.White);

            string name = "Player Name";
            string carModel = "Car Model";
            string raceTime = "Race Time";
            string bestLapTime = "Best Lap Time";

            // The header draws white offset text under black text. The data rows below reverse
            // this, with a black shadow and white text.
            spriteBatch.DrawString(textFont, name, columnAPos + new Vector2(1, 1), Color.White);
            spriteBatch.DrawString(textFont, carModel, columnBPos + new Vector2(1, 1), Color.White);
            spriteBatch.DrawString(textFont, raceTime, columnCPos + new Vector2(1, 1), Color.White);
            spriteBatch.DrawString(textFont, bestLapTime, columnDPos + new Vector2(1, 1), Color.White);
            spriteBatch.DrawString(textFont, name, columnAPos, Color.Black);
            spriteBatch.DrawString(textFont, carModel, columnBPos, Color.Black);
            spriteBatch.DrawString(textFont, raceTime, columnCPos, Color.Black);
            spriteBatch.DrawString(textFont, bestLapTime, columnDPos, Color.Black);

            columnAPos.Y += 37.5f;
            columnBPos.Y += 37.5f;
            columnCPos.Y += 37.5f;
            columnDPos.Y += 37.5f;

            int numberOfPlayers = game.PlayerManager.NumberOfPlayers;
            // For each rank, a linear search finds the player whose zero-based LeaderboardPosition
            // equals it; 4 players take up to 16 lookups. If no player holds a rank, that row is
            // left blank but the spacing still advances.
            for (int order = 0; order < numberOfPlayers; order++)
            {
                int playerIndex = 0;
                while ( playerIndex < numberOfPlayers
                     && game.PlayerManager.GetPlayer( playerIndex ).LeaderboardPosition != order )
                {
                    playerIndex++;
                }

                if (playerIndex < numberOfPlayers)
                {
                    Player player = game.PlayerManager.GetPlayer(playerIndex);
                    name = player.Name;
                    // Relies on SetupInfo.PlayerInfos using the same indices as PlayerManager's
                    // players.
                    carModel = game.SetupInfo.PlayerInfos[playerIndex].VehicleName;
                    FormatTimeForLeaderboardTable(player.Stats.RaceTime, out raceTime);
                    FormatTimeForLeaderboardTable(player.Stats.FastestLap, out bestLapTime);

                    spriteBatch.DrawString(textFont, name, columnAPos + new Vector2(1, 1), Color.Black);
                    spriteBatch.DrawString(textFont, carModel, columnBPos + new Vector2(1, 1), Color.Black);
                    spriteBatch.DrawString(textFont, raceTime, columnCPos + new Vector2(1, 1), Color.Black);
                    spriteBatch.DrawString(textFont, bestLapTime, columnDPos + new Vector2(1, 1), Color.Black);
                    spriteBatch.DrawString(textFont, name, columnAPos, Color.White);
                    spriteBatch.DrawString(textFont, carModel, columnBPos, Color.White);
                    spriteBatch.DrawString(textFont, raceTime, columnCPos, Color.White);
                    spriteBatch.DrawString(textFont, bestLapTime, columnDPos, Color.White);
                }

                columnAPos.Y += 37.5f;
                columnBPos.Y += 37.5f;
                columnCPos.Y += 37.5f;
                columnDPos.Y += 37.5f;
            }

            // Both prompts sit at 85% of the height. The back-to-menu prompt is at the left edge,
            // and the restart prompt at 52.5% of the width, shown only for QuickRace.
            Vector2 pressAToGoToBackMenuPos = new Vector2(vp.X + 0.0f * vp.Width, vp.Y + 0.85f * vp.Height);
            Vector2 pressXToRestartTheRacePos = new Vector2(vp.X + 0.525f * vp.Width, vp.Y + 0.85f * vp.Height);

            spriteBatch.Draw(PressAToGoBackToMenuTexture, pressAToGoToBackMenuPos, Color.White);
            if (CanRestartRace)
            {
                spriteBatch.Draw(PressXToRestartTheRaceTexture, pressXToRestartTheRacePos, Color.White);
            }
            spriteBatch.End();
        }

        private void RenderPauseMenu()
        {
            pauseMenuScreen.Render(0.0f);
        }

        /// <summary>
        /// Issues draws without calling Begin or End itself, so it must run inside the caller's
        /// open SpriteBatch pass.
        /// </summary>
        private void RenderPlayersHUD()
        {
            // Player names appear only before the race starts, during PreRace and Countdown.
            bool furtherRenderingEnabled = (game.RaceState == RaceState.PreRace || game.RaceState == RaceState.Countdown);

            // playerOrder picks the screen quadrant, while playerIndex is the index into
            // PlayerManager, so the two can differ.
            for (int playerOrder = 0; playerOrder < game.PlayerInputManager.NumHumanPlayers; playerOrder++)
            {
                // HumanPlayerIndexes maps screen order to PlayerManager index. For example, slot 0
                // may hold player 2 if earlier players are AI.
                int playerIndex = game.PlayerInputManager.HumanPlayerIndexes[playerOrder];

                RenderBasicPlayerHUD(playerIndex, playerViewports[playerOrder]);
                RenderMiniMap(playerIndex, playerViewports[playerOrder]);
                if( furtherRenderingEnabled )
                    RenderPlayerNames(playerIndex, playerViewports[playerOrder]);
            }
        }

        private void RenderBasicPlayerHUD(int playerIndex, Rectangle viewport)
        {
            // LeaderboardPosition and CurrentLap are zero-based and are each raised by one below
            // for display. Example: position 0 of 4 with lap 1 shows "1/4" and "Lap 2".
            int playerPos = game.PlayerManager.Players[playerIndex].LeaderboardPosition;
            int playerLap = game.PlayerManager.Players[playerIndex].CurrentLap;
            // Clamping first means a negative lap, for example before the start line is crossed,
            // still displays as "Lap 1".
            playerLap = Math.Max(0, playerLap);
            int numberOfPlayers = game.PlayerManager.NumberOfPlayers;

            // Leaderboard order
            playerPos++;

            // Player lap
            playerLap++;

            // Position
            stringBuilder.Length = 0;
            StringUtils.AppendInt(ref stringBuilder, playerPos);
            stringBuilder.Append('/');
            StringUtils.AppendInt(ref stringBuilder, numberOfPlayers);
            string positionText = stringBuilder.ToString();

            // Places the block 175 pixels in from the slot's bottom-right corner. Each following
            // line moves 40 pixels down, and left by 20 and then 40, forming a staircase.
            float x = viewport.Right - 175;
            float y = viewport.Bottom - 175;
            Vector2 positionPos = new Vector2(x, y);
            spriteBatch.DrawString(raceHudFont, positionText, positionPos + new Vector2(2, 2), ShadowColor);
            spriteBatch.DrawString(raceHudFont, positionText, positionPos, RaceHudColor);

            // Lap
            stringBuilder.Length = 0;
            stringBuilder.Append("Lap ");
            StringUtils.AppendInt(ref stringBuilder, playerLap);
            positionText = stringBuilder.ToString();
            positionPos.X -= 20;
            positionPos.Y += 40;
            spriteBatch.DrawString(raceHudFont, positionText, positionPos + new Vector2(2, 2), ShadowColor);
            spriteBatch.DrawString(raceHudFont, positionText, positionPos, RaceHudColor);

            // Lap Time
            float time = game.PlayerManager.Players[playerIndex].Stats.RaceTime;
            FormatTimeForLeaderboardTable(time, out positionText);
            positionPos.X -= 40;
            positionPos.Y += 40;
            spriteBatch.DrawString(raceHudFont, positionText, positionPos + new Vector2(2, 2), ShadowColor);
            spriteBatch.DrawString(raceHudFont, positionText, positionPos, RaceHudColor);
        }

        private void RenderMiniMap(int playerIndex, Rectangle viewport)
        {
            // Quadrant layouts use smaller offsets: 120 from the left and 80 from the bottom,
            // versus 200 and 120 in the one- and two-player layouts.
            bool quadrantLayout = playerViewports.Length > 2;
            int offsetFromSides = (quadrantLayout) ? 120 : 200;
            int offsetFromBottom = (quadrantLayout) ? 80 : 120;

            int x = viewport.Left + offsetFromSides;
            int y = viewport.Bottom - offsetFromBottom;
            miniMap.Render(x, y, playerIndex);
        }

        private void RenderPlayerNames(int playerIndex, Rectangle viewport)
        {
            string name = game.PlayerManager.Players[playerIndex].Name;
            // Centres the name 40 pixels above the middle of the player's slot.
            Point position = viewport.Center;
            position.Y -= 40;
            
            // Fades out the players names before the countdown finishes
            float colorT = 1.0f;
            // During PreRace the name stays at full strength (colorT 1).
            if (game.RaceState == RaceState.Countdown)
            {
                float countdownTimer = game.PlayerManager.CountdownTimer;
                if (countdownTimer <= 1.0f)
                {
                    colorT = 0.0f;
                }
                else
                {
                    // Fades linearly from countdown 3 to 1. For example, 3.0 gives 1, 2.0 gives
                    // 0.5, and 1.0 or less gives 0, so names are gone before "1" ends.
                    colorT = (countdownTimer - 1.0f) / 2.0f;
                }
            }

            Vector2 size = raceHudFont.MeasureString(name);
            Vector2 namePos = new Vector2(position.X - 0.5f * size.X, position.Y - 0.5f * size.Y);
            Color color = new Color(0.2f, 0.4f, 0.9f);
            Color shadowColor = new Color(0.0f, 0.05f, 0.2f);
            color *= colorT;
            shadowColor *= colorT;

            spriteBatch.DrawString(raceHudFont, name, namePos + new Vector2(2, 2), shadowColor);
            spriteBatch.DrawString(raceHudFont, name, namePos, color);
        }

        /// <summary>
        /// Sets messageTime to 0, so the message stays at full strength for 1 s and then fades over
        /// 2 s in RenderRaceHUD.
        /// </summary>
        private void StartMessage(string message)
        {
            this.message = message;
            this.messageTime = 0.0f;
        }

        /// <summary>
        /// Produces MM:SS.hh and truncates rather than rounds. Example: 83.456 s gives 1 minute, 23
        /// seconds and 45.6 truncated to 45, so "01:23.45". Each field holds two digits, so times
        /// are expected to be under 100 minutes. The result is built in the shared stringBuilder.
        /// </summary>
        private void FormatTimeForLeaderboardTable(float time, out string timeStr)
        {
            int minutes         = (int)(time / 60.0f);
            int tensOfMinutes   = (minutes / 10);
            int unitsOfMinutes  = (minutes % 10);

            float secs          = (time - 60.0f * minutes);
            int seconds         = (int)secs;
            int tensOfSeconds   = (seconds / 10);
            int unitsOfSeconds  = (seconds % 10);

            // Computed in float, so a fraction such as .45 can come out as 44.99 and truncate to
            // 44.
            float hundredths        = 100.0f * (secs - seconds);
            int hundredthsInt       = (int)hundredths;
            int tensOfHundredths    = (hundredthsInt / 10);
            int unitsOfHundredths   = (hundredthsInt % 10);
            
            char minutesTensChar    = ConvertToChar(tensOfMinutes);
            char minutesUnitsChar   = ConvertToChar(unitsOfMinutes);
            char secondsTensChar    = ConvertToChar(tensOfSeconds);
            char secondsUnitsChar   = ConvertToChar(unitsOfSeconds);
            char hundredthsTensChar = ConvertToChar(tensOfHundredths);
            char hundredthsUnitsChar = ConvertToChar(unitsOfHundredths);

            stringBuilder.Length = 0;
            stringBuilder.Append(minutesTensChar);
            stringBuilder.Append(minutesUnitsChar);
            stringBuilder.Append(':');
            stringBuilder.Append(secondsTensChar);
            stringBuilder.Append(secondsUnitsChar);
            stringBuilder.Append('.');
            stringBuilder.Append(tensOfHundredths);
            stringBuilder.Append(unitsOfHundredths);
            timeStr = stringBuilder.ToString();
        }

        private char ConvertToChar(int singleDigitNum)
        {
            // Maps 0 to 9 onto the characters '0' to '9' by offset from '0'. Only single digits
            // give a digit character.
            return (char)((int)'0' + singleDigitNum);
        }

        public void OnKeyReleased(object sender, KeyEventArgs args)
        {
            bool canProcessEvent = false;
            // Stops at the first player set to Keyboard. If no player uses the keyboard, every key
            // release is ignored.
            for (int i = 0; i < game.SetupInfo.PlayerInfos.Length && !canProcessEvent; i++)
            {
                canProcessEvent = game.SetupInfo.PlayerInfos[i].InputType == InputType.Keyboard;
            }
            if (!canProcessEvent)
            {
                return;
            }

            // Any player can pause the game
            if (game.RaceState != RaceState.PlayerFinished && game.RaceState != RaceState.RaceFinished && args.key == Keys.Escape)
            {
                // In PreRace and Countdown this also toggles pause. In RaceFinished, Escape
                // instead leaves via the branch below.
                this.Paused = !this.Paused;
            }

            if (game.RaceState == RaceState.PreRace)
            {
                // Any player can skip the showing of info
                if (args.key == Keys.Space || args.key == Keys.Enter)
                {
                    // Both Space and Enter skip; neither does anything during the race itself.
                    game.PlayerManager.SkipToCountdown();
                }
            }
            else if (game.RaceState == RaceState.RaceFinished)
            {
                // Any player can go back to the menu
                if (args.key == Keys.Escape)
                {
                    OnGoBackToMenu(this);
                }
                else if (args.key == Keys.Space)
                {
                    // Any player can restart the race
                    if (CanRestartRace && RestartRaceEvent != null)
                    {
                        RestartRaceEvent();
                    }
                }
            }
        }

        public void OnStartGamePadButtonReleased(object sender, GamePadEventArgs args)
        {
            bool canProcessEvent = false;
            for (int i = 0; i < game.SetupInfo.PlayerInfos.Length && !canProcessEvent; i++)
            {
                // The pad's player index is cast to InputType and matched against each player's
                // configured input. Presses from pads that no player is set to use are dropped.
                canProcessEvent = game.SetupInfo.PlayerInfos[i].InputType == (InputType)args.playerIndex;
            }
            if (!canProcessEvent)
            {
                return;
            }

            // Start has three roles: skip in PreRace, leave in RaceFinished, and toggle pause
            // otherwise.
            if (game.RaceState == RaceState.PreRace)
            {
                game.PlayerManager.SkipToCountdown();
            }
            else if (game.RaceState == RaceState.RaceFinished)
            {
                OnGoBackToMenu(this);
            }
            else
            {
                // In PlayerFinished the setter forces false, so here Start can only close the
                // pause menu.
                this.Paused = !this.Paused;
            }
        }

        public void OnGamePadAButtonReleased(object sender, GamePadEventArgs args)
        {
            bool canProcessEvent = false;
            for (int i = 0; i < game.SetupInfo.PlayerInfos.Length && !canProcessEvent; i++)
            {
                canProcessEvent = game.SetupInfo.PlayerInfos[i].InputType == (InputType)args.playerIndex;
            }
            if (!canProcessEvent)
            {
                return;
            }

            // A only skips the pre-race display; in all other states it is ignored here.
            if (game.RaceState == RaceState.PreRace)
            {
                game.PlayerManager.SkipToCountdown();
            }
        }

        public void OnGamePadBButtonReleased(object sender, GamePadEventArgs args)
        {
            bool canProcessEvent = false;
            for (int i = 0; i < game.SetupInfo.PlayerInfos.Length && !canProcessEvent; i++)
            {
                canProcessEvent = game.SetupInfo.PlayerInfos[i].InputType == (InputType)args.playerIndex;
            }
            if (!canProcessEvent)
            {
                return;
            }

            // B backs out of the pause menu first. It leaves the finished race only when no pause
            // is open.
            if (this.Paused)
            {
                this.Paused = false;
            }
            else
            {
                if (game.RaceState == RaceState.RaceFinished)
                {
                    OnGoBackToMenu(this);
                }
            }
        }

        public void OnGamePadXButtonReleased(object sender, GamePadEventArgs args)
        {
            bool canProcessEvent = false;
            for (int i = 0; i < game.SetupInfo.PlayerInfos.Length && !canProcessEvent; i++)
            {
                canProcessEvent = game.SetupInfo.PlayerInfos[i].InputType == (InputType)args.playerIndex;
            }
            if (!canProcessEvent)
            {
                return;
            }

            // X restarts only from the results screen, and only for QuickRace with a listener
            // attached, which mirrors Space on the keyboard.
            if (game.RaceState == RaceState.RaceFinished)
            {
                if (CanRestartRace && RestartRaceEvent != null)
                {
                    RestartRaceEvent();
                }
            }
        }

        /// <summary>
        /// Subscribed and unsubscribed along with the other buttons, but a Y press has no effect.
        /// </summary>
        public void OnGamePadYButtonReleased(object sender, GamePadEventArgs args)
        {
        }

        public void OnResumeGame(object sender)
        {
            // Called through the pause menu's ResumeGameEvent, which RegisterCallbacks subscribes.
            Paused = false;
        }

        /// <summary>
        /// Reached from the pause menu, from Escape, Start or B on the results screen. It fills
        /// game.ResultsInfo before raising GoBackToMenuEvent.
        /// </summary>
        public void OnGoBackToMenu(object sender)
        {
            // Any event type other than QuickRace is recorded as a season race.
            game.ResultsInfo.SeasonModeRace = game.SetupInfo.EventType != MiniRaceSetupInfo.EventType.QuickRace;
            // A finish records player 0's zero-based leaderboard position. Quitting earlier stores
            // -1, marking that no position was earned.
            if (game.RaceState == RaceState.PlayerFinished || game.RaceState == RaceState.RaceFinished)
            {
                game.ResultsInfo.QuitReason = MiniRaceSetupInfo.EQuitRaceReason.RaceFinished;
                game.ResultsInfo.PlayerFinishingPos = game.PlayerManager.GetPlayer( 0 ).LeaderboardPosition;
            }
            else
            {
                game.ResultsInfo.QuitReason = MiniRaceSetupInfo.EQuitRaceReason.ExitFromMenu;
                game.ResultsInfo.PlayerFinishingPos = -1;
            }

            if (this.GoBackToMenuEvent != null)
                this.GoBackToMenuEvent();
        }

        public void OnLapFinished(Player player)
        {
            // A LapsCompleted of 0 produces no message. Example: with 2 laps done of TotalLaps 3,
            // the text is the player's name followed by "Finished Lap 2/3". The message replaces
            // any current one and restarts its fade; in single player, a later respot message
            // replaces it in turn.
            if (player.Stats.LapsCompleted > 0)
            {
                string message = player.Name + " Finished Lap " + player.Stats.LapsCompleted + "/" + game.SetupInfo.TotalLaps;
                this.StartMessage(message);
            }
        }
    }
}
