/*
 * Holds the file names and environment object list that describe one track. IsValid requires only
 * the render and collision model names.
 */
using System.Collections.Generic;

namespace TrackLogic
{
	public class TrackDesc
	{
		public string RenderModelFilename
		{
			get;
			set;
		}

		public string CollisionModelFilename
		{
			get;
			set;
		}

		public string LogicTrackFilename
		{
			get;
			set;
		}

		public List<EnvironmentObjectDesc> EnvironmentObjects
		{
			get;
			set;
		}

		public bool IsValid()
		{
			return RenderModelFilename != null && CollisionModelFilename != null;
		}

		internal void Reset()
		{
			RenderModelFilename = null;
			CollisionModelFilename = null;
			LogicTrackFilename = null;
			// Reset leaves an empty list rather than null, so callers can add objects without
			// checking.
			EnvironmentObjects = new List<EnvironmentObjectDesc>();
		}
	}
}
