using Microsoft.Xna.Framework;

namespace Shared.GUI2D
{
    /// <summary>
    /// A TextLabel drawn over a copy of itself in the shadow colour, shadowOffset pixels down and
    /// to the right.
    /// </summary>
    public class ShadowTextLabel : TextLabel
    {
        private Color shadowColor;
        private int shadowOffset;

        public ShadowTextLabel(Screen screen, string fontAsset, string text, Color textColor, Color shadowColor, int shadowOffset, Vector2 pos, GUILocation location = GUILocation.TopLeft)
            : base(screen, fontAsset, text, textColor, pos, location)
        {
            this.shadowColor = shadowColor;
            this.shadowOffset = shadowOffset;
        }

        public override void Render(float elapsedInSecs)
        {
            if (!visible || !enabled)
                return;

            Vector2 pos = TextTopLeft();
            screen.SpriteBatch.DrawString(font, Text, pos + new Vector2(shadowOffset, shadowOffset), shadowColor);
            screen.SpriteBatch.DrawString(font, Text, pos, Color);
        }
    }
}
