using Microsoft.Xna.Framework;

namespace Shared.Graphics
{
    /// <summary>
    /// A line of text at a position in pixels; white unless a colour is given.
    /// </summary>
    public struct PosText2DDesc
    {
        public Vector2 Pos;
        public string Text;
        public Color Color;

        public PosText2DDesc(Vector2 pos, string text)
            : this(pos, text, Color.White)
        {
        }

        public PosText2DDesc(Vector2 pos, string text, Color color)
        {
            Pos = pos;
            Text = text;
            Color = color;
        }
    }
}
