namespace MiniRaceSetupInfo
{
    /// <summary>
    /// The final render target is created at this size and then scaled to the back buffer.
    /// </summary>
    public class GameConstants
    {
        // Game will always run in HD resolution
        public const int NativeGameWidth = 1280;
        public const int NativeGameHeight = 720;
    }
}
