using Microsoft.Xna.Framework.Graphics;
using Shared.Input;

namespace MiniRaceSetupInfo
{
	/// <summary>
	/// The race setup information defines an event (either a single race or a tournament).
	/// It may also can contain the LoopTracks class, for arcade event.
	/// </summary>
	public class RaceSetupInfo
	{
        /// <summary>
        /// These defaults give a single lap at mid skill and no arcade track loop. PlayerInfos has
        /// no default, so it must be set before NumberOfPlayers is read.
        /// </summary>
        public RaceSetupInfo()
		{
			LoopingTracks = null;
			TotalLaps = 1;
			InitialSkill = 0.5f;
		}

		public GraphicsSetUp GraphicsQualitySetup { get; set; }
		public GraphicsDevice Graphics { get; set; }
		public UserProfile UserProfile { get; set; }
		public Shared.Graphics.DrawHelper Drawer { get; set; }
		public InputManager InputManager { get; set; }
		public EventType EventType { get; set; }
		public string TrackFilename { get; set; }
		public ClassLimitation ClassLimitation { get; set; }
		public PlayerDesc[] PlayerInfos { get; set; }
		public int NumberOfPlayers { get { return PlayerInfos.Length; } }
		public AIDifficulty AIDifficulty { get; set; }
		public float InitialSkill { get; set; }
		public int TotalLaps { get; set; }
		public string EnvironmentCubeTextureFilename { get; set; }
		public LoopTracks LoopingTracks { get; set; }
	}
}
