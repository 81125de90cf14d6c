using Microsoft.Xna.Framework;
using Shared.Utils;

namespace Shared.Graphics
{
    /// <summary>
    /// Which timings the profiler overlay shows.
    /// </summary>
    public enum ProfilerMetrics
    {
        LastFrame,
    }

    /// <summary>
    /// Where the profiler overlay sits and what it shows; edited live and nudged with the pad.
    /// </summary>
    public class ProfilerRendererParameters
    {
        public ProfilerMetrics Metrics { get; set; }

        /// <summary>
        /// Position of the overlay's top left corner in HUD coordinates (viewport heights).
        /// </summary>
        public float XOffset { get; set; }
        public float YOffset { get; set; }

        public ProfilerRendererParameters()
        {
            Metrics = ProfilerMetrics.LastFrame;
            XOffset = 0.1f;
            YOffset = 0.1f;
        }
    }

    /// <summary>
    /// Draws the profiler's items as text, one line each, indented by depth.
    /// </summary>
    public class ProfilerRenderer
    {
        private ProfilerRendererParameters parameters = new ProfilerRendererParameters();

        public ProfilerRendererParameters Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Each line reads: time last frame (times called : time per call) name (memory allocated).
        /// </summary>
        public void Render(DrawHelper drawer)
        {
            Vector2 pos = drawer.ConvertToScreenSpaceStretched(new Vector2(parameters.XOffset, parameters.YOffset));
            foreach (ProfilerItem item in Profiler.Instance.Items)
            {
                string text = string.Format("{0}{1:0.000} ({2}:{3:0.000}) {4} ({5})",
                    new string(' ', 2 * item.DepthLevel),
                    item.LastTickTime,
                    item.TimesCalledLastTick,
                    item.LastTickTimeSingleCall,
                    item.Name,
                    item.LastMemoryAllocated);
                drawer.DrawShadowText(new PosText2DDesc(pos, text));
                pos.Y += drawer.TextLineHeight;
            }
        }
    }
}
