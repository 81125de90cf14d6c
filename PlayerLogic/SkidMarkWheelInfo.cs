using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;
using Shared.Physics;

namespace PlayerLogic
{
     /// <summary>
     /// Builds the skid trace of one wheel as a triangle strip, two vertices per mark position, and
     /// hands finished strips to a SkidMarkBuffer.
     /// </summary>
     public class SkidMarkWheelInfo
     {
         /// <summary> Minimum time the car has to brake with one or all wheels to register a skid mark, to avoid skid traces for very short brake actions
         /// </summary>
         public const float MinTimeSlidingToRegisterSkidMark = 0.1f;
         
         /// <summary> Time the skid mark takes to fade in completly when it is created
         /// </summary>
         public const float FadeInTime = 0.05f;
         
         /// <summary> minimum sliding strength required to create a skid mark
         /// </summary>
         public const float MinSlidingStrength = 1.25f;
         
         /// <summary> With of a skid mark
         /// </summary>
         public const float SkidMarkWidth = 0.15f;

         /// <summary> Minimum distance to add a new mark (positions vertices where the trace is larger then this btw)
         /// </summary>
         public const float MinDistanceToAddMark = 1.0f;
         /// <summary>
         /// Squared so distances can be compared without a square root.
         /// </summary>
         public const float MinDistanceToAddMarkSq = MinDistanceToAddMark * MinDistanceToAddMark;

         /// <summary> Max amount of mark positions used to create the skid traces
         /// </summary>
         public const int MaxMarkPositions = 8;

         /// <summary> Flag wether the car is sliding (true) or not (false)
         /// </summary>
         private bool sliding;
         
         /// <summary> Time since the last mark point was set
         /// </summary>
         private float timeSinceLastMark;

         /// <summary> Time while car is sliding
         /// </summary>
         private float timeSliding;

         /// <summary> List of positions for the skid trace
         /// </summary>
         private List<Matrix> markPositions = new List<Matrix>(MaxMarkPositions);

         /// <summary>
         /// Create a new skid mark struct
         /// </summary>
         private SkidMark skidMark = new SkidMark();

         /// <summary>
         /// Sets up a new SkidMarkWheelInfo instance
         /// </summary>
         public SkidMarkWheelInfo()
         {
             // initialize skid mark struct
             skidMark.enabled = true;
             // Vertex capacity is two per mark position, 16 in all; when it is full the strip is
             // flushed.
             skidMark.numValidVertices = 0;
             skidMark.vertices = new VertexPositionColorTexture[MaxMarkPositions * 2];
             for (int i = 0; i < skidMark.vertices.Length; i++)
             {
                 // texture coordinates just pairs of 0, 1 (for each row) -> % modulo operator
                 float texU = (((i / 2) % 2) == 0) ? 0.0f : 1.0f;
                 // U alternates every pair of vertices (0,0,1,1,0,0...) and V alternates per
                 // vertex, so the texture repeats once per two mark positions.
                 float texV = ((i % 2) == 0) ? 0.0f : 1.0f;
                 skidMark.vertices[i].TextureCoordinate = new Vector2(texU, texV);
             }
         }

         /// <summary>
         /// Update the wheel info
         /// </summary>
         /// <param name="dt">Time passed since last frame</param>
         /// <param name="slidingStrength">slipping strength (0..3 for braking)</param>
         /// <param name="transform">Wheel matrix</param>
         /// <param name="buffer">Object to add a finished skid mark map to</param>
         /// <param name="valid">True/false wether wheel is valid (i.e. touches the ground) or false</param>
         public void Update(float dt, float slidingStrength, Matrix transform, SkidMarkBuffer buffer, bool valid)
         {
             // Set when the wheel jumped further than 5 m since the last mark; the trace then ends
             // instead of drawing a long streak.
             bool forceSlidingStop = false;

             // if we're already sliding on the ground => update states
             if (sliding)
             {
                 // check wether the wheel has moved a large distance since the last mark
                 Vector3 lastTrack = this.markPositions[markPositions.Count - 1].Translation;
                 // Safe while sliding, because starting a slide always adds one position and a
                 // flush or stop refills or clears it together with the flag.
                 Vector3 currentTrack = transform.Translation;
                 float distanceSqToLastTrack = Vector3.DistanceSquared(currentTrack, lastTrack);
                 forceSlidingStop = distanceSqToLastTrack > 5.0f * 5.0f;

                 // OK, wheel is sliding and touching the ground
                 // check for minimal distance to last track
                 if (valid && distanceSqToLastTrack >= SkidMarkWheelInfo.MinDistanceToAddMarkSq && !forceSlidingStop)
                 {
                     // check for fade in and fade out effects
                     float alpha = Math.Min(1.0f, timeSliding / FadeInTime);

                     // add new mark position and rebuild skid mark
                     markPositions.Add(transform);
                     // Only the new position gets vertices built here, so alpha affects just this
                     // segment and the fade-in applies to the first ones.
                     UpdateSkidMark(alpha);
                     timeSinceLastMark = 0;

                     // check for full skid mark - flush it, and create new section
                     if (skidMark.numValidVertices == skidMark.vertices.Length)
                     {
                         // find bounding sphere and add skid mark to scene
                         GenerateSkidMarkBoundingSphere();
                         buffer.AddSkidMark(skidMark);

                         // store final position
                         markPositions.Clear();
                         // The last position starts the next section, so consecutive strips join
                         // without a gap.
                         markPositions.Add(transform);
                         // Resetting to zero makes the next UpdateSkidMark rebuild the vertices of
                         // the carried-over first position.
                         skidMark.numValidVertices = 0;
                     }
                 }

                 // update states - if there are valid vertices available we already have sliding wheels - so update clock
                 if (skidMark.numValidVertices > 0)
                 {
                     // Clocks only run once vertices exist; until the first mark after the start,
                     // timeSliding stays zero.
                     this.timeSliding += dt;
                     this.timeSinceLastMark += dt;
                 }
             }

             // if wheel starts sliding - begin a new skid mark
             if (!sliding && slidingStrength >= SkidMarkWheelInfo.MinSlidingStrength)
             {
                 // add first mark record
                 markPositions.Add(transform);
                 // The first position has no vertices yet; they are built when the second position
                 // is added.
                 skidMark.numValidVertices = 0;

                 // OK, now we're sliding
                 sliding = true;
                 timeSliding = 0;

                 // done - exit method
                 return;
             }

             // Strips shorter than two vertices or the minimum sliding time are dropped without
             // being added to the buffer.
             if (sliding)
             {
                 // stop sliding condition
                 // - either wheel is not on the ground (valid==false)
                 // - slippping below min strength
                 // - wheel is sliding across a very large distance (another object - the car - has hit the wheel)
                 if (slidingStrength < SkidMarkWheelInfo.MinSlidingStrength || !valid || forceSlidingStop)
                 {
                     // at least two records are and last skid mark was long enough to add 
                     if (skidMark.numValidVertices > 1 && timeSliding > SkidMarkWheelInfo.MinTimeSlidingToRegisterSkidMark)
                     {
                         // OK, now let last entry fade out
                         FadeOutSkidMark();

                         // find bounding sphere and add skid mark to global list
                         GenerateSkidMarkBoundingSphere();
                         buffer.AddSkidMark(skidMark);
                     }

                     // "delete" all marks
                     markPositions.Clear();
                     skidMark.numValidVertices = 0;

                     // not "sliding" any more...
                     sliding = false;
                 }
             }
         }

         /// <summary>
         /// Render method to add primitives to the screen
         /// </summary>
         /// <param name="graphics">device to add draw operations to</param>
         public void Render(GraphicsDevice graphics)
         {
             // render triangle strip if valid mark is there
             if (skidMark.numValidVertices > 2)
                graphics.DrawUserPrimitives(
                    PrimitiveType.TriangleStrip,
                    skidMark.vertices,
                    0,
                    skidMark.numValidVertices - 2);
         }

         /// <summary>
         /// Creates the skid mark for the car with the input positions matrices
         /// </summary>
         /// <param name="alpha">Alpha value to add to the skid mark, f.i. for fading in / fading out effects</param>
         private void UpdateSkidMark(float alpha)
         {
             // if there are no tracks get out of here
             if (markPositions.Count == 0)
             {
                 // invalidate all vertices
                 skidMark.numValidVertices = 0;
                 // Example: with 3 positions and 4 valid vertices, startNumber is 2 and only index
                 // 2 writes vertices 4 and 5.
                 return;
             }

             // create skid mark vertices from the wheel tracks, continuing after the vertices already built
             int startNumber = skidMark.numValidVertices / 2;
             for (int i = startNumber; i < markPositions.Count; i++)
             {
                 // Width is taken along the matrix's Forward vector, the car's sideways axis,
                 // applied on both sides of the wheel, so the mark is 0.3 wide.
                 Vector3 right = markPositions[i].Translation + SkidMarkWidth * markPositions[i].Forward;
                 Vector3 left = markPositions[i].Translation - SkidMarkWidth * markPositions[i].Forward;

                 // add vertex positions
                 skidMark.vertices[2 * i].Color = new Color(1.0f, 1.0f, 1.0f, alpha);
                 skidMark.vertices[2 * i + 1].Color = new Color(1.0f, 1.0f, 1.0f, alpha);
                 
                 // offset vertices slightly along the Y axis
                 skidMark.vertices[2 * i].Position = right + new Vector3(0, -0.015f, 0);
                 skidMark.vertices[2 * i + 1].Position = left + new Vector3(0, -0.015f, 0);
             }

             // mark all vertices as valid - to be rendered
             skidMark.numValidVertices = 2 * markPositions.Count;
         }

         /// <summary>
         /// Generates a bounding sphere around the skid mark
         /// </summary>
         private void GenerateSkidMarkBoundingSphere()
         {
             // first find sphere center - the average of all mark positions
             Vector3 sphereCenter = markPositions[0].Translation;
             for (int i = 1; i < markPositions.Count; i++)
                 sphereCenter += markPositions[i].Translation;
             // The centre is the mean of the mark positions; the radius below is the farthest
             // position from it, so half the mark width lies outside the sphere.
             sphereCenter *= 1.0f / markPositions.Count;

             // now find max distance between this center and all positions
             float searchDistanceSq = 0;
             for (int i = 0; i < markPositions.Count; i++)
             {
                 float distanceSq = Vector3.DistanceSquared(sphereCenter, markPositions[i].Translation);
                 searchDistanceSq = Math.Max(searchDistanceSq, distanceSq);
             }

             // that's all
             skidMark.boundingSphere.Center = sphereCenter;
             skidMark.boundingSphere.Radius = (float)Math.Sqrt(searchDistanceSq);
         }

         /// <summary>
         /// Fade out skid marks
         /// </summary>
         private void FadeOutSkidMark()
         {
             if (skidMark.numValidVertices >= 2)
             {
                 // stop w/ transparency of last vertices
                 int lastVertex = skidMark.numValidVertices - 1;
                 // The final vertex pair becomes fully transparent, so the trace fades out across
                 // its last segment.
                 int lastButOneVertex = skidMark.numValidVertices - 2;
                 skidMark.vertices[lastVertex].Color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                 skidMark.vertices[lastButOneVertex].Color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
             }
         }
     }
}
