/*
 * Defines a graphics configuration value and six named presets, from a fullscreen setup down to a
 * small windowed one. Each preset fixes the window size, the back buffer size, the shadow quality
 * and whether the shadow map is blurred. Because this is a struct, assigning a preset to a
 * variable copies it, and edits to that copy leave the preset itself unchanged.
 */
namespace MiniRaceSetupInfo
{
    public struct GraphicsSetUp
    {
        public bool fullscreen;
        public int screenWidth;
        public int screenHeight;
        public int backBufferWidth;
        public int backBufferHeight;
        public ShadowsQuality shadowsQuality;
        public bool blurShadowMap;

        public enum ShadowsQuality
        {
            High,
            Medium,
            Low,
        }

        public static GraphicsSetUp XboxQualitySetUp = new GraphicsSetUp()
        {
            fullscreen = true,
            screenWidth = GameConstants.NativeGameWidth,
            screenHeight = GameConstants.NativeGameHeight,
            backBufferWidth = GameConstants.NativeGameWidth,
            backBufferHeight = GameConstants.NativeGameHeight,
            shadowsQuality = ShadowsQuality.High,
            blurShadowMap = false,
        };
        /// <summary>
        /// Holds the same values as HighQualitySetUp: windowed at the native 1280x720 with a
        /// full-size back buffer, high shadows and a blurred shadow map.
        /// </summary>
        public static GraphicsSetUp VeryHighQualitySetUp = new GraphicsSetUp()
        {
            fullscreen = false,
            screenWidth = GameConstants.NativeGameWidth,
            screenHeight = GameConstants.NativeGameHeight,
            backBufferWidth = GameConstants.NativeGameWidth,
            backBufferHeight = GameConstants.NativeGameHeight,
            shadowsQuality = ShadowsQuality.High,
            blurShadowMap = true,
        };

        public static GraphicsSetUp HighQualitySetUp = new GraphicsSetUp()
        {
            fullscreen = false,
            screenWidth = GameConstants.NativeGameWidth,
            screenHeight = GameConstants.NativeGameHeight,
            backBufferWidth = GameConstants.NativeGameWidth,
            backBufferHeight = GameConstants.NativeGameHeight,
            shadowsQuality = ShadowsQuality.High,
            blurShadowMap = true,
        };

        /// <summary>
        /// The lower presets shrink only the back buffer while the window stays at native size, and
        /// each back buffer keeps the 16:9 shape of 1280x720: 1024x576 is 0.8 of it and 960x540 is
        /// 0.75.
        /// </summary>
        public static GraphicsSetUp MediumQualitySetUp = new GraphicsSetUp()
        {
            fullscreen = false,
            screenWidth = GameConstants.NativeGameWidth,
            screenHeight = GameConstants.NativeGameHeight,
            backBufferWidth = 1024,
            backBufferHeight = 576,
            shadowsQuality = ShadowsQuality.Medium,
            blurShadowMap = false
        };

        public static GraphicsSetUp LowQualitySetUp = new GraphicsSetUp()
        {
            fullscreen = false,
            screenWidth = GameConstants.NativeGameWidth,
            screenHeight = GameConstants.NativeGameHeight,
            backBufferWidth = 960,
            backBufferHeight = 540,
            shadowsQuality = ShadowsQuality.Low,
            blurShadowMap = false
        };

		/// <summary>
		/// This is the only preset with a smaller window, 960x540, and its back buffer of 640x360
		/// is half the native size in each direction.
		/// </summary>
		public static GraphicsSetUp VeryLowQualitySetUp = new GraphicsSetUp()
		{
			fullscreen = false,
			screenWidth = 960,
			screenHeight = 540,
			backBufferWidth = 640,
			backBufferHeight = 360,
			shadowsQuality = ShadowsQuality.Low,
			blurShadowMap = false
		};
    }
}
