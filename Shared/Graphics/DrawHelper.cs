using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Shared.Graphics
{
    /// <summary>
    /// Immediate debug drawing. 3D calls take world-space points and draw with the camera given to
    /// Begin. 2D shape calls take HUD coordinates measured in viewport heights from the top left
    /// (ConvertToScreenSpaceStretched turns them into pixels); text calls take pixels.
    /// DrawTextLine stacks console-style lines from the top left, restarting at each Begin.
    /// </summary>
    public class DrawHelper
    {
        private const string FontName = "Fonts/DebugFont";
        private static readonly Vector2 TextLinesOrigin = new Vector2(10.0f, 10.0f);
        private static readonly Vector2 ShadowOffset = new Vector2(1.0f, 1.0f);

        private GraphicsDevice graphics;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private BasicEffect effect;
        private BaseCamera camera;
        private int numTextLines;

        // Reused for every primitive, grown when a call needs more vertices.
        private VertexPositionColor[] vertices = new VertexPositionColor[64];
        private int numVertices;

        public float ViewportAspectRatio
        {
            get { return (float)graphics.Viewport.Width / graphics.Viewport.Height; }
        }

        internal float TextLineHeight
        {
            get { return font.MeasureString("X").Y; }
        }

        public void LoadContent(GraphicsDevice graphics, ContentManager content)
        {
            this.graphics = graphics;
            spriteBatch = new SpriteBatch(graphics);
            font = content.Load<SpriteFont>(FontName);
            effect = new BasicEffect(graphics);
            effect.VertexColorEnabled = true;
            effect.LightingEnabled = false;
            effect.TextureEnabled = false;
        }

        /// <summary>
        /// Starts a frame of debug drawing: the 3D calls use this camera's matrices (identity when
        /// null) and the text lines start again at the top.
        /// </summary>
        public void Begin(BaseCamera camera)
        {
            this.camera = camera;
            numTextLines = 0;
        }

        #region Text

        public void DrawTextLine(string text)
        {
            DrawTextLine(text, Color.White);
        }

        public void DrawTextLine(string text, Color color)
        {
            Vector2 pos = TextLinesOrigin + new Vector2(0.0f, numTextLines * TextLineHeight);
            ++numTextLines;
            DrawShadowText(new PosText2DDesc(pos, text, color));
        }

        public void DrawText(PosText2DDesc desc)
        {
            spriteBatch.Begin();
            spriteBatch.DrawString(font, desc.Text, desc.Pos, desc.Color);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the text over a black copy one pixel down and right, readable on any background.
        /// </summary>
        public void DrawShadowText(PosText2DDesc desc)
        {
            spriteBatch.Begin();
            spriteBatch.DrawString(font, desc.Text, desc.Pos + ShadowOffset, Color.Black);
            spriteBatch.DrawString(font, desc.Text, desc.Pos, desc.Color);
            spriteBatch.End();
        }

        #endregion Text

        #region 3D

        /// <summary>
        /// A cross of three axis-aligned lines, size long, centred on the point.
        /// </summary>
        public void DrawPoint(Vector3 pos, float size, Color color)
        {
            float half = 0.5f * size;
            AddLine(pos - half * Vector3.UnitX, pos + half * Vector3.UnitX, color);
            AddLine(pos - half * Vector3.UnitY, pos + half * Vector3.UnitY, color);
            AddLine(pos - half * Vector3.UnitZ, pos + half * Vector3.UnitZ, color);
            DrawVertices(PrimitiveType.LineList, 3, false);
        }

        public void DrawLine(Vector3 from, Vector3 to, Color color)
        {
            AddLine(from, to, color);
            DrawVertices(PrimitiveType.LineList, 1, false);
        }

        /// <summary>
        /// A line with a two-stroke head at 'to'; headSize is the head length as a fraction of the
        /// arrow's length.
        /// </summary>
        public void DrawArrow(Vector3 from, Vector3 to, Color color, float headSize)
        {
            Vector3 shaft = to - from;
            Vector3 side = Vector3.Cross(shaft, Vector3.Up);
            if (side.LengthSquared() < 1e-6f * shaft.LengthSquared())
            {
                // A vertical arrow: spread the head along X instead.
                side = Vector3.Cross(shaft, Vector3.UnitX);
            }
            if (side != Vector3.Zero)
            {
                side = 0.5f * headSize * shaft.Length() * Vector3.Normalize(side);
            }
            Vector3 headBase = to - headSize * shaft;
            AddLine(from, to, color);
            AddLine(to, headBase + side, color);
            AddLine(to, headBase - side, color);
            DrawVertices(PrimitiveType.LineList, 3, false);
        }

        /// <summary>
        /// A circle in the plane perpendicular to axis.
        /// </summary>
        public void DrawCircle(Vector3 center, Vector3 axis, float radius, int segments, Color color)
        {
            Vector3 u = Vector3.Cross(axis, Vector3.Up);
            if (u.LengthSquared() < 1e-6f * axis.LengthSquared())
            {
                u = Vector3.Cross(axis, Vector3.UnitX);
            }
            u = Vector3.Normalize(u);
            Vector3 v = Vector3.Normalize(Vector3.Cross(axis, u));
            for (int i = 0; i <= segments; ++i)
            {
                float angle = MathHelper.TwoPi * i / segments;
                AddVertex(center + radius * ((float)Math.Cos(angle) * u + (float)Math.Sin(angle) * v), color);
            }
            DrawVertices(PrimitiveType.LineStrip, segments, false);
        }

        /// <summary>
        /// A horizontal circle, as seen from above the track.
        /// </summary>
        public void DrawCircle(Vector3 center, float radius, int segments, Color color)
        {
            DrawCircle(center, Vector3.Up, radius, segments, color);
        }

        /// <summary>
        /// Fills the quad a, b, d, c: the points are in triangle strip order. Alpha blends.
        /// </summary>
        public void Fill3DQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color)
        {
            AddVertex(a, color);
            AddVertex(b, color);
            AddVertex(c, color);
            AddVertex(d, color);
            DrawVertices(PrimitiveType.TriangleStrip, 2, false);
        }

        public void FillTriangle(TriangleDesc triangle)
        {
            AddVertex(triangle.P0, triangle.Color);
            AddVertex(triangle.P1, triangle.Color);
            AddVertex(triangle.P2, triangle.Color);
            DrawVertices(PrimitiveType.TriangleList, 1, false);
        }

        #endregion 3D

        #region 2D

        /// <summary>
        /// HUD coordinates to pixels: one unit is the viewport height, from its top left corner.
        /// </summary>
        public Vector2 ConvertToScreenSpaceStretched(Vector2 pos)
        {
            return pos * graphics.Viewport.Height;
        }

        public void DrawLine(Vector2 from, Vector2 to, Color color)
        {
            Add2DLine(from, to, color);
            DrawVertices(PrimitiveType.LineList, 1, true);
        }

        /// <summary>
        /// A line with a two-stroke head a quarter of its length at 'to'.
        /// </summary>
        public void DrawArrow(Vector2 from, Vector2 to, Color color)
        {
            Vector2 shaft = to - from;
            Vector2 side = 0.125f * new Vector2(-shaft.Y, shaft.X);
            Vector2 headBase = to - 0.25f * shaft;
            Add2DLine(from, to, color);
            Add2DLine(to, headBase + side, color);
            Add2DLine(to, headBase - side, color);
            DrawVertices(PrimitiveType.LineList, 3, true);
        }

        public void Draw2DCircle(Vector2 center, float radius, int segments, Color color)
        {
            Draw2DEllipse(center, Vector2.UnitY, radius, radius, segments, color);
        }

        /// <summary>
        /// An ellipse with radius ry along axis and rx across it.
        /// </summary>
        public void Draw2DEllipse(Vector2 center, Vector2 axis, float rx, float ry, int segments, Color color)
        {
            Vector2 yAxis = Vector2.Normalize(axis);
            Vector2 xAxis = new Vector2(yAxis.Y, -yAxis.X);
            for (int i = 0; i <= segments; ++i)
            {
                float angle = MathHelper.TwoPi * i / segments;
                Vector2 point = center + rx * (float)Math.Cos(angle) * xAxis + ry * (float)Math.Sin(angle) * yAxis;
                AddVertex(To3D(ConvertToScreenSpaceStretched(point)), color);
            }
            DrawVertices(PrimitiveType.LineStrip, segments, true);
        }

        /// <summary>
        /// A filled rectangle in HUD coordinates, for the debug HUD widgets.
        /// </summary>
        internal void Fill2DRectangle(Vector2 topLeft, Vector2 size, Color color)
        {
            Vector2 min = ConvertToScreenSpaceStretched(topLeft);
            Vector2 max = ConvertToScreenSpaceStretched(topLeft + size);
            AddVertex(new Vector3(min.X, min.Y, 0.0f), color);
            AddVertex(new Vector3(max.X, min.Y, 0.0f), color);
            AddVertex(new Vector3(min.X, max.Y, 0.0f), color);
            AddVertex(new Vector3(max.X, max.Y, 0.0f), color);
            DrawVertices(PrimitiveType.TriangleStrip, 2, true);
        }

        #endregion 2D

        #region Vertex lists

        private void Add2DLine(Vector2 from, Vector2 to, Color color)
        {
            AddVertex(To3D(ConvertToScreenSpaceStretched(from)), color);
            AddVertex(To3D(ConvertToScreenSpaceStretched(to)), color);
        }

        private static Vector3 To3D(Vector2 pixel)
        {
            return new Vector3(pixel.X, pixel.Y, 0.0f);
        }

        private void AddLine(Vector3 from, Vector3 to, Color color)
        {
            AddVertex(from, color);
            AddVertex(to, color);
        }

        private void AddVertex(Vector3 pos, Color color)
        {
            if (numVertices == vertices.Length)
            {
                Array.Resize(ref vertices, 2 * vertices.Length);
            }
            vertices[numVertices].Position = pos;
            vertices[numVertices].Color = color;
            ++numVertices;
        }

        /// <summary>
        /// Draws the listed vertices with the basic effect and empties the list. Screen-space
        /// vertices are in pixels, y down; world-space ones use the camera from Begin. Alpha
        /// blends and draws both faces; the device states are put back afterwards.
        /// </summary>
        private void DrawVertices(PrimitiveType type, int primitiveCount, bool screenSpace)
        {
            if (screenSpace)
            {
                // Looking along +Z with -Y as up puts the origin at the top left, y growing down.
                Viewport viewport = graphics.Viewport;
                Vector3 middle = new Vector3(0.5f * viewport.Width, 0.5f * viewport.Height, 0.0f);
                effect.View = Matrix.CreateLookAt(middle - Vector3.UnitZ, middle, -Vector3.UnitY);
                effect.Projection = Matrix.CreateOrthographic(viewport.Width, viewport.Height, 0.0f, 2.0f);
            }
            else
            {
                effect.View = camera != null ? camera.ViewMatrix : Matrix.Identity;
                effect.Projection = camera != null ? camera.ProjMatrix : Matrix.Identity;
            }
            effect.World = Matrix.Identity;

            BlendState blendState = graphics.BlendState;
            RasterizerState rasterizerState = graphics.RasterizerState;
            graphics.BlendState = BlendState.AlphaBlend;
            graphics.RasterizerState = RasterizerState.CullNone;

            effect.CurrentTechnique.Passes[0].Apply();
            graphics.DrawUserPrimitives(type, vertices, 0, primitiveCount);

            graphics.BlendState = blendState;
            graphics.RasterizerState = rasterizerState;
            numVertices = 0;
        }

        #endregion Vertex lists
    }
}
