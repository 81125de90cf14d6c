/*
 * Keeps a ring of 2048 skid-mark slots, each holding a fixed 16-vertex triangle strip that is
 * mirrored at the same slot position in a dynamic vertex buffer. AddSkidMark writes the next slot
 * and disables the one 32 slots ahead, so the oldest marks stop drawing before they are
 * overwritten. For each human player, UpdateVisibility collects the enabled slots whose bounding
 * sphere meets that player's camera frustum, and Render draws only those. UpdateVisibility must
 * therefore run for a player before Render uses that player's list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Graphics;
using Shared.Physics;
using System;
using System.Collections.Generic;

namespace PlayerLogic
{
    public struct SkidMark
    {
        public const int MaxVerticesPerSkidMark = 16;
        public bool enabled;
        public VertexPositionColorTexture[] vertices;
        public int numValidVertices;
        public BoundingSphere boundingSphere;

        /// <summary>
        /// Copies element by element into the other mark's existing array, so a buffer slot never
        /// shares the caller's array. A new array is made only when the lengths differ.
        /// </summary>
        public void CopyTo(ref SkidMark other)
        {
            other.enabled = this.enabled;
            other.numValidVertices = this.numValidVertices;
            other.boundingSphere = this.boundingSphere;
            if (other.vertices == null || other.vertices.Length != this.vertices.Length)
            {
                other.vertices = new VertexPositionColorTexture[MaxVerticesPerSkidMark];
            }
            for (int i = 0; i < vertices.Length; i++)
            {
                other.vertices[i] = this.vertices[i];
            }
        }
    }

    /// <summary>
    /// Holds the visible slot indices for one human player's view; SkidMarkBuffer.UpdateVisibility
    /// refills the list and Render reads it.
    /// </summary>
    public class SkidMarkVisibility
    {
        private int humanPlayerIndex = -1;
        private List<int> visibleSkidMarks = new List<int>(SkidMarkBuffer.MaxSkidMarks);

        public int HumanPlayerIndex { get { return humanPlayerIndex; } set { humanPlayerIndex = value; } }
        public List<int> VisibleSkidMarks { get { return visibleSkidMarks; } }
    }

    public class SkidMarkBuffer
    {
        public const int MaxSkidMarks = 2048;
        public const int SafetyBufferEmptySkidMarks = 32;
        public const int SafetyBufferFadeOutSkidMarks = 128;
        public const float SkidMarkFadeOutTime = 2.5f;

        private int nextSkidMark;
        private Shared.Graphics.BoundingFrustum cameraFrustum;
        private SkidMark[] skidMarks = new SkidMark[MaxSkidMarks];
        private SkidMarkVisibility[] visibility;
        private DynamicVertexBuffer vertexBuffer;

        public SkidMark[] SkidMarks { get { return skidMarks; } }
        public SkidMarkVisibility[] Visibility { get { return visibility; } }

        /// <summary>
        /// Makes one visibility entry per human player, so the humanPlayerIndex passed to Render
        /// and UpdateVisibility must lie in 0 to numHumanPlayers - 1.
        /// </summary>
        public SkidMarkBuffer(DynamicVertexBuffer vertexBuffer, int numHumanPlayers)
        {
            this.vertexBuffer = vertexBuffer;
            cameraFrustum = new Shared.Graphics.BoundingFrustum();
            CreateSkidMarkVertices();
            visibility = new SkidMarkVisibility[numHumanPlayers];

            for (int i = 0; i < numHumanPlayers; i++)
            {
                visibility[i] = new SkidMarkVisibility();
                visibility[i].HumanPlayerIndex = i;
            }
        }

        /// <summary>
        /// Each slot gets its own 16-vertex array up front, which CopyTo then fills in place.
        /// </summary>
        private void CreateSkidMarkVertices()
        {
            skidMarks = new SkidMark[MaxSkidMarks];
            for (int i = 0; i < skidMarks.Length; i++)
            {
                skidMarks[i].enabled = false;
                skidMarks[i].numValidVertices = 0;
                skidMarks[i].vertices = new VertexPositionColorTexture[SkidMark.MaxVerticesPerSkidMark];
            }
        }

        /// <summary>
        /// The slot's vertices go to byte offset slot * 16 * stride; with the 24-byte
        /// VertexPositionColorTexture stride, slot 10 starts at byte 3840. Whether the mark is
        /// drawn depends on the enabled flag copied from the argument.
        /// </summary>
        public void AddSkidMark(SkidMark skidMark)
        {
            skidMark.CopyTo(ref skidMarks[nextSkidMark]);

            int vertexStride = VertexPositionColorTexture.VertexDeclaration.VertexStride;
            int offsetInBytes = nextSkidMark * SkidMark.MaxVerticesPerSkidMark * vertexStride;
            vertexBuffer.SetData<VertexPositionColorTexture>(offsetInBytes,
                skidMarks[nextSkidMark].vertices,
                0, SkidMark.MaxVerticesPerSkidMark, vertexStride,
                Microsoft.Xna.Framework.Graphics.SetDataOptions.NoOverwrite);

            // Disables the slot 32 ahead of the write position, wrapping around the ring: from
            // slot 2040 that is (2040 + 32) % 2048 = 24.
            int nextEmptySkidMark = (nextSkidMark + SafetyBufferEmptySkidMarks) % MaxSkidMarks;
            skidMarks[nextEmptySkidMark].enabled = false;

            // After slot 2047, writing wraps to slot 0 and overwrites the oldest mark.
            nextSkidMark = (nextSkidMark + 1) % MaxSkidMarks;
        }

        public void Render(GraphicsDevice graphics, int humanPlayerIndex)
        {
            graphics.SetVertexBuffer(vertexBuffer);
            List<int> visibleSkidMarks = visibility[humanPlayerIndex].VisibleSkidMarks;

            int numVisible = visibleSkidMarks.Count;
            for (int i = 0; i < numVisible; i++)
            {
                int skidMarkIndex = visibleSkidMarks[i];
                // The slot layout matches the one used by AddSkidMark.
                int startVertex = skidMarkIndex * SkidMark.MaxVerticesPerSkidMark;
                // A triangle strip of n vertices gives n - 2 triangles, so a mark with fewer than
                // 3 valid vertices has nothing to draw.
                int numPrimitives = skidMarks[skidMarkIndex].numValidVertices - 2;
                if (numPrimitives > 0)
                    graphics.DrawPrimitives(PrimitiveType.TriangleStrip, startVertex, numPrimitives);
            }
        }

        public void Update(float dt)
        {
        }

        /// <summary>
        /// Scans all 2048 slots on each call. Disabled slots are skipped even if their old vertex
        /// data is still in the buffer.
        /// </summary>
        public void UpdateVisibility(BaseCamera camera, int humanPlayerIndex)
        {
            cameraFrustum.Initialize(camera);
            visibility[humanPlayerIndex].VisibleSkidMarks.Clear();
            for (int i = 0; i < skidMarks.Length; i++)
            {
                bool isVisible = skidMarks[i].enabled && cameraFrustum.Intersects(skidMarks[i].boundingSphere);
                if (isVisible)
                {
                    visibility[humanPlayerIndex].VisibleSkidMarks.Add(i);
                }
            }
        }
    }
}
