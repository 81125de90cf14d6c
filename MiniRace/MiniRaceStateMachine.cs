using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Shared.GameStateMachine;
using Shared.Input;
using Shared.Graphics;
using MiniRaceFrontEnd;
using MiniRaceSetupInfo;
using MiniRaceGame;
using Sound;

namespace MiniRace
{
	/// <summary>
	/// This is the state machine that controls the execution of the main Toy Car game.
	/// </summary>
	public class MiniRaceStateMachine : GameStateMachine
	{
		MiniRaceGame game;

		ContentManager raceContentManager;

		private bool loopingTracks;
		LoopTracks loopTracks;
		/// <summary>
		/// This exposes the same setup object that menuState was given, so changes made in the menu
		/// apply to the next race.
		/// </summary>
		public RaceSetupInfo RaceSetupInfo { get { return gameState.RaceSetupInfo; } }

		/// <summary>
		/// True if we are running LoopMode to cycle all tracks automatically.
		/// </summary>
		public bool LoopingTracks
		{
			get { return loopingTracks; }
			set { loopingTracks = value; }
		}

		/// <summary>
		/// We're using this loading screen for the initial load of content and also for later race setups (track changes).
		/// </summary>
		LoadingScreen loadingScreen;
		public LoadingScreen LoadingScreen { get { return loadingScreen; } }

		//----------------------------------------------------------------------------
		// Possible game states.
		//----------------------------------------------------------------------------
		bool mustChangeState;
		/// <summary>
		/// A state change waits until Render has drawn the loading screen once. This way the player
		/// sees it while the next state loads.
		/// </summary>
		bool loadingScreenRendered;

		MiniRaceState gameState;
		FrontEndState menuState;

		ILoadingProgressMgr loadingProgressMgr;

		//----------------------------------------------------------------------------
		// This is the main game state machine. It controls the state of the game as it
		// jumps between the menu and the mini-game.
		//----------------------------------------------------------------------------
		/// <summary>
		/// A constructor for the MiniRaceStateMachine class
		/// </summary>
		/// <param name="game">The XNA Game instance that this screen will use.</param>
		/// <param name="loopingTracks">TRUE if we are running LoopMode and should cycle tracks automatically.</param>
		public MiniRaceStateMachine(Game game, bool loopingTracks)
		{
			// This is null if the Game passed in is not a MiniRaceGame, and CreateGameSetupInfo
			// below would then throw.
			this.game = game as MiniRaceGame;

			// The race gets its own ContentManager, separate from game.Content, which the menu and
			// loading screen use.
			raceContentManager = new ContentManager(game.Services, "Content");

			this.loopingTracks = loopingTracks;
			if (loopingTracks)
			{
				loopTracks = new LoopTracks();
			}

			// This needs GraphicsDevice, so the state machine must be built after the device
			// exists, which is why MiniRaceGame creates it in Initialize.
			loadingScreen = new LoadingScreen(game.GraphicsDevice, game.Content);

			gameState = new MiniRaceState(raceContentManager);

			// create the default setup
			gameState.RaceSetupInfo = CreateGameSetupInfo();

			gameState.RaceResults = new RaceResultsInfo();

			// The menu shares the setup and results objects with gameState instead of receiving
			// copies.
			menuState = new FrontEndState(game.Content, gameState.RaceSetupInfo, gameState.RaceResults);

			AddState(gameState);
			AddState(menuState);
		}

		public override void Update(GameTime gameTime)
		{
			// States whose content is still loading are not updated, but the transition logic
			// below still runs.
			if (activeState.ContentReady)
			{
				base.Update(gameTime);
			}

			// do change state after we've rendered the loading screen
			if (mustChangeState && loadingScreenRendered)
			{
				// change the state
				if (activeState == gameState)
				{
					// After a race, RestartRace re-enters the race. Otherwise control returns to
					// the menu.
					if (gameState.RestartRace)
					{
						ChangeState(gameState, loadingProgressMgr);
					}
					else
					{
						ChangeState(menuState, loadingProgressMgr);
					}
				}
				else
				{
					if (menuState.QuitWhenExit)
					{
						// Passing null leaves no active state. MiniRaceGame.Update also calls Exit
						// when it sees this.
						ChangeState(null, loadingProgressMgr);
						game.Exit();
					}
					else
					{
						ChangeState(gameState, loadingProgressMgr);
					}
				}

				mustChangeState = false;
			}
			else
			{
				// loadingScreenRendered is cleared every frame that no change happens, so the flag
				// only counts a frame drawn after the request.
				mustChangeState = activeState.StateFinished;
				loadingScreenRendered = false;

				// In loop mode the menu is never used for input. Each time it becomes active, the
				// next track is prepared and a change back to the race is requested at once.
				if (loopingTracks && activeState.GetType() == typeof(FrontEndState))
				{
					loopTracks.PrepareRaceSetupInfo(menuState.RaceSetupInfo);
					mustChangeState = true;
				}
			}
		}

		public override void Render(float elapsedTimeInSecs)
		{
			// While a change is pending, the loading screen is drawn instead of the state, even if
			// that state's content is ready.
			if (activeState.ContentReady && !mustChangeState)
			{
				base.Render(elapsedTimeInSecs);
			}
			else
			{
				loadingScreen.Render(elapsedTimeInSecs);
				loadingScreenRendered = true;
			}
		}

		public override void LoadContent()
		{
			base.LoadContent();

			// The game starts at the menu, even in loop mode, where the menu immediately hands
			// over to the race.
			ChangeState(menuState, loadingProgressMgr);
		}

		public override void UnloadContent()
		{
			base.UnloadContent();
		}

		/// <summary>
		/// Creates a basic setup for a single-player race.
		/// </summary>
		/// <returns></returns>
		public RaceSetupInfo CreateGameSetupInfo()
		{
			RaceSetupInfo gameSetupInfo = new RaceSetupInfo();

			gameSetupInfo.GraphicsQualitySetup = game.GraphicsQualitySetup;
			gameSetupInfo.Graphics = game.GraphicsDevice;
			gameSetupInfo.Drawer = game.Drawer;
			gameSetupInfo.InputManager = game.InputManager;
			gameSetupInfo.EventType = EventType.QuickRace;
			gameSetupInfo.TrackFilename = @"Content\Tracks\TeenBedroom\TeenBedroom.xml";
			gameSetupInfo.TotalLaps = 3;
			gameSetupInfo.EnvironmentCubeTextureFilename = @"CubicTextures\Basic";

			// create one human player
			PlayerDesc[] playerDesc = new PlayerDesc[1];
			for (int i = 0; i < playerDesc.Length; i++)
			{
				playerDesc[i] = new PlayerDesc();
				playerDesc[i].Name = "Player " + i;
				playerDesc[i].IsHumanPlayer = (i == 0);
			}

			gameSetupInfo.PlayerInfos = playerDesc;

			return gameSetupInfo;
		}

		protected void RestartCurrentState()
		{
			ChangeState(activeState, loadingProgressMgr);
		}
	}
}
