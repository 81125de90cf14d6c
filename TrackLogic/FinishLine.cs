/*
 * Builds and draws a flat textured quad across the track that marks the finish line, from either a
 * track node or an explicit transform and half-width. Both constructors load the texture before
 * building vertices, because the quad's depth along the track depends on whether a texture was
 * loaded. The vertices are built once in world space, so changing Transform or Width later does
 * not move the quad. SetEffect must be called after construction and before Render, because
 * building the vertices leaves the effect null and Render uses it without a check.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Shared.Graphics;
using System.Linq;

namespace TrackLogic
{
    /// <summary>
    /// Rect to show the placement of the finish line
    /// </summary>
    public class FinishLine
    {
        /// <summary>
        /// Used as the diffuse color only when no texture is loaded (see SetEffect).
        /// </summary>
        public static Color FinishLineColor = Color.Red;

        private GraphicsDevice graphics;
        private Matrix transform;
        private float width;
        private VertexPositionColorTexture[] vertices;
        private Effect effect;
        private Texture2D texture;
        private BlendState blendState = new BlendState();

        public Matrix Transform { get { return transform; } set { transform = value; } }
        public float Width { get { return width; } set { width = value; } }

        public FinishLine(GraphicsDevice graphics, ContentManager content, TrackNode node)
        {
            this.graphics = graphics;

            // Orientation carries no translation, so the node position is written into the copy to
            // form a full world transform.
            transform = node.Orientation;
            transform.Translation = node.Position;
            // Width is treated as a half-width: the vertices sit at plus and minus Width along
            // Right.
            width = node.Width;

            LoadContent(content);
            GenerateVertices();
        }

        public FinishLine(GraphicsDevice graphics, ContentManager content, 
            Matrix transform, float width)
        {
            this.graphics = graphics;

            this.transform = transform;
            this.width = width;

            LoadContent(content);
            GenerateVertices();
        }

        private void GenerateVertices()
        {
            vertices = new VertexPositionColorTexture[4];

            // Without a texture the quad is a thin strip reaching 0.01 * width on each side of the
            // line. With one it reaches 0.1 * width ahead and 0.9 * width behind, so width 10
            // gives 1 forward, 9 back and 20 across.
            float backLength = -0.01f * width;
            float frontLength = 0.01f * width;
            if (texture != null)
            {
                backLength = -0.9f * width;
                frontLength = 0.1f * width;
            }

            // Lifts every vertex 0.025 units along world Y above the transform's position.
            Vector3 offset = new Vector3(0, 0.025f, 0);
            // The order 0,1,2,3 suits a two-triangle strip, where (0,1,2) and (1,2,3) cover the
            // quad. U runs from 1 on the Right side to 0 on the left, and V from 0 at the front
            // edge to 1 at the back.
            vertices[0].Position = transform.Translation + width * transform.Right + frontLength * transform.Forward + offset;
            vertices[1].Position = transform.Translation + width * transform.Right + backLength * transform.Forward + offset;
            vertices[2].Position = transform.Translation - width * transform.Right + frontLength * transform.Forward + offset;
            vertices[3].Position = transform.Translation - width * transform.Right + backLength * transform.Forward + offset;
            vertices[0].TextureCoordinate = new Vector2(1, 0);
            vertices[1].TextureCoordinate = new Vector2(1, 1);
            vertices[2].TextureCoordinate = new Vector2(0, 0);
            vertices[3].TextureCoordinate = new Vector2(0, 1);
            vertices[0].Color = Color.White;
            vertices[1].Color = Color.White;
            vertices[2].Color = Color.White;
            vertices[3].Color = Color.White;

            effect = null;
        }

        private void LoadContent(ContentManager content)
        {
            texture = content.Load<Texture2D>(@"CommonObjects/Race_Line");
        }

        public void Release()
        {
            // The texture belongs to the content manager's cache, so it is only dropped here.
            texture = null;

            // Only the cloned effect is owned here, so it is the one resource disposed.
            if (effect != null) effect.Dispose();
            effect = null;

            graphics = null;
            vertices = null;
        }

        // Set the effect for the renderer.
        public void SetEffect(Effect effect)
        {
            // Cloning keeps these parameter values on this object's own effect instead of changing
            // the shared one, and Release disposes the clone. Each parameter is checked before it
            // is set, so an effect that lacks one is still accepted.
            this.effect = effect.Clone();

            if (texture != null)
            {
                if (this.effect.Parameters["TextureEnabled"] != null)
                {
                    this.effect.Parameters["TextureEnabled"].SetValue(true);
                }
                if (this.effect.Parameters["Texture"] != null)
                {
                    this.effect.Parameters["Texture"].SetValue(texture);
                }
            }
            else
            {
                if (this.effect.Parameters["TextureEnabled"] != null)
                {
                    this.effect.Parameters["TextureEnabled"].SetValue(false);
                }
                if (this.effect.Parameters["DiffuseColor"] != null)
                {
                    this.effect.Parameters["DiffuseColor"].SetValue(FinishLineColor.ToVector4());
                }
            }
        }

        public void Render(BaseCamera camera, string techniqueName, 
            Texture2D depthTexture, Texture2D screenRenderTexture)
        {
            // Any other pass is skipped, so the line is drawn only in these two techniques.
            if (techniqueName != "AlphaDeferredRender" && techniqueName != "NonDeferredBasicRendering")
            {
                return;
            }

            //Set the needed parameters for the shader.
            Matrix viewProj = camera.ViewMatrix * camera.ProjMatrix;           
            // The world matrix is identity because the vertices were already placed in world
            // space. These four parameters are set without checks, so the effect must declare all
            // of them.
            effect.Parameters["World"].SetValue(Matrix.Identity);
            effect.Parameters["ViewProj"].SetValue(viewProj);
            effect.Parameters["DepthTexture"].SetValue(depthTexture);
            effect.Parameters["RenderScreenTexture"].SetValue(screenRenderTexture);

            // Need to preserve the original blend state, 
            // so we will get it from the graphic device 
            // and set it back back in the end.
            BlendState oldBlendState = graphics.BlendState;

            // Select technique.
            effect.CurrentTechnique = effect.Techniques[techniqueName];

            // Draw.
            EffectPass pass = effect.CurrentTechnique.Passes[0];           
            // Only the first pass of the technique is applied.
            pass.Apply(); // We pass.
            // Draws two triangles from the four-vertex strip.
            graphics.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);

            // Back to the old blend state.
            graphics.BlendState = oldBlendState;
        }
    }
}
