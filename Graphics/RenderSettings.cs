/*
 * Groups the tunable rendering options and their defaults: toon shading bands, contour edges, a
 * sharpening kernel, the light, and a debug overlay showing a partial picture. The constructor
 * runs after the field initializers, so its cartoon intensities (1.0, 0.65 and 0.3) replace the
 * field defaults.
 */
using Microsoft.Xna.Framework;

namespace Graphics
{
    public class RenderSettings
    {
        private float[] cartoonThresholds = new float[] { 0.8f, 0.4f };
        private float[] cartoonIntensities = new float[] { 1.2f, 0.8f, 0.4f };

        #region Properties

        public bool EnableToonShading { get; set; }
        public bool RenderContours { get; set; }
        public float EdgeWidth { get; set; }
        public float EdgeIntensity { get; set; }


        public bool EnableSharpenEffect { get; set; }
        public float SharpenRadius { get; set; }
        public float SharpenIntensity { get; set; }
        /// <summary>
        /// The default 3x3 kernel has a center of 8 and eight neighbors of -1, so it sums to zero
        /// and gives zero over flat regions.
        /// </summary>
        public float[] SharpenConvolutionMatrix { get; set; }

        /// <summary>
        /// The default is not normalized; (-1,-2,-1) has a length of the square root of 6, about
        /// 2.45.
        /// </summary>
        public Vector3 LightDirection { get; set; }
        public Vector3 LightColor { get; set; }
        /// <summary>
        /// Two thresholds split the shading into three bands, which is why CartoonIntensities has
        /// one more entry than this array.
        /// </summary>
        public float[] CartoonThresholds { get { return this.cartoonThresholds; } set { this.cartoonThresholds = value; } }
        public float[] CartoonIntensities { get { return this.cartoonIntensities; } set { this.cartoonIntensities = value; } }

        public bool RenderPartialPicture { get; set; }
        public DebugRenderStates PartialPictureToRender { get; set; }
        public Rectangle PartialPictureRect { get; set; }
        public float PartialPictureAlpha { get; set; }

        #endregion

        public RenderSettings()
        {
            this.EnableToonShading = true;
            this.RenderContours = true;
            this.EdgeWidth = 1.0f;
            this.EdgeIntensity = 1.0f;

            this.EnableSharpenEffect = true;
            this.SharpenRadius = 1.0f;
            this.SharpenIntensity = 0.4f;
            this.SharpenConvolutionMatrix = new float[] { 
               -1, -1, -1,
               -1,  8, -1,
               -1, -1, -1 
            };

            this.LightDirection = new Vector3(-1.0f, -2f, -1.0f);
            this.LightColor = new Vector3(1.0f, 1.0f, 1.0f);
            this.cartoonThresholds = new float[] { 0.8f, 0.4f };
            this.cartoonIntensities = new float[] { 1.0f, 0.65f, 0.3f };

            this.RenderPartialPicture = false;
            this.PartialPictureToRender = DebugRenderStates.None;
            // The debug overlay is a 320 by 180 rectangle whose top-left corner sits at (30,30).
            this.PartialPictureRect = new Rectangle(30, 30, 320, 180);
            this.PartialPictureAlpha = 1;    //  This effect doesn't look good so let's make the picture fully opaque
        }


    }
}
