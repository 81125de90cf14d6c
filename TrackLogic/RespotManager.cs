/*
 * Decides each frame whether each car must be respotted and where to put it. The owner fills Input
 * with each car's orientation, position, track position and throttle, plus one shared delta time,
 * calls Update, and then reads Output for warning messages and respot matrices. Timers kept per
 * car in playerStates count how long it has been upside down, off track, facing backward or stuck.
 * Passing a message threshold sets a warning; passing a respot threshold, leaving the track's
 * height band, or a manual request triggers RespotPlayer. The last point where the car was
 * upright, on track and facing forward is kept as the anchor for the respot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Shared.Graphics;
using Shared.Input;

using InputManager = Shared.Input.InputManager;

namespace TrackLogic
{
	public class RespotManager
	{
		/// <summary>
		/// Distance, in track units, passed to MoveBackwardInTrack when a respot point is chosen.
		/// </summary>
		public const float PenaltyDistanceBackInRespot = 25.0f;

		// if the car moves faster than this it is not considered stuck
		// (otherwise we may respot a player that is not yet stuck)
		public const float MinVelocityToConsiderNotStuck = 3.0f;

		// we will try to not respot a player in such a position that it could hit other players directly!
		public const float SafetyDistanceToOtherPlayers = 4.0f;

		/// <summary>
		/// Each respot time is larger than its matching message time below, so the warning shows
		/// before the car is moved.
		/// </summary>
		public const float TimeFacingWrongDirectionToRespot = 4.0f;
		public const float TimeUpsideDownToRespot = 1.25f;
		public const float TimeOffTrackToRespot = 5.0f;
		public const float TimeStuckToRespot = 2.0f;

		public const float TimeFacingWrongDirectionToShowMessage = 3.0f;
		public const float TimeUpsideDownToShowMessage = 1.0f;
		public const float TimeOffTrackToShowMessage = 4.0f;
		public const float TimeStuckToShowMessage = 1.0f;

		private Track track;
		private RespotManagerInput input;
		private RespotManagerOutput output;
		/// <summary>
		/// One entry per player, indexed like input.playerInput and output.playerOutput; it keeps
		/// timers and positions from one Update to the next.
		/// </summary>
		private RespotPlayerState[] playerStates;
		private InputManager inputManager;

		#region Multiple players
		public RespotManagerInput Input
		{
			get
			{
				return input;
			}

			set
			{
				input = value;
			}
		}

		public RespotManagerOutput Output
		{
			get
			{
				return output;
			}
		}
		#endregion

		#region Debug and testing code
		public bool ShowDebugInfo { get; set; }
		#endregion

		#region Constructor/destructor and initialization code
		/// <summary>
		/// Player count comes from the race setup and sizes the input, output and state arrays.
		/// Each car's first anchor is its start-grid slot with a null link, so a respot before any
		/// valid frame takes the position-only branch of RespotPlayer.
		/// </summary>
		public RespotManager( Track track, MiniRaceSetupInfo.RaceSetupInfo setupInfo )
		{
			this.track = track;
			inputManager = setupInfo.InputManager;

			int numCars = setupInfo.NumberOfPlayers;
			input = new RespotManagerInput( numCars );
			output = new RespotManagerOutput( numCars );

			StartGrid startGrid = track.TrackLogic.StartGrid;

			playerStates = new RespotPlayerState[numCars];
			for( int i = 0; i < numCars; ++i )
			{
				playerStates[i].lastValidPoint  = new VehiclePosition( startGrid.GetInitialPosition( i ).Translation, null );
				playerStates[i].timeFacingWrongWay = 0.0f;
				playerStates[i].timeUpsideDown = 0.0f;
				playerStates[i].timeOffTrack = 0.0f;
				playerStates[i].forceManualRespot = false;
			}

			RegisterCallbacks();
		}

		/// <summary>
		/// Unhooks the key handler before dropping references, so a later key release does not
		/// reach a released manager.
		/// </summary>
		public void Release()
		{
			UnregisterCallbacks();

			track = null;
			input = null;
			output = null;

			playerStates = null;

			inputManager = null;
		}
		#endregion

		#region Callbacks
		public void RegisterCallbacks()
		{
			if( inputManager != null )
			{
				inputManager.KeyReleasedEvent += OnKeyReleased;
			}
		}

		public void UnregisterCallbacks()
		{
			if( inputManager != null )
			{
				inputManager.KeyReleasedEvent -= OnKeyReleased;
			}
		}
		#endregion
		#region General Update() code
		/// <summary>
		/// Output is cleared first so flags from the last frame do not carry over. Cars are then
		/// handled in index order; this matters because IsTooCloseToOtherPlayers reads lastPos,
		/// which lower-index cars have already updated this frame.
		/// </summary>
		public void Update()
		{
			output.Reset();

			for( int i = 0, l = input.playerInput.Length; i < l; ++i )
			{
				PlayerUpdate( i, input.deltaTime, input.playerInput[i], ref output.playerOutput[i] );
			}
		}

		public void DebugRender( DrawHelper drawer )
		{
			if( !ShowDebugInfo )
			{
				return;
			}

			int playerIndex = 0;
			foreach( RespotPlayerState state in playerStates )
			{
				Color color = Color.White;
				// Red marks a car that is being respotted or has a running timer for upside down,
				// facing backward or off track.
				if( output.playerOutput[playerIndex].mustRespot || state.timeUpsideDown > 0.0f || state.timeFacingWrongWay > 0.0f ||
					state.timeOffTrack > 0.0f )
				{
					color = Color.Red;
				}

				string text = string.Format( "Player {0}. Time upside-down: {1:0.###}. Time facing backwards: {2:0.###}. Time off the track: {3:0.###}. Time stuck: {4:0.###}",
											 playerIndex, state.timeUpsideDown, state.timeFacingWrongWay, state.timeOffTrack, state.timeStuck );
				drawer.DrawTextLine( text, color );
				drawer.DrawPoint( state.lastValidPoint.position, 0.5f, Color.Purple );
				if( state.lastValidPoint.link != null )
				{
					drawer.DrawArrow( state.lastValidPoint.position, state.lastValidPoint.position + 5.0f * state.lastValidPoint.link.Orientation.Right,
									  Color.PowderBlue, 0.2f );
				}

				++playerIndex;
			}
		}

		/// <summary>
		/// Advances each timer by deltaTime while its condition holds and zeroes it as soon as the
		/// condition clears. The timers then pick the message and whether to respot.
		/// </summary>
		private void PlayerUpdate( int playerIndex, float deltaTime, RespotPlayerInput input, ref RespotPlayerOutput output )
		{
			output.mustRespot = false;

			RespotManagerGlobalInfo glbInfo = RespotManagerGlobalInfo.Instance;
			RespotManagerTrackInfo trackInfo = track.TrackLogic.RespotInfo;

			bool upsideDown;
			// A negative dot product means the car's up axis points more than 90 degrees away from
			// world up.
			float upDot = Vector3.Dot( input.orientation.Up, Vector3.Up );
			if( upDot < 0 )
			{
				upsideDown = true;
				playerStates[playerIndex].timeUpsideDown += deltaTime;
			}
			else
			{
				upsideDown = false;
				playerStates[playerIndex].timeUpsideDown = 0.0f;
			}

			// The small 0.01 margin lets a car just past a link edge still count as on track; a
			// missing link always counts as off track.
			bool offTrack = input.trackPos.Link == null || input.trackPos.U < -0.01f || input.trackPos.U > 1.01f || input.trackPos.V < -0.01f ||
							input.trackPos.V > 1.01f;
			if( !offTrack )
			{
				playerStates[playerIndex].timeOffTrack = 0.0f;
			}
			else
			{
				playerStates[playerIndex].timeOffTrack += deltaTime;
			}

			if( IsPlayerStuck( playerStates[playerIndex], input, deltaTime ) )
			{
				playerStates[playerIndex].timeStuck += deltaTime;
			}
			else
			{
				playerStates[playerIndex].timeStuck = 0.0f;
			}
			// lastPos must be stored after IsPlayerStuck, which compares against the previous
			// frame's position.
			playerStates[playerIndex].lastPos = input.pos;

			bool facingWrongWay;
			// With no link (which counts as off track above) there is no track direction, so the
			// car does not count as facing the wrong way.
			Vector3 trackRight = input.trackPos.Link != null ? input.trackPos.Link.Orientation.Right : input.orientation.Right;
			Vector3 controlledVehicleRight = input.orientation.Right;
			// A negative dot product between the track's right axis and the car's right axis means
			// the car is turned more than 90 degrees away from the track direction.
			float dot = Vector3.Dot( trackRight, controlledVehicleRight );
			if( dot >= 0.0f )
			{
				facingWrongWay = false;
				playerStates[playerIndex].timeFacingWrongWay = 0.0f;
			}
			else
			{
				facingWrongWay = true;
				playerStates[playerIndex].timeFacingWrongWay += deltaTime;
			}

			// Update last valid point
			if( !upsideDown && !offTrack && !facingWrongWay )
			{
				playerStates[playerIndex].lastValidPoint.position = input.trackPos.Pos;
				playerStates[playerIndex].lastValidPoint.link = input.trackPos.Link;
			}

			// The checks are made in a fixed order and each one overwrites the last. If several
			// apply, the upside-down message wins, then stuck, then off track, then wrong way.
			if( playerStates[playerIndex].timeFacingWrongWay > TimeFacingWrongDirectionToShowMessage )
			{
				output.respotMessage = "You're facing the wrong direction! You'll be respotted soon";
			}
			if( playerStates[playerIndex].timeOffTrack > TimeOffTrackToShowMessage )
			{
				output.respotMessage = "You're off the track! You'll be respotted soon";
			}
			if( playerStates[playerIndex].timeStuck > TimeStuckToShowMessage )
			{
				output.respotMessage = "You're stuck! You'll be respotted soon";
			}
			if( playerStates[playerIndex].timeUpsideDown > TimeUpsideDownToShowMessage )
			{
				output.respotMessage = "You're upside down! You'll be respotted soon";
			}

			output.showRespotMessage = playerStates[playerIndex].timeFacingWrongWay > TimeFacingWrongDirectionToShowMessage ||
									   playerStates[playerIndex].timeUpsideDown > TimeUpsideDownToShowMessage ||
									   playerStates[playerIndex].timeOffTrack > TimeOffTrackToShowMessage || 
									   playerStates[playerIndex].timeStuck > TimeStuckToShowMessage;


			// Leaving the track's MinLevelHeight–MaxLevelHeight band forces a respot at once, with
			// no timer and no warning.
			output.mustRespot = input.pos.Y < trackInfo.MinLevelHeight || input.pos.Y > trackInfo.MaxLevelHeight;
			output.mustRespot = 
				output.mustRespot ||
				playerStates[playerIndex].timeFacingWrongWay > TimeFacingWrongDirectionToRespot ||
				playerStates[playerIndex].timeUpsideDown > TimeUpsideDownToRespot ||
				playerStates[playerIndex].timeOffTrack > TimeOffTrackToRespot ||
				playerStates[playerIndex].timeStuck > TimeStuckToRespot;

			output.mustRespot = output.mustRespot || playerStates[playerIndex].forceManualRespot;

			if( output.mustRespot )
			{
				RespotPlayer( playerIndex, input, ref output );
			}

			// A manual request lasts for one Update only, whether or not it led to a respot.
			playerStates[playerIndex].forceManualRespot = false;
		}

		/// <summary>
		/// Returns true when the car moved less than MinVelocityToConsiderNotStuck times dt since
		/// the last frame. Example: at dt = 1/60 the threshold is 0.05 units, compared squared as
		/// 0.0025. A car with zero throttle is not counted as stuck until its stuck timer has
		/// already reached TimeStuckToShowMessage.
		/// </summary>
		private bool IsPlayerStuck( RespotPlayerState player, RespotPlayerInput input, float dt )
		{
			// A player that is not pushing the accelerator pedal is only considered stuck once it has been stuck for a while
			if( input.throttle == 0 && player.timeStuck < TimeStuckToShowMessage )
			{
				return false;
			}

			// If the player is still at almost the same position, consider it stuck
			float threshold = dt * MinVelocityToConsiderNotStuck;
			float sqThreshold = threshold * threshold;
			float sqDistance = ( input.pos - player.lastPos ).LengthSquared();
			if( sqDistance < sqThreshold )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds output.respotPos from the last valid point. With a link, the matrix takes that
		/// link's orientation and a track position; with no link, it is a bare translation with no
		/// rotation.
		/// </summary>
		private void RespotPlayer( int playerIndex, RespotPlayerInput input, ref RespotPlayerOutput output )
		{
			// if there is no last valid point you're completely screwed (but this will probably never happen)!	
			if( playerStates[playerIndex].lastValidPoint.link != null )
			{
				TrackPoint respotPt;
				respotPt = new TrackPoint( track.TrackLogic, playerStates[playerIndex].lastValidPoint.position );
				// If the stored position now maps to a different link, the point is rebuilt on the
				// stored link at U 0.5, V 0.1 so the respot stays on the link where the car was
				// last fine.
				if( respotPt.Link != playerStates[playerIndex].lastValidPoint.link )
				{
					respotPt = new TrackPoint( playerStates[playerIndex].lastValidPoint.link, 0.5f, 0.1f );
				}
				else
				{
					respotPt.U = 0.5f;
				}

				// Shifts the respot point along the track by the 25-unit penalty before other cars
				// are checked.
				respotPt.MoveBackwardInTrack( track.TrackLogic, -PenaltyDistanceBackInRespot, false );

				AvoidOtherPlayers( respotPt, playerIndex );

				output.respotPos = respotPt.Link.Orientation;
				output.respotPos.Translation = track.GetPosOnTrack( respotPt.Pos );
			}
			else
			{
				Vector3 pos = track.GetPosOnTrack( playerStates[playerIndex].lastValidPoint.position );
				output.respotPos = Matrix.CreateTranslation( pos );
			}

			// Clearing these timers stops the same conditions from triggering another respot on
			// the very next frame.
			playerStates[playerIndex].timeFacingWrongWay = 0.0f;
			playerStates[playerIndex].timeUpsideDown = 0.0f;
			playerStates[playerIndex].timeOffTrack = 0.0f;
		}

		private void AvoidOtherPlayers( TrackPoint respotPt, int playerIndex )
		{
			AvoidOtherPlayers( respotPt, playerIndex, 0 );
		}

		/// <summary>
		/// Tries U = 0.2 and then U = 0.8 at the same track distance. If both are within
		/// SafetyDistanceToOtherPlayers of another car, it resets U to 0.5, moves 8 units along the
		/// track and retries. The depth limit of 10 allows at most ten such moves (80 units); after
		/// that the last point is kept even if it is too close.
		/// </summary>
		private void AvoidOtherPlayers( TrackPoint respotPt, int playerIndex, int depth )
		{
			if( depth == 10 )
			{
				return;
			}

			Vector3 pos = respotPt.Pos;
			bool tooClose = IsTooCloseToOtherPlayers( pos, playerIndex );
			if( tooClose )
			{
				respotPt.U = 0.2f;
				pos = respotPt.Pos;
				tooClose = IsTooCloseToOtherPlayers( pos, playerIndex );

				if( tooClose )
				{
					respotPt.U = 0.8f;
					pos = respotPt.Pos;
					tooClose = IsTooCloseToOtherPlayers( pos, playerIndex );
				}
			}

			if( tooClose )
			{
				respotPt.U = 0.5f;
				respotPt.MoveBackwardInTrack( track.TrackLogic, -8.0f );
				AvoidOtherPlayers( respotPt, playerIndex, depth + 1 );
			}
		}

		/// <summary>
		/// Compares squared distances to the other cars' lastPos, so the 4-unit safety distance is
		/// checked as 16. The car being respotted is skipped.
		/// </summary>
		private bool IsTooCloseToOtherPlayers( Vector3 pos, int playerIndex )
		{
			for( int i = 0, l = playerStates.Length; i < l; ++i )
			{
				if( i == playerIndex )
				{
					continue;
				}

				float sqDist = Vector3.DistanceSquared( pos, playerStates[i].lastPos );
				if( sqDist < SafetyDistanceToOtherPlayers * SafetyDistanceToOtherPlayers )
				{
					return true;
				}
			}

			return false;
		}
		#endregion
		#region Event handlers

		public void OnKeyReleased( object sender, KeyEventArgs args )
		{
			// Only an unmodified Delete key counts, and it always requests a respot for player 0.
			// The flag is acted on during the next Update.
			if( args.key == Keys.Delete && !args.altPressed && !args.controlPressed && !args.shiftPressed )
			{
				playerStates[0].forceManualRespot = true;
			}
		}

		public void OnYButtonReleased( object sender, GamePadEventArgs args )
		{
			int playerIndexInt = 0;
			// Maps the four gamepad slots to state indices 0–3; any other value falls back to
			// index 0.
			switch ((PlayerIndex)args.playerIndex)
			{
				case PlayerIndex.One:
				{
					playerIndexInt = 0;
					break;
				}
				case PlayerIndex.Two:
				{
					playerIndexInt = 1;
					break;
				}
				case PlayerIndex.Three:
				{
					playerIndexInt = 2;
					break;
				}
				case PlayerIndex.Four:
				{
					playerIndexInt = 3;
					break;
				}
			}
			playerStates[playerIndexInt].forceManualRespot = true;
		}
		#endregion
	}
}
