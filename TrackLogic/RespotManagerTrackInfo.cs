/*
 * Holds the height band a car must stay inside on one track, loaded from and saved to a file
 * through GenericIO. VehiclePosition pairs a position with the track link it lay on.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using Shared.Utils;

namespace TrackLogic
{
	public class RespotManagerTrackInfo
	{
		public float MinLevelHeight
		{
			get;
			set;
		}

		public float MaxLevelHeight
		{
			get;
			set;
		}

		public RespotManagerTrackInfo()
		{
			MinLevelHeight = -100.0f;
			MaxLevelHeight = 100.0f;
		}

		public static RespotManagerTrackInfo Load( string filename )
		{
			// If GenericIO returns null, a default band from -100 to 100 is used, so callers never
			// get null.
			RespotManagerTrackInfo info = GenericIO<RespotManagerTrackInfo>.Load( filename );
			if( info == null )
			{
				info = new RespotManagerTrackInfo();
			}
			
			return info;
		}

		public static bool Save( RespotManagerTrackInfo info, string filename )
		{
			return GenericIO<RespotManagerTrackInfo>.Save( info, filename );
		}
	}


	/// <summary>
	/// RespotManager treats a null link as having no track orientation and respots the car at the
	/// bare position only.
	/// </summary>
	public struct VehiclePosition
	{
		public Vector3 position;

		/// <summary>
		/// associated link
		/// </summary>
		public TrackLink link;

		public VehiclePosition( Vector3 pos, TrackLink link )
		{
			this.position = pos;
			this.link = link;
		}
	}
}
