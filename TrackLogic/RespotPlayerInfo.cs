/*
 * Three plain data structs for per-player respotting: an input (track point, position,
 * orientation, throttle, brake), an output (respot flag, target matrix, message), and a state that
 * carries the last position, last valid point and per-condition timers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using JigLibX.Geometry;

using MiniRaceSetupInfo;





using Shared.Graphics;
using Shared.Utils;
using System.Xml.Serialization;

namespace TrackLogic
{
	#region RespotInfo Structs
	public struct RespotPlayerInput
	{
		public TrackPoint trackPos;
		public Vector3 pos;
		public Matrix orientation;
		public float throttle;
		public float brake;
	}

	public struct RespotPlayerOutput
	{
		public bool mustRespot;
		public Matrix respotPos;
		public bool showRespotMessage;
		public string respotMessage;
	}

	public struct RespotPlayerState
	{
		public Vector3 lastPos;
		public VehiclePosition lastValidPoint;
		public float timeFacingWrongWay;
		public float timeUpsideDown;
		public float timeOffTrack;
		public float timeStuck;
		public bool forceManualRespot;
	}
	#endregion
}
