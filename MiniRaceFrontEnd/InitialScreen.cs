/*
 * Runs the title screen as a small state machine: it fades in the background, flashes the start
 * prompt and waits for Enter, the gamepad A or Start button, or an exit request. A start press
 * records which input the user chose and moves to SelectingStorage, where Update opens the storage
 * selector once. The asynchronous callbacks FinishedSelectingStorage and FinishedOpeningContainer
 * then open the "ToyCars" container and move to Finished, and any failure also moves to Finished
 * with no container. Escape or B opens a quit confirmation box whose result either raises
 * QuitGameEvent or returns to waiting.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Shared.GUI2D;
using Shared.Input;
using Shared.Utils;

namespace MiniRaceFrontEnd
{
	public class InitialScreen : MiniRaceScreen
	{
		public enum ScreenState
		{
			WaitingForButtonPress = 0,
			SigningInUser,
			SelectingStorage,
			Finished,
			ConfirmingExitToDashboard,
		};

		public static String DefaultUserName = "user";
		#region Callbacks / Events / Handlers

		//
		// Events from this screen that the parent must handle
		//

		// The screen has finished
		public event ScreenEventDelegate ScreenFinishedEvent;
		// The game should be quit
		public event ScreenEventDelegate QuitGameEvent;
		#endregion

		/// <summary>
		/// Cooldown in seconds after activation or after the quit box closes before another quit
		/// box may open; for example, a second Escape event 0.05 s after the box closes is ignored.
		/// </summary>
		private const float MinTimeToAllowAnotherExitMessageBox = 0.15f;

		public const float FadeInTime = 2.0f;

		private StorageDevice device;
		private StorageContainer container;

		private MessageBox confirmExitMsgBox;

		private Label pressAToStartLabel;
		private Label pressBToExitLabel;

		private float flashingTimer;

		private float fadeInTimer;

		private bool storageSelectorStarted;
		
		private float timerToAllowAnotherExitMessageBox;

		public ScreenState State		{ get { return state; } }
		private ScreenState state;

		public String SignedInUserName { get; private set; }

		public InputType ActiveUserInputType { get; private set; }

		public SignedInGamer SignedInUser
		{
			get
			{
				// A default PlayerIndex is the zero value, PlayerIndex.One, so this always looks
				// up the gamer at the first index.
				PlayerIndex userIndex  = new PlayerIndex();
				return XboxGamerUtils.FindSignedInGamer( userIndex );
			}
		}

		public StorageContainer StorageContainer { get { return container; } }


		public InitialScreen( ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect, FrontEndScene scene ) 
								: base( content, graphics, spriteBatch, inputManager, windowRect, "Initial Screen", scene )
		{
			ActiveUserInputType = InputType.Keyboard;

			pressAToStartLabel = new Label( this, "FrontEnd/Labels/Initial_Screen_Message_PC", new Vector2( 0.50f, 0.50f), GUILocation.Center );
			AddControl( pressAToStartLabel );

			pressBToExitLabel = new Label( this, "FrontEnd/Labels/Initial_Screen_Message_PC2", new Vector2( 0.20f, 0.875f), GUILocation.Center );
			AddControl( pressBToExitLabel );
		}
		
		/// <summary>
		/// Deactivating on finalization removes the input and sign-in subscriptions if the screen
		/// was still active.
		/// </summary>
		~InitialScreen()
		{
			// The class has finished, so we need to unload all our resources.
			if( Active )
				Deactivate();
		}

		public override void LoadResources()
		{
			BackgroundImage = ContentManager.Load<Texture2D>( "FrontEnd/Backgrounds/InitialScreen" );

			base.LoadResources();
		}

		public override void Activate( InputType inputType )
		{
			// Each activation restarts from the waiting state with the default user name, so a
			// screen shown again does not resume an old sign-in or storage step.
			SignedInUserName = DefaultUserName;
			
			state = ScreenState.WaitingForButtonPress;
			storageSelectorStarted = false;

			// Subscribing only while not yet Active keeps the handlers from being added twice when
			// Activate runs on an already active screen.
			if( !Active )
				RegisterCallbacks( true );

			// A container left open by an earlier pass is disposed, so the storage step opens a
			// fresh one.
			if( ( container != null ) && ( !container.IsDisposed ) )
			{
				container.Dispose();
				container = null;
			}
			
			flashingTimer = 0.0f; // Make the "Press X start" text flash
			fadeInTimer = 0.0f;

			// Black starts the background fully dark; UpdateWaitingForButtonPress brightens it.
			BackgroundImageColorMask = Color.Black;

			timerToAllowAnotherExitMessageBox = 0.0f;

			base.Activate( inputType );
		}

		public override void Deactivate()
		{
			if( Active )
				RegisterCallbacks( false );

			base.Deactivate();
		}

		public override void Update( float elapsedInSecs )
		{
			base.Update( elapsedInSecs );

			// The cooldown counter grows in every state and is reset only by Activate and
			// OnExitConfirmed.
			timerToAllowAnotherExitMessageBox += elapsedInSecs;

			// ConfirmingExitToDashboard has no case here, so while the quit box is open the screen
			// just waits for OnExitConfirmed.
			switch( state )
			{
				case ScreenState.WaitingForButtonPress:
					UpdateWaitingForButtonPress( elapsedInSecs );
					break;
				case ScreenState.SigningInUser:
					UpdateSigningInUser( elapsedInSecs );
					break;
				case ScreenState.SelectingStorage:
					UpdateSelectingStorage( elapsedInSecs );
					break;
				case ScreenState.Finished:
					UpdateFinished( elapsedInSecs );
					break;
			}
		}

		public override void Render( float elapsedInSecs, RenderTarget2D finalRenderTarget ) 
		{

			SpriteBatch.Begin();

			RenderBackground( elapsedInSecs );

			foreach( IControl control in Controls ) 
			{
				control.Render( elapsedInSecs );
			}

			SpriteBatch.End();
		}

		private void UpdateWaitingForButtonPress( float elapsedInSecs )
		{
			// Fade-in Background

			fadeInTimer += elapsedInSecs;
			// Luminance rises linearly to full over FadeInTime; for example, after 0.5 s it is
			// 0.25, and from 2 s on it stays at 1.
			float backgroundLuminance = Math.Min( 1.0f, fadeInTimer / FadeInTime );

			BackgroundImageColorMask = new Color( backgroundLuminance, backgroundLuminance, backgroundLuminance );

			// Flash Press X to Start Message
			
			flashingTimer += elapsedInSecs;
			
			// Wrapping keeps the timer between 0 and 1, so the prompt is shown for the first half
			// of each second and hidden for the second; for example, 1.3 wraps to 0.3 (shown) and
			// 1.7 wraps to 0.7 (hidden).
			while( flashingTimer > 1.0f )
				flashingTimer -= 1.0f;

			pressAToStartLabel.Visible = flashingTimer <= 0.5f;
		}

		private void UpdateSigningInUser( float elapsedInSecs )
		{
			// Once the Guide overlay is closed, the screen finishes without any storage and with a
			// fixed user name.
			if( !Guide.IsVisible )
			{
				// In case the user shows the XNA dialog, no need to bother the user

				device = null;    
				container = null;

				state = ScreenState.Finished;

				SignedInUserName = "User";
			}		
		}

		private void UpdateSelectingStorage( float elapsedInSecs )
		{
			// The flag makes the selector start only once, although this runs every frame while
			// the asynchronous selector is open.
			if( !storageSelectorStarted )
				StartSelectingStorageDevice();
		}

		private void UpdateFinished( float elapsedInSecs )
		{
			// We've finished with our resources, make the parent dispose of the screen.
			if( ScreenFinishedEvent != null )
				ScreenFinishedEvent(this);
		}

		/// <summary>
		/// One method adds or removes the same six handlers, so the two branches must list the same
		/// events.
		/// </summary>
		private void RegisterCallbacks( bool register )
		{
			if( register )
			{	
				InputManager.KeyReleasedEvent += new OnKeyEvent( OnKeyReleased );
				InputManager.AGamePadButtonReleasedEvent += new OnGamePadEvent( OnGamePadAButtonReleased );
				InputManager.BGamePadButtonReleasedEvent += new OnGamePadEvent( OnGamePadBButtonReleased );
				InputManager.StartGamePadButtonReleasedEvent += new OnGamePadEvent( OnGamePadStartButtonReleased );

				SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(OnSignIn);
 				SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(OnSignOut);	
			}
			else
			{	
				InputManager.KeyReleasedEvent -= new OnKeyEvent( OnKeyReleased );
				InputManager.AGamePadButtonReleasedEvent -= new OnGamePadEvent( OnGamePadAButtonReleased );
				InputManager.BGamePadButtonReleasedEvent -= new OnGamePadEvent( OnGamePadBButtonReleased );
				InputManager.StartGamePadButtonReleasedEvent -= new OnGamePadEvent( OnGamePadStartButtonReleased );

				SignedInGamer.SignedIn -= new EventHandler<SignedInEventArgs>(OnSignIn);
 				SignedInGamer.SignedOut -= new EventHandler<SignedOutEventArgs>(OnSignOut);	
			}
		}

		// Function called when user presses A to start
		private void StartSignInProcess()
		{
			// This goes straight to SelectingStorage, so the SigningInUser state set by the input
			// handlers just before this call is replaced at once.
			state = ScreenState.SelectingStorage;
		}

		// Function called after user returns from signin dialog window
		private void SignedIn()
		{
			// Takes the gamertag of the first-index gamer; OnSignIn calls this only after checking
			// that SignedInUser is not null.
			SignedInUserName = SignedInUser.Gamertag;
			state = ScreenState.SelectingStorage;
		}

		private void StartSelectingStorageDevice()
		{
			storageSelectorStarted = true;
			try
			{
				// The call returns at once, and FinishedSelectingStorage runs when the user has
				// chosen a device.
				StorageDevice.BeginShowSelector( new AsyncCallback( FinishedSelectingStorage ), null ); 
			}
			catch( Exception e )
			{
				// If the selector can't be shown, the screen still finishes, only without storage.
				device = null;    
				container = null;

				state = ScreenState.Finished;
				return;
			}
		}

		// Function called after user returns from storage device selector dialog window
		private void StorageDeviceSelected()
		{
			state = ScreenState.Finished;
		}



		public void OnKeyReleased(  object sender, KeyEventArgs args )
		{
			if( !Active )
				return;

			// Enter starts only from the waiting state; because the state then leaves
			// WaitingForButtonPress, the Escape check below can't also fire for the same event.
			if( (args.key == Keys.Enter) && (state == ScreenState.WaitingForButtonPress) )
			{	
				ActiveUserInputType = InputType.Keyboard;

				state = ScreenState.SigningInUser;
				StartSignInProcess();
			}
			if( (args.key == Keys.Escape) && (state == ScreenState.WaitingForButtonPress) 
				&& timerToAllowAnotherExitMessageBox >= MinTimeToAllowAnotherExitMessageBox && confirmExitMsgBox == null) // This avoids double messageboxes because of this event being raised twice in a row sometimes.
			{
				// The box spans the window width minus 50 pixels on each side and is 300 pixels
				// high from y = 100; it is added as a control so Render draws it with the others.
				confirmExitMsgBox = new MessageBox( this, new Rectangle( 50, 100, WindowRect.Width - 100, 300 ), "Are you sure you want to quit?", MessageBoxButtons.OkAndCancel );
				confirmExitMsgBox.LoadResources();
				confirmExitMsgBox.ShowDialog( InputType.Keyboard );
				AddControl( confirmExitMsgBox );

				confirmExitMsgBox.ExitMessageBoxEvent += new OnExitMessageBox( OnExitConfirmed );
				// Leaving WaitingForButtonPress while the box is open makes Enter, A and Start
				// ignored and stops a second box from opening.
				state = ScreenState.ConfirmingExitToDashboard;
			}
		}

		public void OnGamePadAButtonReleased( object sender, GamePadEventArgs args )
		{
			if( !Active )
				return;

			if( state == ScreenState.WaitingForButtonPress )
			{
				// The pressing pad's input type is stored so callers can read which device started
				// the game.
				ActiveUserInputType = args.playerIndex;
				
				state = ScreenState.SigningInUser;
				StartSignInProcess();
			}
		}

		public void OnGamePadBButtonReleased( object sender, GamePadEventArgs args )
		{
			if( !Active )
				return;

			// As on the Escape path, the state leaves WaitingForButtonPress while the box is open.
			if( (state == ScreenState.WaitingForButtonPress) 
				&& timerToAllowAnotherExitMessageBox >= MinTimeToAllowAnotherExitMessageBox && confirmExitMsgBox == null) // This avoids double messageboxes because of this event being raised twice in a row sometimes.
			{
				confirmExitMsgBox = new MessageBox( this, new Rectangle( 50, 100, WindowRect.Width - 100, 300 ), "Are you sure you want to quit?", MessageBoxButtons.OkAndCancel );
				confirmExitMsgBox.LoadResources();
				// The box is shown for the pad that pressed B.
				confirmExitMsgBox.ShowDialog( args.playerIndex );
				AddControl( confirmExitMsgBox );
				
				confirmExitMsgBox.ExitMessageBoxEvent += new OnExitMessageBox( OnExitConfirmed );
				state = ScreenState.ConfirmingExitToDashboard;
			}
		}

		public void OnGamePadStartButtonReleased( object sender, GamePadEventArgs args )
		{
			if( !Active )
				return;

			if( state == ScreenState.WaitingForButtonPress )
			{
				ActiveUserInputType = args.playerIndex;
				
				state = ScreenState.SigningInUser;
				StartSignInProcess();
			}
		}

		public void OnSignIn( object sender, SignedInEventArgs args )
		{
			// Sign-ins while the title is still waiting are ignored; otherwise the user name is
			// taken and the storage step begins.
			if( SignedInUser != null && state != ScreenState.WaitingForButtonPress )
				SignedIn();
		}

		public void OnSignOut( object sender, SignedOutEventArgs args )
		{
			// On sign-out the container is disposed first and then both references are cleared.
			if( container != null )
				container.Dispose();
			device = null;
			container = null;
		}

		public void FinishedSelectingStorage( IAsyncResult result )
		{
			try
			{
				// This ends the selector and chains the second asynchronous step, opening the
				// "ToyCars" container on the chosen device; the result arrives in
				// FinishedOpeningContainer.
				device = StorageDevice.EndShowSelector(result);
				device.BeginOpenContainer( "ToyCars", new AsyncCallback( FinishedOpeningContainer ), null );
			}
			catch( Exception e )
			{
				// Any exception is logged and the screen finishes without a device or container.
				Log.Print( e.ToString() );
				device = null;    
				container = null;

				state = ScreenState.Finished;
			}
		}
		public void FinishedOpeningContainer( IAsyncResult result )
		{
			try
			{
				container = device.EndOpenContainer(result);
				// Only a successfully opened container reaches Finished through
				// StorageDeviceSelected.
				StorageDeviceSelected();
			}
			catch( Exception e )
			{
				Log.Print( e.ToString() );
				device = null;    
				container = null;

				state = ScreenState.Finished;
			}
		}

		private void OnExitConfirmed( object sender, MessageBoxExitArgs args )
		{
			// Removing the box and clearing the field lets a new one open later, and restarting
			// the cooldown at zero keeps a repeated release event from reopening it at once.
			RemoveControl( confirmExitMsgBox );
			confirmExitMsgBox = null;

			state = ScreenState.WaitingForButtonPress;
			timerToAllowAnotherExitMessageBox = 0.0f;

			// Only Ok quits; any other result leaves the user back at the waiting prompt.
			if( args.exitMessage == MessageBoxExitMessage.Ok )
			{
				if( QuitGameEvent != null )
					QuitGameEvent(this);
			}
		}

	}
}
