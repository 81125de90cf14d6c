/*
 * Holds the game and content root paths; SetGameDirectory rebuilds the content path as the
 * directory plus Content.
 */
namespace MiniRaceSetupInfo
{
	public class GameDirectories
	{
		public static string GameDirectory = "";
        public static string ContentDirectory = "Content\\"; //Avoid Path.Combine for Xbox 360 compatiblity

		public static void SetGameDirectory(string directory)
		{
			GameDirectory = directory;
			ContentDirectory = directory + "\\Content\\";
		}
	}
}
