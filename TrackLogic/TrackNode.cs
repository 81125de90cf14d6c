/*
 * One control point of the track, holding a position, a half-width, a start-line flag and a
 * racing-line fraction. Its frame is not stored but is derived on every access from its Previous
 * and Next neighbours. The left and right edge points, their XZ projections and the interpolated
 * points all build on that frame. Only the four plain properties are serialized; TrackLogic sets
 * the neighbours.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Physics;
using Shared.Graphics;

namespace TrackLogic
{
    public class TrackNode
    {
        public static Color DebugTrackPointColor = Color.White;
        public static Color DebugTrackColor = Color.Red;
        public static Color DebugTrackCenterColor = Color.Orange;
        public static Color DebugTrackRacingLineColor = Color.Green;

        public TrackNode()
        {
            Position = Vector3.Zero;
            // Width is a half-width: the edges lie Width to each side of Position, so the default
            // gives a track 20 units wide.
            Width = 10;
            IsStartLineNode = false;
            // 0 is the left edge, 1 the right edge and 0.5 the centre.
            RacingLinePos = 0.5f;
        }

        public Vector3 Position { get; set; }
        public float Width { get; set; }
        public bool IsStartLineNode { get; set; }
        public float RacingLinePos { get; set; }

        [XmlIgnore]
        public TrackNode Next { get; internal set; }
        [XmlIgnore]
        public TrackNode Previous { get; internal set; }

        [XmlIgnore]
        public Matrix Orientation
        {
            get
            {
                TrackNode next = Next;
                TrackNode prev = Previous;

                if (next == null || prev == null)
                {
                    // A node not yet wired into a ring gets an identity frame.
                    return Matrix.Identity;
                }

                Vector3 prevDir = Position - prev.Position;
                Vector3 nextDir = next.Position - Position;

                Vector3 up = Vector3.UnitY;
                // Adding the incoming and outgoing directions bisects the corner. Prev (0,0,0),
                // this (10,0,0) and next (10,0,10) give (10,0,10), which normalizes to about
                // (0.71,0,0.71).
                Vector3 forward = nextDir + prevDir;

                if (forward.LengthSquared() > 0.0001f)
                {
                    forward.Normalize();
                }
                else
                {
                    // When the two directions cancel or are zero, as for a single node linked to
                    // itself, forward falls back to world X.
                    forward = Vector3.UnitX;
                }

                Matrix m = Matrix.CreateWorld(Vector3.Zero, forward, up);
                return m;
            }
        }

        [XmlIgnore]
        public Matrix Transformation
        {
            get
            {
                Matrix mat = Orientation;
                mat.Translation = Position;
                return mat;
            }
        }

        [XmlIgnore]
        public Vector2 NodePos2D
        {
            get
            {
                return new Vector2(Position.X, Position.Z);
            }
        }

        [XmlIgnore]
        public Vector3 LeftPos
        {
            get
            {
                // Vector3.Left is local -X, so this edge lies Width along the frame's negative
                // Right axis. Each call recomputes Orientation from the neighbours.
                Vector3 offset = Vector3.Left * Width;
                Matrix mat = Transformation;
                return Vector3.Transform(offset, mat);
            }
        }

        [XmlIgnore]
        public Vector3 RightPos
        {
            get
            {
                Vector3 offset = Vector3.Right * Width;
                Matrix mat = Transformation;
                return Vector3.Transform(offset, mat);
            }
        }

        [XmlIgnore]
        public Vector2 LeftPos2D
        {
            get
            {
                Vector3 pos = LeftPos;
                return new Vector2(pos.X, pos.Z);
            }
        }

        [XmlIgnore]
        public Vector2 RightPos2D
        {
            get
            {
                Vector3 pos = RightPos;
                return new Vector2(pos.X, pos.Z);
            }
        }

        public void DebugRender(DrawHelper drawer)
        {
            Vector3 pos = Position;
            drawer.DrawPoint(pos, 0.5f, DebugTrackPointColor);

            Vector3 leftPos = LeftPos;
            Vector3 rightPos = RightPos;

            // Blends the edge points by RacingLinePos, following the 0-left, 1-right convention.
            Vector3 racingLinePos = RacingLinePos * rightPos + (1 - RacingLinePos) * leftPos;

            if (!IsStartLineNode)
            {
                drawer.DrawLine(leftPos, rightPos, DebugTrackColor);
            }
            else
            {
                Vector3 forward = Orientation.Forward;
                // A start-line node is drawn as a filled strip 0.2 units deep along its Forward
                // instead of a single line.
                Vector3 sideShift = 0.2f * forward;

                Vector3 v1 = leftPos + sideShift;
                Vector3 v2 = rightPos + sideShift;

                drawer.FillTriangle(new TriangleDesc(leftPos, rightPos, v2, DebugTrackColor));
                drawer.FillTriangle(new TriangleDesc(leftPos, v2, v1, DebugTrackColor));
            }

            TrackNode nextNode = Next;
            // Also draws the centre line, both edges and the racing line to the next node.
            if (nextNode != null)
            {
                Vector3 nextNodePos = nextNode.Position;
                Vector3 nextNodeLeftPos = nextNode.LeftPos;
                Vector3 nextNodeRightPos = nextNode.RightPos;

                Vector3 nextRacingLinePos = nextNode.RacingLinePos * nextNodeRightPos + (1 - nextNode.RacingLinePos) * nextNodeLeftPos;

                drawer.DrawLine(pos, nextNodePos, DebugTrackCenterColor);
                drawer.DrawLine(leftPos, nextNodeLeftPos, DebugTrackColor);
                drawer.DrawLine(rightPos, nextNodeRightPos, DebugTrackColor);
                drawer.DrawLine(racingLinePos, nextRacingLinePos, DebugTrackRacingLineColor);
            }
        }

        public Vector3 GetPointInNode(float u)
        {
            // u blends from left to right, so u 0.25 with edges at (-10,0,0) and (10,0,0) gives
            // (-5,0,0).
            Vector3 pt = LeftPos * (1 - u) + RightPos * u;
            return pt;
        }
    }
}
