using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.GUI2D
{
    /// <summary>
    /// A 1x1 white texture that callers stretch over a rectangle and tint with the colour they draw it with.
    /// </summary>
    public static class PlainColorTexture
    {
        public static Texture2D PlainTexture { get; private set; }

        public static void CreatePlainTexture(GraphicsDevice graphics)
        {
            PlainTexture = new Texture2D(graphics, 1, 1);
            PlainTexture.SetData(new Color[] { Color.White });
        }
    }
}
