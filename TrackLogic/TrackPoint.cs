/*
 * Tracks a location on the track as a link plus u across the track and v along it, and moves that
 * location. It can be placed by searching all links for the closest one, or refreshed cheaply by
 * checking the current link and a few following ones. It can also be advanced forward or backward
 * by a distance, crossing into neighbouring links through NextLink or a search of the track's
 * links. Lap distance and offsets from the racing line are derived from the current link and
 * coordinates.
 */
using Microsoft.Xna.Framework;
using Shared.Graphics;
using Shared.Utils;

namespace TrackLogic
{
    public class TrackPoint
    {
        /// <summary>
        /// This count includes the current link, so the current link and the three after it are
        /// checked.
        /// </summary>
        public const int MaxNumberOfLinksForwardToLookWhenUpdatingNode = 4;

        private TrackLink link;
        private float u;
        private float v;

        public TrackLink Link { get { return link; } }
        public float U { get { return u; } set { u = value; } }
        public float V { get { return v; } set { v = value; } }

        public float RacingLineUPos
        {
            get
            {
                float n1 = link.Node1.RacingLinePos;
                float n2 = link.Node2.RacingLinePos;
                // The racing-line fraction, interpolated between the two nodes by v.
                float uPos = (1 - v) * n1 + v * n2;
                return uPos;
            }
        }

        public Vector3 Pos
        {
            get
            {
                return link.GetPos(u, v);
            }
        }

        /// <summary>
        /// Empty constructor, set will be called later
        /// </summary>
        public TrackPoint() { }

        public TrackPoint(TrackLink link, float u, float v) 
        { 
            Set(link, u, v);
        }

        public TrackPoint(TrackLogic track, Vector3 pos)
        {
            Set(track, pos);
        }

        public void Set(TrackLink link, float u, float v)
        {
            this.link = link;
            this.u = u;
            this.v = v;
        }

        public void Set(TrackLogic track, Vector3 pos)
        {
            float minDist = float.MaxValue;
            TrackLink closestLink = null;

            foreach (TrackLink link in track.Links)
            {
                float dist = link.DistanceToLink(pos);

                // The strict comparison keeps the first link on ties. With no links, link stays
                // null and u and v are 0.
                if (dist < minDist)
                {
                    closestLink = link;
                    minDist = dist;
                }
            }

            link = closestLink;
            u = 0;
            v = 0;

            if (closestLink != null)
            {
                // Stored as returned, so u and v can fall outside 0..1, including (-1,-1).
                Vector2 uv = link.CalculateUVCoordinates(pos);
                u = uv.X;
                v = uv.Y;
            }
        }

        public void UpdatePoint(Vector3 pos)
        {
            if (link == null) return;

            Vector2 uv = link.CalculateUVCoordinates(pos);
            // Fast path for a position that still lies within the current link.
            if (uv.X >= 0 && uv.X <= 1 && uv.Y >= 0 && uv.Y <= 1)
            {
                u = uv.X;
                v = uv.Y;
                return;
            }

            TrackLink closestLink = link;
            float minDist = float.MaxValue;

            TrackLink curr = link;
            for (int i = 0; i < MaxNumberOfLinksForwardToLookWhenUpdatingNode; ++i)
            {
                float dist = curr.DistanceToLink(pos);
                if (minDist > dist)
                {
                    closestLink = curr;
                    minDist = dist;
                }
                // A link that contains the position ends the search early. The search only runs
                // forward, so a position behind the current link keeps the current link when it is
                // the nearest.
                if (minDist == 0) break;
                curr = curr.NextLink;
            }

            link = closestLink;
            uv = link.CalculateUVCoordinates(pos);
            u = uv.X;
            v = uv.Y;
        }

        public void MoveForwardInTrack(float distance)
        {
            if (link == null) return;

            float distLeft = distance;
            while (distLeft > 0)
            {
                // w is the distance left to the end of the current link. With length 20, v 0.5 and
                // distance 15, the point moves to the next link with 5 left, and a next link of
                // length 10 ends at v 0.5. Zero or negative distances do nothing.
                float w = (1 - v) * link.Length;
                if (w > distLeft)
                {
                    float delta = distLeft / link.Length;
                    v = v + delta;
                    distLeft = 0;
                }
                else
                {
                    link = link.NextLink;
                    v = 0;
                    distLeft -= w;
                }
            }
        }

        public void MoveBackwardInTrack(TrackLogic track, float distance)
        {
            MoveBackwardInTrack(track, distance, true);
        }

        public void MoveBackwardInTrack(TrackLogic track, float distance, bool allowCrossStartLine)
        {
            if (link == null) return;

            // A positive distance moves forward, so backward movement takes a negative distance.
            if (distance > 0)
            {
                MoveForwardInTrack(distance);
                return;
            }

            float distLeft = -distance;
            while (distLeft > 0)
            {
                float w = v * link.Length;
                if (w > distLeft)
                {
                    float delta = distLeft / link.Length;
                    v = v - delta;
                    distLeft = 0;
                }
                else
                {
                    // At the first link, with crossing disallowed, the rest of the distance is
                    // dropped and v stays where it was.
                    if (!allowCrossStartLine && link == track.Links[0])
                    {
                        distLeft = 0;
                    }
                    else
                    {
                        TrackLink prevLink = link;
                        // The previous link is found by scanning for the one whose NextLink is the
                        // current link.
                        foreach (var l in track.Links)
                        {
                            if (l.NextLink == link)
                            {
                                prevLink = l;
                                break;
                            }
                        }
                        link = prevLink;
                        v = 1;
                        distLeft -= w;
                    }
                }
            }
        }

        public float GetLapDistance()
        {
            // A link starting at 30 with length 20, at v 0.25, gives 35. This requires a link to
            // be set.
            float dist = link.LengthOfTrackAtBeginningOfLink + v * link.Length;
            return dist;
        }

        public float GetUDistToRacingLine()
        {
            float deltaU = u - RacingLineUPos;
            return deltaU;
        }

        public void SetUPosRespectToRacingLine(float uPos)
        {
            u = MathHelper.Clamp(RacingLineUPos + uPos, 0, 1);
        }
    }
}
