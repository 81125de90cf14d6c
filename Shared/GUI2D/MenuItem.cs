using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.GUI2D
{
    /// <summary>
    /// One text entry of a menu. When its focus changes it blends, over TransitionTime seconds,
    /// from its current colour and scale to the highlight look (focused) or the normal look.
    /// </summary>
    public class MenuItem
    {
        private const float TransitionTime = 0.25f;
        private const float DisabledAlpha = 0.4f;

        private SpriteFont font;
        private Color normalColor;
        private Color highlightColor;
        private float highlightScale;
        private bool focused;
        private Color startColor;
        private float startScale = 1.0f;

        public MenuItem(string text, SpriteFont font, Color normalColor, Color highlightColor, float highlightScale)
        {
            Text = text;
            this.font = font;
            this.normalColor = normalColor;
            this.highlightColor = highlightColor;
            this.highlightScale = highlightScale;
            Size = font.MeasureString(text);
            Color = normalColor;
            startColor = normalColor;
            Scale = 1.0f;
            Enabled = true;
        }

        public string Text { get; private set; }
        public Vector2 Size { get; private set; }
        /// <summary>
        /// The centre of the text relative to the menu's origin.
        /// </summary>
        public Vector2 Center { get; set; }
        public bool Enabled { get; set; }
        public Color Color { get; set; }
        public float Scale { get; private set; }
        /// <summary>
        /// Seconds since the focus last changed; TransitionTime or more means the blend is over.
        /// </summary>
        public float TimeInNewState { get; set; }

        public bool Focused
        {
            get { return focused; }
            set
            {
                if (focused != value)
                {
                    focused = value;
                    startColor = Color;
                    startScale = Scale;
                    TimeInNewState = 0.0f;
                }
            }
        }

        public void Update(float elapsedInSecs)
        {
            TimeInNewState += elapsedInSecs;
            float t = Math.Min(TimeInNewState / TransitionTime, 1.0f);
            Color = Color.Lerp(startColor, focused ? highlightColor : normalColor, t);
            Scale = MathHelper.Lerp(startScale, focused ? highlightScale : 1.0f, t);
        }

        /// <summary>
        /// Draws the text centred on origin + Center, scaled about its centre; disabled items are
        /// drawn faded.
        /// </summary>
        public void Render(SpriteBatch spriteBatch, Vector2 origin)
        {
            Color color = Enabled ? Color : Color * DisabledAlpha;
            spriteBatch.DrawString(font, Text, origin + Center, color, 0.0f, Size * 0.5f, Scale, SpriteEffects.None, 0.0f);
        }
    }
}
