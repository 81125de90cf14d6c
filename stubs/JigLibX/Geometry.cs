// Stands in for the JigLibX physics library: segments, primitives (box and triangle mesh) and their
// segment tests. Written from the game's calls; there is no contact response between bodies.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Geometry
{
    /// <summary>
    /// A line segment from Origin to Origin + Delta.
    /// </summary>
    public struct Segment
    {
        public Vector3 Origin;
        public Vector3 Delta;

        public Segment(Vector3 origin, Vector3 delta)
        {
            Origin = origin;
            Delta = delta;
        }

        public Vector3 GetEnd()
        {
            return Origin + Delta;
        }
    }

    /// <summary>
    /// A shape in a collision skin, in the skin's own space.
    /// </summary>
    public abstract class Primitive
    {
        /// <summary>
        /// Nearest entry of the segment into the shape: frac along Delta (0..1), the point and the
        /// outward normal there.
        /// </summary>
        internal abstract bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg);

        /// <summary>
        /// A new primitive rotated by orientation, then moved by position.
        /// </summary>
        internal abstract Primitive GetTransformed(Vector3 position, Matrix orientation);

        internal static Vector3 ToWorld(Vector3 p, Vector3 position, Matrix orientation)
        {
            return position + Vector3.TransformNormal(p, orientation);
        }

        internal static Vector3 ToLocal(Vector3 v, Matrix orientation)
        {
            return new Vector3(Vector3.Dot(v, orientation.Right), Vector3.Dot(v, orientation.Up), Vector3.Dot(v, orientation.Backward));
        }
    }

    /// <summary>
    /// An oriented box: a corner, the orientation of its edges and their lengths.
    /// </summary>
    public class Box : Primitive
    {
        public Vector3 Position;
        public Matrix Orientation;
        public Vector3 SideLengths;

        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths)
        {
            Position = pos;
            Orientation = orient;
            SideLengths = sideLengths;
        }

        internal override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            frac = 1.0f;
            pos = seg.GetEnd();
            normal = Vector3.Zero;

            // Slab test in the box's own frame, the box spanning 0..SideLengths.
            Vector3 o = ToLocal(seg.Origin - Position, Orientation);
            Vector3 d = ToLocal(seg.Delta, Orientation);
            float[] os = { o.X, o.Y, o.Z };
            float[] ds = { d.X, d.Y, d.Z };
            float[] sides = { SideLengths.X, SideLengths.Y, SideLengths.Z };
            float tEnter = float.MinValue;
            float tExit = float.MaxValue;
            int enterAxis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(ds[i]) < 1.0e-8f)
                {
                    if (os[i] < 0 || os[i] > sides[i])
                        return false;
                    continue;
                }
                float t0 = -os[i] / ds[i];
                float t1 = (sides[i] - os[i]) / ds[i];
                if (t0 > t1)
                {
                    float t = t0;
                    t0 = t1;
                    t1 = t;
                }
                if (t0 > tEnter)
                {
                    tEnter = t0;
                    enterAxis = i;
                }
                tExit = System.Math.Min(tExit, t1);
            }

            // A segment that starts inside the box never enters it.
            if (enterAxis < 0 || tEnter > tExit || tEnter < 0 || tEnter > 1)
                return false;

            Vector3 axis = enterAxis == 0 ? Orientation.Right : (enterAxis == 1 ? Orientation.Up : Orientation.Backward);
            frac = tEnter;
            pos = seg.Origin + tEnter * seg.Delta;
            normal = ds[enterAxis] > 0 ? -axis : axis;
            return true;
        }

        internal override Primitive GetTransformed(Vector3 position, Matrix orientation)
        {
            return new Box(ToWorld(Position, position, orientation), Orientation * orientation, SideLengths);
        }

        /// <summary>
        /// Mass, centre of mass and inertia about it (in the skin's axes) of a solid box of this density.
        /// </summary>
        internal void GetMassProperties(float density, out float mass, out Vector3 centreOfMass, out Matrix inertiaCoM)
        {
            Vector3 s = SideLengths;
            mass = density * s.X * s.Y * s.Z;
            centreOfMass = ToWorld(0.5f * s, Position, Orientation);

            Matrix diagonal = Matrix.Identity;
            diagonal.M11 = mass * (s.Y * s.Y + s.Z * s.Z) / 12.0f;
            diagonal.M22 = mass * (s.X * s.X + s.Z * s.Z) / 12.0f;
            diagonal.M33 = mass * (s.X * s.X + s.Y * s.Y) / 12.0f;
            inertiaCoM = Matrix.Transpose(Orientation) * diagonal * Orientation;
        }

        /// <summary>
        /// The twelve edges as one line strip (some edges are walked twice).
        /// </summary>
        internal void AddWireframe(List<VertexPositionColor> lines)
        {
            int[] path = { 0, 1, 3, 2, 0, 4, 5, 7, 6, 4, 5, 1, 3, 7, 6, 2 };
            foreach (int corner in path)
            {
                Vector3 local = new Vector3((corner & 1) * SideLengths.X, ((corner >> 1) & 1) * SideLengths.Y, ((corner >> 2) & 1) * SideLengths.Z);
                lines.Add(new VertexPositionColor { Position = ToWorld(local, Position, Orientation), Color = Color.White });
            }
        }
    }

    public struct TriangleVertexIndices
    {
        public int I0;
        public int I1;
        public int I2;
    }

    /// <summary>
    /// An axis-aligned box from MinPos to MaxPos.
    /// </summary>
    public class AABox
    {
        public Vector3 MinPos { get; private set; }
        public Vector3 MaxPos { get; private set; }

        public AABox(Vector3 minPos, Vector3 maxPos)
        {
            MinPos = minPos;
            MaxPos = maxPos;
        }
    }

    /// <summary>
    /// The mesh's spatial index; here only its bounds.
    /// </summary>
    public class Octree
    {
        public AABox BoundingBox { get; private set; }

        public Octree(AABox boundingBox)
        {
            BoundingBox = boundingBox;
        }
    }

    /// <summary>
    /// Triangles over a vertex list. A triangle's face normal is (v1 - v0) x (v2 - v0), normalised,
    /// and segments only hit a triangle from the side that normal points to.
    /// </summary>
    public class TriangleMesh : Primitive
    {
        private Vector3[] vertices = new Vector3[0];
        private TriangleVertexIndices[] triangles = new TriangleVertexIndices[0];
        private Octree octree = new Octree(new AABox(Vector3.Zero, Vector3.Zero));

        public Octree Octree { get { return octree; } }

        public TriangleMesh()
        {
        }

        /// <summary>
        /// Keeps the vertices and triangles. maxTrianglesPerCell and minCellSize size the spatial
        /// index of the library; every triangle is tested here, so they are not used.
        /// </summary>
        public void CreateMesh(List<Vector3> vertices, List<TriangleVertexIndices> triangleVertexIndices, int maxTrianglesPerCell, float minCellSize)
        {
            this.vertices = vertices.ToArray();
            triangles = triangleVertexIndices.ToArray();

            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);
            foreach (Vector3 v in this.vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            octree = new Octree(new AABox(min, max));
        }

        internal override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            frac = 1.0f;
            pos = seg.GetEnd();
            normal = Vector3.Zero;
            bool hit = false;
            Vector3 d = seg.Delta;
            foreach (TriangleVertexIndices tri in triangles)
            {
                Vector3 v0 = vertices[tri.I0];
                Vector3 e1 = vertices[tri.I1] - v0;
                Vector3 e2 = vertices[tri.I2] - v0;
                // det is positive only when the segment runs against the face normal.
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (det < 1.0e-12f)
                    continue;
                Vector3 s = seg.Origin - v0;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1)
                    continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) / det;
                if (v < 0 || u + v > 1)
                    continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t < 0 || t > 1 || (hit && t >= frac))
                    continue;
                hit = true;
                frac = t;
                pos = seg.Origin + t * d;
                normal = Vector3.Normalize(Vector3.Cross(e1, e2));
            }
            return hit;
        }

        internal override Primitive GetTransformed(Vector3 position, Matrix orientation)
        {
            List<Vector3> moved = new List<Vector3>();
            foreach (Vector3 v in vertices)
                moved.Add(ToWorld(v, position, orientation));
            TriangleMesh mesh = new TriangleMesh();
            mesh.CreateMesh(moved, new List<TriangleVertexIndices>(triangles), 0, 0);
            return mesh;
        }
    }

    /// <summary>
    /// How GetMassProperties turns primitives into mass: solid, from a density.
    /// </summary>
    public struct PrimitiveProperties
    {
        public enum MassDistributionEnum
        {
            Solid
        }

        public enum MassTypeEnum
        {
            Density
        }

        public float MassOrDensity;

        public PrimitiveProperties(MassDistributionEnum massDistribution, MassTypeEnum massType, float massOrDensity)
        {
            MassOrDensity = massOrDensity;
        }
    }
}
