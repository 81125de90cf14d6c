/*
 * Fits a cone from an apex around a set of points, taken either from the eight corners of each box
 * or from single points, after transforming them by a given matrix. Each fitting constructor
 * builds a look-at view matrix from the apex along the cone direction and moves the points into
 * that view space. It then records the widest horizontal and vertical half-angles and the nearest
 * and farthest depth. The direction is either aimed at the centroid of the transformed points or
 * supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Shared.Utils
{
    public class BoundingCone
    {
        public Vector3 direction; // could help us re-create the lookAt matrix if we needed it
        public Vector3 apex;
        /// <summary>
        /// fovY and fovX are half-angles in radians, measured from the direction out to the widest
        /// point on each view axis, not full cone widths.
        /// </summary>
        public float fovY;
        public float fovX;
        /// <summary>
        /// near and far are view-space depths along the direction; the fitting constructors set
        /// them to the smallest and largest depth among the transformed points.
        /// </summary>
        public float near, far;

        /// <summary>
        /// View matrix that puts the apex at the origin looking along direction; the default
        /// constructor leaves it at the struct default.
        /// </summary>
        public Matrix lookAt;

        // creates a default BoundingCone.  Doesn't take any parameters
        public BoundingCone()
        {
            // The default cone looks down +Z, unlike the -Z fallback that a fitting constructor
            // uses when its list is empty.
            direction = new Vector3(0, 0, 1);
            apex = Vector3.Zero;
            fovX = 0;
            fovY = 0;
            near = 0.001f;
            far = 1;
        }

        // actually creates the boundingcone
        public BoundingCone(List<BoundingBox> boxes, Matrix projection, Vector3 _apex)
        {
            Vector3 defaultDir = new Vector3(0, 0, -1);
            apex = _apex;

            int numBoxes = boxes.Count;
            // With no boxes there is nothing to fit, so the cone gets the -Z fallback, zero angles
            // and an identity lookAt, while near and far keep their zero field defaults.
            if (numBoxes == 0)
            {
                direction = defaultDir;
                fovX = 0;
                fovY = 0;
                lookAt = Matrix.Identity;
                return;
            }

            int i;
            int j;

            // create a giant list of vertices
            List<Vector3> vertices = new List<Vector3>(boxes.Count * 8);
            // Each box contributes its eight corners, each passed through the projection matrix
            // before fitting, so the list holds eight entries per box.
            for (i = 0; i < boxes.Count; i++)
            {
                Vector3[] corners = boxes[i].GetCorners();
                for (j = 0; j < 8; j++)
                {
                    Vector3 p = corners[j];
                    p = Vector3.Transform(p, projection);
                    vertices.Add(p);
                }
            }

            // get the bounding sphere around those vertices
            Vector3 sum = Vector3.Zero;
            float radius = 0;
            foreach (Vector3 v in vertices)
            {
                sum += v;
            }

            // The centroid is the mean of all transformed corners; for example, points (0,0,-2)
            // and (2,0,-2) give (1,0,-2).
            sum /= (float)vertices.Count;
            foreach (Vector3 v in vertices)
            {
                radius = (Math.Max(radius, (v - sum).Length()));
            }

            BoundingSphere boundingSphere = new BoundingSphere(sum, radius);

            // The cone axis points from the apex to the centroid, so the cone is centred on the
            // mass of the points rather than on their outermost extent.
            direction = boundingSphere.Center - apex;
            direction.Normalize();

            {
                Vector3 upDir = Vector3.UnitY;
                // CreateLookAt needs an up vector that is not parallel to the view direction; when
                // the direction is within about 8 degrees of plus or minus Y (absolute cosine
                // above 0.99), UnitZ is used instead.
                if (Math.Abs(Vector3.Dot(Vector3.UnitY, direction)) > .99f)
                    upDir = Vector3.UnitZ;

                lookAt = Matrix.CreateLookAt(apex, apex + direction, upDir);
                // Starting near at 1e32 and far at 0 lets the first point replace both; the loop
                // then keeps the minimum and maximum depth.
                near = 1e32f;
                far = 0;


                {
                    float x = 0;
                    {
                        float y = 0;
                        foreach (Vector3 p_ in vertices)
                        {
                            Vector3 p = p_;
                            p = Vector3.Transform(p, lookAt);
                            // Each ratio is the tangent of the point's angle off the axis in that
                            // view plane; for example, view-space point (2, 1, -4) gives 0.5 and
                            // 0.25 at depth 4, so fovX becomes atan(0.5), about 0.464 radians.
                            x = (Math.Max(x, Math.Abs(p.X / -p.Z)));
                            y = (Math.Max(y, Math.Abs(p.Y / -p.Z)));
                            near = Math.Min(near, -p.Z);
                            far = Math.Max(far, -p.Z);
                        }

                        // x and y are tangent ratios; Atan turns them into half-angles.
                        fovX = (float)Math.Atan(x);
                        fovY = (float)Math.Atan(y);
                    }
                }
            }

        }

        // create a bounding cone from the list of bounding boxes, the projection matrix, the apex, and the direction
        // define near/far using projected points

        public BoundingCone(List<BoundingBox> boxes, Matrix projection, Vector3 _apex, Vector3 _direction)
        {
            // The caller's direction is used as given, after normalizing, instead of being aimed
            // at a centroid, and the box corners are fitted to it in one pass.
            apex = _apex;
            direction = _direction;
            direction.Normalize();
            Vector3 upDir = Vector3.UnitY;
            if (Math.Abs(Vector3.Dot(Vector3.UnitY, direction)) > .99f)
                upDir = Vector3.UnitZ;

            lookAt = Matrix.CreateLookAt(apex, apex + direction, upDir);
            float fovAngleX = 0;
            float fovAngleY = 0;
            near = 1e32f;
            far = 0;
            // XNA matrices use row vectors, so transforming by projection * lookAt applies
            // projection first and then the view, the same order as the other fitting
            // constructors.
            Matrix totalMat = projection * lookAt;
            // There is no empty-list branch here: with no boxes the angles stay 0, near stays 1e32
            // and far stays 0.
            for (int i = 0; i < boxes.Count; i++)
            {
                BoundingBox box = boxes[i];

                foreach (Vector3 v in box.GetCorners())
                {
                    Vector3 p = v;
                    p = Vector3.Transform(p, totalMat);
                    // View space looks down -Z, so -p.Z is the depth in front of the apex.
                    fovAngleX = (Math.Max(fovAngleX, Math.Abs(p.X / -p.Z)));
                    fovAngleY = (Math.Max(fovAngleY, Math.Abs(p.Y / -p.Z)));
                    near = Math.Min(near, -p.Z);
                    far = Math.Max(far, -p.Z);
                }
            }

            fovX = (float)Math.Atan(fovAngleX);
            fovY = (float)Math.Atan(fovAngleY);
        }

        /// <summary>
        /// Same fit as the box constructor, but over single points.
        /// </summary>
        public BoundingCone(List<Vector3> points, Matrix projection, Vector3 _apex)
        {
            Vector3 defaultDir = new Vector3(0, 0, -1);
            apex = _apex;

            int numPoints = points.Count;
            if (numPoints == 0)
            {
                direction = defaultDir;
                fovX = 0;
                fovY = 0;
                lookAt = Matrix.Identity;
                return;
            }


            // create a giant list of vertices
            List<Vector3> vertices = new List<Vector3>(points.Count);
            // Each point goes through the projection matrix once, so the vertex list is exactly as
            // long as the input list.
            foreach (Vector3 point_ in points)
            {
                Vector3 p = Vector3.Transform(point_, projection);
                vertices.Add(p);
            }


            // get the bounding sphere around those vertices
            Vector3 sum = Vector3.Zero;
            float radius = 0;
            foreach (Vector3 v in vertices)
            {
                sum += v;
            }

            sum /= (float)vertices.Count;
            foreach (Vector3 v in vertices)
            {
                radius = (Math.Max(radius, (v - sum).Length()));
            }

            BoundingSphere boundingSphere = new BoundingSphere(sum, radius);

            direction = boundingSphere.Center - apex;
            direction.Normalize();

            {
                Vector3 upDir = Vector3.UnitY;
                if (Math.Abs(Vector3.Dot(Vector3.UnitY, direction)) > .99f)
                    upDir = Vector3.UnitZ;

                lookAt = Matrix.CreateLookAt(apex, apex + direction, upDir);
                near = 1e32f;
                far = 0;


                {
                    float x = 0;
                    {
                        float y = 0;
                        foreach (Vector3 p_ in vertices)
                        {
                            Vector3 p = p_;
                            p = Vector3.Transform(p, lookAt);
                            x = (Math.Max(x, Math.Abs(p.X / -p.Z)));
                            y = (Math.Max(y, Math.Abs(p.Y / -p.Z)));
                            near = Math.Min(near, -p.Z);
                            far = Math.Max(far, -p.Z);
                        }

                        fovX = (float)Math.Atan(x);
                        fovY = (float)Math.Atan(y);
                    }
                }
            }
        }
        
    }
}
