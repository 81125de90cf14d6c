using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Shared.Input;
using Shared.Graphics;
using MiniRaceFrontEnd;
using MiniRaceSetupInfo;
using Sound;
using Shared.Utils;
using Shared.LiveParamsEditor;
using Metrics;

namespace MiniRace
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class MiniRaceGame : Game
	{
		public DrawHelper Drawer { get { return drawer; } }
		public InputManager InputManager { get { return inputManager; } }
		public GraphicsSetUp GraphicsQualitySetup { get { return graphicsQualitySetup; } }

		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;

		DrawHelper drawer;
		InputManager inputManager;

		GraphicsSetUp graphicsQualitySetup;

		bool loopMode;

		MiniRaceStateMachine stateMachine;

		/// <summary>
		/// We'll set up some stuff that won't need to change within the scope of the game level in the constructor
		/// </summary>
		public MiniRaceGame(GraphicsSetUp graphicsConfig, string defaultUserName, bool loopMode)
		{
			Log.WriteLine("Constructor of MiniRaceGame");

			this.loopMode = loopMode;

			graphicsQualitySetup = graphicsConfig;

			MiniRaceFrontEnd.InitialScreen.DefaultUserName = defaultUserName;

			// The working directory is recorded as the game root, so content paths depend on where
			// the process was started.
			MiniRaceSetupInfo.GameDirectories.SetGameDirectory(Directory.GetCurrentDirectory());
    
			graphics = new GraphicsDeviceManager( this );
			graphics.PreferredBackBufferWidth = graphicsQualitySetup.screenWidth;
			graphics.PreferredBackBufferHeight = graphicsQualitySetup.screenHeight;
			graphics.SynchronizeWithVerticalRetrace = true;
			graphics.IsFullScreen = graphicsQualitySetup.fullscreen;

			// HiDef is preferred, but Reach is used on adapters that can't support it, so content
			// must work under either profile.
			if (GraphicsAdapter.DefaultAdapter.IsProfileSupported(GraphicsProfile.HiDef))
			{
				graphics.GraphicsProfile = GraphicsProfile.HiDef;
			}
			else
			{
				graphics.GraphicsProfile = GraphicsProfile.Reach;
			}

			Log.WriteLine("Using Graphics Profile: " + graphics.GraphicsProfile);

			Content.RootDirectory = "Content";

			Log.WriteLine("Successfully finished MiniRaceGame constructor");
			Log.WriteLine();
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load content.
		/// </summary>
		protected override void Initialize()
		{
			Log.WriteLine("Initializing MiniRaceGame...");

			Log.WriteLine("Creating Metrics Manager");
			MetricsManager.Create();

			Log.WriteLine("Creating Live Editor Manager");
			LiveEditorInGameManager.Create();

			Log.WriteLine("Creating Draw Helper");
			drawer = new DrawHelper();

			Log.WriteLine("Creating Input Manager");
			// Input bounds come from the preferred screen size set in the constructor, not from
			// the back-buffer size in GraphicsSetUp.
			inputManager = new InputManager(new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight));
			inputManager.MouseEnabled = false;

			Log.WriteLine("Creating ainState Machine");

			// The state machine needs GraphicsDevice, so it is built here rather than in the
			// constructor. It must exist before base.Initialize, which calls LoadContent.
			stateMachine = new MiniRaceStateMachine(this, loopMode);

			base.Initialize();

			Log.WriteLine("Successfully finished initializing MiniRaceGame class");
			Log.WriteLine();
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			Log.WriteLine("Loading content for MiniRaceGame class");

			// Create a new SpriteBatch, which can be used to draw textures.
			Log.WriteLine("Creating main SpriteBatch object");
			spriteBatch = new SpriteBatch(GraphicsDevice);

			// Load content for the DrawHelper
			Log.WriteLine("Load content for the DrawHelper object");
			drawer.LoadContent(graphics.GraphicsDevice, Content);

			// Create the sound manager
			Log.WriteLine("Creating the Sound Manager");
			// The sound manager is created before the state machine loads, so states can use
			// SoundManager.Instance during their load.
			SoundManager.Create();
			SoundManager.Instance.LoadContent(this.Content);

			Log.WriteLine("State Machine Loading Content");

			stateMachine.LoadContent();

			Log.WriteLine("Successfully finished loading content");
			Log.WriteLine();
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
			Log.WriteLine("Unloading content from game... I assume we are quitting!");

			// Sound is destroyed before the states unload, so state unload code must not use
			// SoundManager.Instance.
			SoundManager.Destroy();

			stateMachine.UnloadContent();

			Log.WriteLine();
		}

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			Profiler.Instance.StartProfiling("Game Update", Color.White);

			base.Update(gameTime);
			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

			inputManager.Update(dt);

			SoundManager.Instance.Update(dt);

			stateMachine.Update(gameTime);
			// A null active state means the menu chose to quit.
			if (stateMachine.ActiveState == null)
				Exit();

			Profiler.Instance.EndProfiling("Game Update");
		}

		protected override bool BeginDraw()
		{
			// "Render" is opened here and closed in EndDraw, so the profile covers the whole
			// frame's drawing, including the present.
			Profiler.Instance.StartProfiling("Render");

			return base.BeginDraw();
		}
		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			Profiler.Instance.StartProfiling("Game Render", Color.White);

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

			stateMachine.Render(dt);

			base.Draw(gameTime);

			Profiler.Instance.EndProfiling("Game Render");
		}

		protected override void EndDraw()
		{
			Profiler.Instance.StartProfiling("EndDraw");

			base.EndDraw();

			Profiler.Instance.EndProfiling("EndDraw");

			Profiler.Instance.EndProfiling("Render");
			// The profiler frame ends after drawing, so each tick covers one Update and one Draw.
			Profiler.Instance.TickFinished();
		}
	}
}
