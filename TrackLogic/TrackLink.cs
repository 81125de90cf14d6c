/*
 * Represents the stretch of track between two consecutive nodes as a quad in the XZ plane, bounded
 * by each node's left and right edge points. Positions inside it are addressed by u across the
 * track (0 at the left edge, 1 at the right) and v along it (0 at Node1, 1 at Node2). The
 * direction between the nodes is captured at construction, so Length and Orientation keep the node
 * positions from that moment, and TrackLogic rebuilds its links whenever nodes are added. NextLink
 * chains the links into the loop that TrackPoint walks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Physics;
using Shared.Graphics;
using Shared.Utils;

namespace TrackLogic
{
    public class TrackLink
    {
        /// <summary>
        /// Scratch arrays shared by every link and overwritten on each DistanceToLink call, so that
        /// call allocates no new arrays.
        /// </summary>
        private static Segment2D[] linkSides = new Segment2D[4];
        private static Vector2[] linkQuadPts = new Vector2[4];

        private TrackNode node1;
        private TrackNode node2;
        private Vector3 dir;

        /// <summary>
        /// The sum of the lengths of all earlier links, set by TrackLogic when it rebuilds links.
        /// </summary>
        private float lengthOfTrackAtBeginningOfLink;

        public TrackNode Node1 { get { return node1; } }
        public TrackNode Node2 { get { return node2; } }

        public TrackLink NextLink
        {
            get;
            set;
        }

        public float LengthOfTrackAtBeginningOfLink
        {
            get { return lengthOfTrackAtBeginningOfLink; }
            internal set { lengthOfTrackAtBeginningOfLink = value; }
        }

        public Matrix Orientation
        {
            get
            {
                Vector3 forward = dir;
                // left and up come from cross products taken before normalizing. For dir (1,0,0)
                // this gives left (0,0,1) and up (0,1,0), so Right is the link direction, Forward
                // is (0,0,-1) and Up is world Y.
                Vector3 left = Vector3.Cross(dir, Vector3.UnitY);
                Vector3 up = Vector3.Cross(left, forward);

                forward.Normalize();
                left.Normalize();
                up.Normalize();

                Matrix mat = Matrix.Identity;
                mat.Forward = -left;
                mat.Right = forward;
                mat.Up = up;

                return mat;
            }
        }
        public float Width1 { get { return node1.Width; } }
        public float Width2 { get { return node2.Width; } }

        public Vector3 Tangent1 { get { return node1.Orientation.Forward; } }
        public Vector3 Tangent2 { get { return node2.Orientation.Forward; } }

        public Vector3 Node1Pos { get { return node1.Position; } }
        public Vector3 Node2Pos { get { return node2.Position; } }

        public float Length { get { return dir.Length(); } }

        public TrackLink(TrackNode n1, TrackNode n2)
        {
            node1 = n1;
            node2 = n2;
            dir = Node2Pos - Node1Pos;
        }

        public Vector3 GetPos(float u, float v)
        {
            Vector3 leftPt = node1.GetPointInNode(u);
            Vector3 rightPt = node2.GetPointInNode(u);
            // u selects a point across each node, and v then blends the two points.
            Vector3 pt = leftPt * (1 - v) + rightPt * v;
            return pt;
        }

        public float Width(float v)
        {
            // A linear blend, so widths 10 and 14 at v 0.5 give 12.
            return Width1 * (1 - v) + Width2 * v;
        }

        public bool IsPointInLink(Vector3 pos)
        {
            Vector2[] pts = new Vector2[]
            {
                node1.LeftPos2D,
                node1.RightPos2D,
                node2.RightPos2D,
                node2.LeftPos2D
            };

            // Height is dropped, so containment is tested only in the XZ plane, with the corners
            // ordered around the quad's boundary.
            Vector2 pt = new Vector2(pos.X, pos.Z);
            return GeometryUtils2D.PointInPolygon(pt, pts);
        }

        public float DistanceToLink(Vector3 pos)
        {
            linkQuadPts[0] = node1.LeftPos2D;
            linkQuadPts[1] = node1.RightPos2D;
            linkQuadPts[2] = node2.RightPos2D;
            linkQuadPts[3] = node2.LeftPos2D;

            Vector2 pt = new Vector2(pos.X, pos.Z);

            // Inside the quad the distance is zero; otherwise it is the smallest distance to any
            // of the four edges.
            if (GeometryUtils2D.PointInPolygon(pt, linkQuadPts))
            {
                return 0;
            }

            linkSides[0] = new Segment2D(linkQuadPts[0], linkQuadPts[1]);
            linkSides[1] = new Segment2D(linkQuadPts[1], linkQuadPts[2]);
            linkSides[2] = new Segment2D(linkQuadPts[2], linkQuadPts[3]);
            linkSides[3] = new Segment2D(linkQuadPts[3], linkQuadPts[0]);

            float minDist = float.MaxValue;
            for (int i = 0; i < 4; ++i)
            {
                float dummy;
                float d = GeometryUtils2D.MinDistance(linkSides[i], pt, out dummy);
                if (d < minDist)
                {
                    minDist = d;
                }
            }

            return minDist;
        }

        public Vector2 CalculateUVCoordinates(Vector3 pos)
        {
            Vector2 gpos = new Vector2(pos.X, pos.Z);
            Vector2 dir2 = new Vector2(dir.X, dir.Z);
            dir2.Normalize();

            Line2D leftLine = new Line2D(node1.LeftPos2D, node1.RightPos2D - node1.LeftPos2D);
            Line2D rightLine = new Line2D(node2.LeftPos2D, node2.RightPos2D - node2.LeftPos2D);
            // A line through the position, parallel to the link, crosses each node's left-to-right
            // line. v comes from where the position lies between the two crossing points, and u
            // blends each crossing's place along its own node line by v.
            Line2D centerLine = new Line2D(gpos, dir2);

            Vector2? leftPt, rightPt;
            bool leftIntersect = GeometryUtils2D.DoIntersect(centerLine, leftLine, out leftPt);
            bool rightIntersect = GeometryUtils2D.DoIntersect(centerLine, rightLine, out rightPt);

            if (!leftIntersect || !rightIntersect)
            {
                // (-1,-1) signals that either crossing was not found.
                return new Vector2(-1.0f, -1.0f);
            }

            Line2D trackLine = new Line2D(leftPt.Value, rightPt.Value - leftPt.Value);
            float v = trackLine.GetDistanceInLine(gpos);
            float leftDist = leftLine.GetDistanceInLine(leftPt.Value);
            float rightDist = rightLine.GetDistanceInLine(rightPt.Value);
            float u = leftDist * (1.0f - v) + rightDist * v;

            return new Vector2(u, v);
        }
    }
}
