/*
 * Loads one texture in LoadResources and, while the label is both visible and enabled, draws it
 * untinted with its anchor point at a window-relative position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.GUI2D
{
    /// <summary>
    /// A texture drawn at its own size at a normalized position, anchored by its GUILocation.
    /// </summary>
    public class Label : BasicControl
    {
        private string textureAsset;
        private Texture2D texture;
        private Vector2 pos;
        private GUILocation location;

        public Label(Screen screen, string textureAsset, Vector2 pos, GUILocation location)
            : base(screen)
        {
            this.textureAsset = textureAsset;
            this.pos = pos;
            this.location = location;
        }

        public override void LoadResources()
        {
            texture = screen.ContentManager.Load<Texture2D>(textureAsset);
        }

        public override void Render(float elapsedInSecs)
        {
            // Unlike Button and ComboBox, disabling a Label also hides it.
            if (!visible || !enabled)
                return;

            // For a 200x100 texture at pixel (640, 360), Center puts the top-left corner at (540,
            // 310) and UpperRight puts it at (440, 360).
            Vector2 topLeft = TopLeftOf(ToPixels(pos), new Vector2(texture.Width, texture.Height), location);
            screen.SpriteBatch.Draw(texture, topLeft, Color.White);
        }
    }
}
