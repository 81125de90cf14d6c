// Stands in for the JigLibX physics library: collision skins, the collision system and its segment
// queries. Written from the game's calls. There is no contact response between bodies: skins are
// never tested against each other, so cars pass through each other and Collisions stays empty.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    /// <summary>
    /// Surface values of a primitive: elasticity, static and dynamic roughness. Not kept, as
    /// there is no contact response.
    /// </summary>
    public struct MaterialProperties
    {
        public MaterialProperties(float elasticity, float staticRoughness, float dynamicRoughness)
        {
        }
    }

    /// <summary>
    /// Says which skins a query looks at.
    /// </summary>
    public abstract class CollisionSkinPredicate1
    {
        public abstract bool ConsiderSkin(CollisionSkin skin);
    }

    public class CollisionSkinInfo
    {
        public CollisionSkin Skin0;
        public CollisionSkin Skin1;
    }

    public struct CollPointInfoData
    {
        public float InitialPenetration;
    }

    public class CollPointInfo
    {
        public CollPointInfoData Info;
        public Vector3 Position;
    }

    /// <summary>
    /// A contact between two skins. The stand-in finds no contacts, so none is ever made.
    /// </summary>
    public class CollisionInfo
    {
        public CollisionSkinInfo SkinInfo;
        public Vector3 DirToBody0;
        public int NumCollPts;
        public CollPointInfo[] PointInfo;
    }

    /// <summary>
    /// The shapes of a body, in the body's space; with no owner they are static and in world space.
    /// </summary>
    public class CollisionSkin
    {
        private static int nextId;

        private List<Primitive> primitives = new List<Primitive>();
        private List<CollisionInfo> collisions = new List<CollisionInfo>();

        public int ID { get; private set; }
        public Body Owner { get; private set; }
        public List<CollisionInfo> Collisions { get { return collisions; } }
        public int NumPrimitives { get { return primitives.Count; } }

        public CollisionSkin(Body owner)
        {
            Owner = owner;
            ID = nextId++;
        }

        public int AddPrimitive(Primitive prim, MaterialProperties matProps)
        {
            primitives.Add(prim);
            return primitives.Count - 1;
        }

        public void RemoveAllPrimitives()
        {
            primitives.Clear();
        }

        /// <summary>
        /// A new copy of primitive i, placed in the world by the owner's position and orientation.
        /// </summary>
        public Primitive GetPrimitiveNewWorld(int i)
        {
            if (Owner == null)
                return primitives[i].GetTransformed(Vector3.Zero, Matrix.Identity);
            return primitives[i].GetTransformed(Owner.Position, Owner.Orientation);
        }

        /// <summary>
        /// Moves every primitive within the skin's space.
        /// </summary>
        public void ApplyLocalTransform(Transform transform)
        {
            for (int i = 0; i < primitives.Count; i++)
                primitives[i] = primitives[i].GetTransformed(transform.Position, transform.Orientation);
        }

        /// <summary>
        /// Sums the boxes of the skin as solids of the given density: the total mass, the centre of
        /// mass, and the inertia about the skin origin and about the centre of mass.
        /// </summary>
        public void GetMassProperties(PrimitiveProperties primitiveProperties, out float mass, out Vector3 centerOfMass, out Matrix inertiaTensor, out Matrix inertiaTensorCoM)
        {
            mass = 0.0f;
            Vector3 weighted = Vector3.Zero;
            inertiaTensor = Matrix.Identity;
            inertiaTensor.M11 = inertiaTensor.M22 = inertiaTensor.M33 = 0.0f;
            foreach (Primitive prim in primitives)
            {
                Box box = prim as Box;
                if (box == null)
                    continue;
                float m;
                Vector3 c;
                Matrix i;
                box.GetMassProperties(primitiveProperties.MassOrDensity, out m, out c, out i);
                mass += m;
                weighted += m * c;
                AddParallelAxis(ref i, m, c);
                inertiaTensor = Add3x3(inertiaTensor, i);
            }
            centerOfMass = mass > 0 ? weighted / mass : Vector3.Zero;
            inertiaTensorCoM = inertiaTensor;
            AddParallelAxis(ref inertiaTensorCoM, -mass, centerOfMass);
        }

        // Moves an inertia tensor from the centre of mass to the origin: I + m((c.c)E - c c^T).
        private static void AddParallelAxis(ref Matrix i, float m, Vector3 c)
        {
            i.M11 += m * (c.Y * c.Y + c.Z * c.Z);
            i.M22 += m * (c.X * c.X + c.Z * c.Z);
            i.M33 += m * (c.X * c.X + c.Y * c.Y);
            i.M12 -= m * c.X * c.Y;
            i.M21 -= m * c.X * c.Y;
            i.M13 -= m * c.X * c.Z;
            i.M31 -= m * c.X * c.Z;
            i.M23 -= m * c.Y * c.Z;
            i.M32 -= m * c.Y * c.Z;
        }

        private static Matrix Add3x3(Matrix a, Matrix b)
        {
            a.M11 += b.M11; a.M12 += b.M12; a.M13 += b.M13;
            a.M21 += b.M21; a.M22 += b.M22; a.M23 += b.M23;
            a.M31 += b.M31; a.M32 += b.M32; a.M33 += b.M33;
            return a;
        }

        /// <summary>
        /// The box edges of the skin as one line strip in skin space.
        /// </summary>
        public VertexPositionColor[] GetLocalSkinWireframe()
        {
            List<VertexPositionColor> lines = new List<VertexPositionColor>();
            foreach (Primitive prim in primitives)
            {
                Box box = prim as Box;
                if (box != null)
                    box.AddWireframe(lines);
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Nearest hit of the world-space segment on this skin: frac along the segment, the point
        /// and the surface normal. A miss gives frac 1.
        /// </summary>
        public bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            Segment local = seg;
            if (Owner != null)
                local = new Segment(Primitive.ToLocal(seg.Origin - Owner.Position, Owner.Orientation), Primitive.ToLocal(seg.Delta, Owner.Orientation));

            bool hit = false;
            frac = 1.0f;
            pos = seg.GetEnd();
            normal = Vector3.Zero;
            foreach (Primitive prim in primitives)
            {
                float f;
                Vector3 p, n;
                if (prim.SegmentIntersect(out f, out p, out n, local) && (!hit || f < frac))
                {
                    hit = true;
                    frac = f;
                    pos = p;
                    normal = n;
                }
            }

            if (hit && Owner != null)
            {
                pos = Primitive.ToWorld(pos, Owner.Position, Owner.Orientation);
                normal = Vector3.TransformNormal(normal, Owner.Orientation);
            }
            return hit;
        }
    }

    /// <summary>
    /// The skins that segment queries look at. Skins are not tested against each other.
    /// </summary>
    public abstract class CollisionSystem
    {
        private List<CollisionSkin> skins = new List<CollisionSkin>();

        /// <summary>
        /// Continuous collision between moving skins; the stand-in has no skin-against-skin tests.
        /// </summary>
        public bool UseSweepTests { get; set; }

        public void AddCollisionSkin(CollisionSkin skin)
        {
            skins.Add(skin);
        }

        public bool RemoveCollisionSkin(CollisionSkin skin)
        {
            return skins.Remove(skin);
        }

        /// <summary>
        /// Nearest hit of the segment over every skin the predicate considers (all skins when it is
        /// null). A miss gives frac 1 and a null skin.
        /// </summary>
        public bool SegmentIntersect(out float frac, out CollisionSkin skin, out Vector3 pos, out Vector3 normal, Segment seg, CollisionSkinPredicate1 collisionPredicate)
        {
            bool hit = false;
            frac = 1.0f;
            skin = null;
            pos = seg.GetEnd();
            normal = Vector3.Zero;
            foreach (CollisionSkin candidate in skins)
            {
                if (collisionPredicate != null && !collisionPredicate.ConsiderSkin(candidate))
                    continue;
                float f;
                Vector3 p, n;
                if (candidate.SegmentIntersect(out f, out p, out n, seg) && (!hit || f < frac))
                {
                    hit = true;
                    frac = f;
                    skin = candidate;
                    pos = p;
                    normal = n;
                }
            }
            return hit;
        }
    }

    /// <summary>
    /// The sweep-and-prune collision system the game asks for; the queries are CollisionSystem's.
    /// </summary>
    public class CollisionSystemSAP : CollisionSystem
    {
    }
}
