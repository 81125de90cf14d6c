using Microsoft.Xna.Framework;
using Shared.Utils;

namespace Shared.Graphics
{
    /// <summary>
    /// Debug HUD widgets drawn through a DrawHelper; positions and sizes are HUD coordinates.
    /// </summary>
    public static class DebugHudGUIHelper
    {
        /// <summary>
        /// A bar filled from the bottom by value (clamped to 0..1), with the text under it.
        /// </summary>
        public static void DrawVerticalBarWithText(DrawHelper drawer, Vector2 pos, Vector2 size, float value, Color background, Color fill, string text)
        {
            value = MathHelper.Clamp(value, 0.0f, 1.0f);
            float filledHeight = value * size.Y;

            drawer.Fill2DRectangle(pos, size, background);
            drawer.Fill2DRectangle(pos + new Vector2(0.0f, size.Y - filledHeight), new Vector2(size.X, filledHeight), fill);

            Vector2 textPos = drawer.ConvertToScreenSpaceStretched(pos + new Vector2(0.0f, size.Y));
            drawer.DrawShadowText(new PosText2DDesc(textPos, text));
        }

        /// <summary>
        /// Plots the curve's points over MinX..MaxX by MinY..MaxY in a box of the given size, with
        /// its axes and a vertical mark at currentX.
        /// </summary>
        public static void DrawGraph(DrawHelper drawer, Vector2 pos, Vector2 size, IPointsCurve curve, float currentX)
        {
            Vector2 bottomLeft = pos + new Vector2(0.0f, size.Y);
            drawer.DrawLine(bottomLeft, pos, Color.White);
            drawer.DrawLine(bottomLeft, bottomLeft + new Vector2(size.X, 0.0f), Color.White);

            for (int i = 1; i < curve.NumPoints; ++i)
            {
                drawer.DrawLine(ToGraph(pos, size, curve, curve.GetPoint(i - 1)), ToGraph(pos, size, curve, curve.GetPoint(i)), Color.Yellow);
            }

            float x = ToGraph(pos, size, curve, new Vector2(currentX, curve.MinY)).X;
            drawer.DrawLine(new Vector2(x, pos.Y + size.Y), new Vector2(x, pos.Y), Color.Red);
        }

        private static Vector2 ToGraph(Vector2 pos, Vector2 size, IPointsCurve curve, Vector2 point)
        {
            float fx = (point.X - curve.MinX) / (curve.MaxX - curve.MinX);
            float fy = (point.Y - curve.MinY) / (curve.MaxY - curve.MinY);
            return new Vector2(pos.X + fx * size.X, pos.Y + (1.0f - fy) * size.Y);
        }
    }
}
