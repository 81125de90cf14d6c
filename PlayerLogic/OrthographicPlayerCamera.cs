using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Shared.Graphics;
using Shared.Utils;

namespace PlayerLogic
{
    /// <summary>
    /// Crash effect settings with editor descriptions; the constructor sets the defaults.
    /// </summary>
    public class PlayerCameraConfig
    {
		/// <summary>
		/// Maximum intensity the crash effect can have
		/// </summary>
		[Description("Maximum intensity the crash effect can have")]
		[Category("Crash Effect")]
        public float MaxCrashEffectIntensity { get; set; }
		/// <summary>
		/// The maximum time the effect will stay with full intensity
		/// </summary>
		[Category("Crash Effect")]
		[Description("The maximum time the effect will stay with full intensity")]
        public float MaxCrashEffectFullIntensityTime { get; set; }
		/// <summary>
		/// The maximum fade off time for the effect
		/// </summary>
		[Category("Crash Effect")]
		[Description("The maximum fade off time for the effect")]
        public float MaxCrashEffectFadeOffTime { get; set; }

        public PlayerCameraConfig()
        {
            MaxCrashEffectIntensity = 0.5f;
            MaxCrashEffectFullIntensityTime = 0.1f;
            MaxCrashEffectFadeOffTime = 0.25f;                        
        }

    }
    
    /// <summary>
    /// An orthographic player camera that looks down on the followed player.
    /// </summary>
    public class OrthographicPlayerCamera : OrthographicCamera
    {
        #region Properties

        public Player Player
        {
            get { return player; }
            set { player = value; }
        }

        #endregion Properties

        #region Private members

        Player player;

        #endregion Private members

        #region Public methods

        public OrthographicPlayerCamera(Player player, float aspectRatio)
        {
            this.player = player;

            // the camera looks down, so orient up on the z axis. 
            Up = new Vector3(0.0f, 0.0f, 1.0f);

            Direction = new Vector3(0.0f, -1.0f, 0.0f);

            if (player != null)
            {
                // The view is 48 units tall, and the width is scaled by the aspect ratio.
                SetCamera(player.Position, aspectRatio * 48f, 48f);
            }
            else
            {
                SetCamera(Vector3.Zero, aspectRatio * 48f, 48f);
            }
        }

        /// <summary>
        /// Drops the followed player; Update then leaves the camera where it is.
        /// </summary>
        public void Release()
        {
            player = null;
        }

        public void Update()
        {
            if (player == null)
                return;

            // Only the centre follows the player; the camera does not rotate with the car.
            Center = player.Position;
        }

        #endregion Public methods
    }
}
