/*
 * Draws a single text label whose font is loaded by asset name in LoadResources. At each draw its
 * top-left corner is found from Pos, the measured size of the text, and the anchor location.
 * ShadowTextLabel reuses the protected font, location and TextTopLeft.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.GUI2D
{
    /// <summary>
    /// A line of text at a normalized position, anchored by its GUILocation. A hidden or disabled
    /// label is not drawn.
    /// </summary>
    public class TextLabel : BasicControl
    {
        /// <summary>
        /// Only the asset name is kept at construction; font stays null until LoadResources runs.
        /// </summary>
        private string fontAsset;
        protected SpriteFont font;
        protected GUILocation location;

        public TextLabel(Screen screen, string fontAsset, string text, Color color, Vector2 pos, GUILocation location = GUILocation.TopLeft)
            : base(screen)
        {
            this.fontAsset = fontAsset;
            Text = text;
            Color = color;
            Pos = pos;
            this.location = location;
        }

        public string Text { get; set; }
        public Color Color { get; set; }
        public Vector2 Pos { get; set; }

        public override void LoadResources()
        {
            font = screen.ContentManager.Load<SpriteFont>(fontAsset);
        }

        public override void Render(float elapsedInSecs)
        {
            if (!visible || !enabled)
                return;

            screen.SpriteBatch.DrawString(font, Text, TextTopLeft(), Color);
        }

        protected Vector2 TextTopLeft()
        {
            // The text is measured on every call, so a new Text value is placed correctly by its
            // anchor on the next draw.
            return TopLeftOf(ToPixels(Pos), font.MeasureString(Text), location);
        }
    }
}
