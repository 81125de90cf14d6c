/*
 * Draws a top-down overview of the track and the racers' positions as a small overlay. The
 * constructor builds everything that depends only on the track: a bounding box of node positions,
 * one shared vertex buffer for the track surface, edge lines and start line, the icon quad, and a
 * fixed view and orthographic projection sized from the box. LoadResources must run before Render,
 * because the icon textures are only set there. Each Render call shifts the stored projection so
 * that the track centre lands at a given screen pixel. It then draws the track and one icon per
 * player, with the viewing player's icon drawn last and turned to its heading.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using TrackLogic;
using PlayerLogic;
using MiniRaceSetupInfo;
using Shared.Input;


namespace MiniRaceGame
{
    public class MiniMap
    {
        private PlayerManager playerManager;
        private GraphicsDevice graphics;
        private BasicEffect iconsBasicEffect;
        private BlendState blendState;
        private Texture2D playerIcon, aiIcon;
        private VertexPositionTexture[] iconVertices;
        private BasicEffect trackBasicEffect;
        /// <summary>
        /// The track colours are half transparent, and they only show as translucent because Render
        /// switches to an alpha-blending state.
        /// </summary>
        private Color trackLineColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        private Color trackPolyColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        private Color trackWidthsColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        private VertexPositionColor[] trackLineVertices;
        private VertexPositionColor[] trackPolyVertices;
        private VertexPositionColor[] leftTrackWidthVertices;
        private VertexPositionColor[] rightTrackWidthVertices;
        private VertexPositionColor[] startLineVertices;
        /// <summary>
        /// Holds all track geometry back to back; the index fields below are the vertex offsets of
        /// each section within it, set by BuildVertexBuffer.
        /// </summary>
        private VertexBuffer vertexBuffer;
        /// <summary>
        /// Every vertex builder sizes its arrays from this count, so it must be set before
        /// BuildVertexBuffer runs.
        /// </summary>
        private int numNodes;
        private BoundingBox trackBBox;
        private int polyTrackIndex, racingLineIndex;
        private int leftTrackWidthsIndex, rightTrackWidthsIndex;
        private int startLineIndex;
        /// <summary>
        /// view stays fixed after construction; projection is built once, and its translation is
        /// then overwritten on every Render call.
        /// </summary>
        private Matrix projection, view;

        public MiniMap(GraphicsDevice graphics, Track track, PlayerManager playerManager)
        {
            this.graphics = graphics;
            this.playerManager = playerManager;
            // Order matters here: the effects need the device, numNodes must be known before the
            // box and vertex arrays are built, and the matrices are sized from the finished
            // bounding box. The track needs at least one node, since each builder reads Nodes[0]
            // to close its loop.
            CreateEffects();
            numNodes = track.TrackLogic.Nodes.Count;
            CreateTrackBBox(track);
            BuildVertexBuffer(track);
            CreateIconVertices();
            SetUpProjViewMatrices();
        }

        /// <summary>
        /// Must be called before Render; until then both icon textures are null.
        /// </summary>
        public void LoadResources(ContentManager content)
        {
            playerIcon = content.Load<Texture2D>("RaceHUD/MiniMap_PlayerIcon");
            aiIcon = content.Load<Texture2D>("RaceHUD/MiniMap_AIIcon");
        }

        /// <summary>
        /// Only drops references; after this Render can no longer be used, since the device and the
        /// track effect are gone.
        /// </summary>
        public void UnloadResources()
        {
            playerIcon = null;
            aiIcon = null;
            trackLineVertices = null;
            trackPolyVertices = null;
            leftTrackWidthVertices = null;
            rightTrackWidthVertices = null;
            vertexBuffer = null;
            graphics = null;
            trackBasicEffect = null;
        }

        private void CreateTrackBBox(Track track)
        {
            trackBBox = new BoundingBox();

            // Seeding Min and Max with the first node keeps the origin out of the box; a default
            // box starts at zero and would always include it. With no nodes the box stays at zero.
            if (numNodes > 0)
            {
                trackBBox.Min = track.TrackLogic.Nodes[0].Position;
                trackBBox.Max = trackBBox.Min;
            }

            for (int i = 0; i < numNodes; ++i)
            {
                // Node 0 is added again here, which changes nothing.
                AddToBoundingBox(ref trackBBox, track.TrackLogic.Nodes[i].Position);
            }
        }

        private void BuildVertexBuffer(Track track)
        {
            CreateRacingLineVertices(track);
            CreatePolyTrackVertices(track);
            CreateTrackWidthsVertices(track);
            CreateStartLineVertices(track);

            int vbSize = 0;
            // The total is 5 * numNodes + 7. For 10 nodes that is 11 racing line, 22 strip, 11 +
            // 11 width and 2 start line vertices, making 57.
            int numVertices = trackLineVertices.Length + trackPolyVertices.Length + leftTrackWidthVertices.Length + 
                              rightTrackWidthVertices.Length + startLineVertices.Length;
            vertexBuffer = new VertexBuffer(graphics, typeof(VertexPositionColor), numVertices, BufferUsage.WriteOnly);

            // Layout in vertices: strip at 0, then racing line, left widths, right widths and
            // start line. With 10 nodes the offsets are 0, 22, 33, 44 and 55.
            polyTrackIndex = vbSize;
            // In this overload the second argument is the start index within the source array, not
            // a buffer offset. The data lands at the buffer start, which matches polyTrackIndex
            // only because that index is 0.
            vertexBuffer.SetData<VertexPositionColor>(trackPolyVertices, vbSize, trackPolyVertices.Length);
            vbSize += trackPolyVertices.Length;
            int vertexSize = VertexPositionColor.VertexDeclaration.VertexStride;
            racingLineIndex = vbSize;
            // The later sections use the byte-offset overload, so each vertex offset is converted
            // to bytes with the vertex stride.
            vertexBuffer.SetData<VertexPositionColor>(vbSize * vertexSize,
                                                      trackLineVertices, 0,
                                                      trackLineVertices.Length, vertexSize);
            vbSize += trackLineVertices.Length;
            leftTrackWidthsIndex = vbSize;
            vertexBuffer.SetData<VertexPositionColor>(vbSize * vertexSize,
                                                      leftTrackWidthVertices, 0,
                                                      leftTrackWidthVertices.Length, vertexSize);
            vbSize += leftTrackWidthVertices.Length;
            rightTrackWidthsIndex = vbSize;
            vertexBuffer.SetData<VertexPositionColor>(vbSize * vertexSize,
                                                      rightTrackWidthVertices, 0,
                                                      rightTrackWidthVertices.Length, vertexSize);
            vbSize += rightTrackWidthVertices.Length;
            startLineIndex = vbSize;
            vertexBuffer.SetData<VertexPositionColor>(vbSize * vertexSize,
                                                      startLineVertices, 0,
                                                      startLineVertices.Length, vertexSize);
        }

        private void CreateRacingLineVertices(Track track)
        {
            // One extra slot repeats node 0, so a line strip through all entries closes the loop.
            trackLineVertices = new VertexPositionColor[numNodes + 1];

            for (int i = 0; i < numNodes; i++)
            {
                trackLineVertices[i].Position = track.TrackLogic.Nodes[i].Position;
                trackLineVertices[i].Color = trackLineColor;
            }

            trackLineVertices[numNodes].Position = track.TrackLogic.Nodes[0].Position;
            trackLineVertices[numNodes].Color = trackLineColor; 
        }

        private void CreatePolyTrackVertices(Track track)
        {
            // Right and left edges alternate per node so that a triangle strip fills the track
            // surface, with each pair after the first adding two triangles. The last pair repeats
            // node 0, so 3 nodes give 8 vertices and 6 triangles, matching the 2 * numNodes count
            // that RenderTrack draws.
            trackPolyVertices = new VertexPositionColor[2 * numNodes + 2];

            for (int i = 0; i < numNodes; i++)
            {
                trackPolyVertices[2 * i].Position = track.TrackLogic.Nodes[i].RightPos;
                trackPolyVertices[2 * i].Color = trackPolyColor;
                trackPolyVertices[2 * i + 1].Position = track.TrackLogic.Nodes[i].LeftPos;
                trackPolyVertices[2 * i + 1].Color = trackPolyColor;
            }

            trackPolyVertices[2 * numNodes].Position = track.TrackLogic.Nodes[0].RightPos;
            trackPolyVertices[2 * numNodes].Color = trackPolyColor;
            trackPolyVertices[2 * numNodes + 1].Position = track.TrackLogic.Nodes[0].LeftPos;
            trackPolyVertices[2 * numNodes + 1].Color = trackPolyColor; 
        }

        private void CreateTrackWidthsVertices(Track track)
        {
            // Each edge gets its own closed line strip of numNodes + 1 points, with node 0
            // repeated at the end.
            leftTrackWidthVertices = new VertexPositionColor[numNodes + 1];
            rightTrackWidthVertices = new VertexPositionColor[numNodes + 1];

            for (int i = 0; i < numNodes; i++)
            {
                leftTrackWidthVertices[i].Position = track.TrackLogic.Nodes[i].LeftPos;
                leftTrackWidthVertices[i].Color = trackWidthsColor;
                rightTrackWidthVertices[i].Position = track.TrackLogic.Nodes[i].RightPos;
                rightTrackWidthVertices[i].Color = trackWidthsColor;
            }

            leftTrackWidthVertices[numNodes].Position = track.TrackLogic.Nodes[0].LeftPos;
            leftTrackWidthVertices[numNodes].Color = trackWidthsColor;
            rightTrackWidthVertices[numNodes].Position = track.TrackLogic.Nodes[0].RightPos;
            rightTrackWidthVertices[numNodes].Color = trackWidthsColor; 
        }

        private void CreateStartLineVertices(Track track)
        {
            startLineVertices = new VertexPositionColor[2];

            TrackNode startNode = track.TrackLogic.Nodes[0];
            // This vector runs from the centre to the left edge at the start node. Scaling it by
            // 1.5 either way makes the line three of these long, reaching half a vector beyond the
            // left edge and the same distance on the mirrored side.
            Vector3 halfWidthVector = startNode.LeftPos - startNode.Position;

            startLineVertices[0].Position = startNode.Position + 1.5f * halfWidthVector;
            startLineVertices[1].Position = startNode.Position - 1.5f * halfWidthVector;
            startLineVertices[0].Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            startLineVertices[1].Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }

        private void SetUpProjViewMatrices()
        {
            // With more than two human players the view volume doubles, which halves the map's
            // size on screen.
            float orthoMultiplier = playerManager.PlayerInputManager.NumHumanPlayers <= 2 ? 1.0f : 2.0f;

            Vector3 trackCenter = 0.5f * (trackBBox.Min + trackBBox.Max);
            // The camera sits 100 units above the box centre looking straight down, with +Z as
            // screen up. With near 0 and far 200, only geometry within 100 units of the centre
            // height is kept.
            Vector3 camPos = trackCenter + 100 * Vector3.UnitY;

            view = Matrix.CreateLookAt(camPos,
                                       trackCenter,
                                       Vector3.UnitZ);
            float orthoWidth, orthoHeight;
            float ratio = (float)GameConstants.NativeGameWidth / GameConstants.NativeGameHeight;
            float bboxOrthoWidth = trackBBox.Max.X - trackBBox.Min.X;
            // Depth is multiplied by the screen ratio so both extents can be compared in width
            // units; the larger one decides the scale.
            float bboxOrthoHeight = ratio * (trackBBox.Max.Z - trackBBox.Min.Z);

            // The winning extent is enlarged five times, so the track fills about a fifth of the
            // view along that axis, and the other side follows the ratio. With a ratio of 2, a
            // track 200 wide and 150 deep compares 200 with 300, takes the else branch, and gets
            // height 750 and width 1500.
            if (bboxOrthoWidth > bboxOrthoHeight)
            {
                bboxOrthoWidth *= 5.0f;
                bboxOrthoHeight = bboxOrthoWidth / ratio;
            }
            else
            {
                // Back to the track's own depth, without the ratio used for the comparison.
                bboxOrthoHeight *= 5.0f / ratio;
                bboxOrthoWidth = bboxOrthoHeight * ratio;
            }
            orthoWidth = bboxOrthoWidth * orthoMultiplier;
            orthoHeight = bboxOrthoHeight * orthoMultiplier;

            projection = Matrix.CreateOrthographic(orthoWidth,
                                                   orthoHeight,
                                                   0.0f, 200.0f);
        }

        /// <summary>
        /// A 20 by 20 square in the XZ plane, ordered for a two-triangle strip. Its world size is
        /// fixed, so icons shrink on screen as the track, and with it the view volume, grows.
        /// Texture u runs along +Z and v against +X, turning the image a quarter turn from the
        /// quad's axes.
        /// </summary>
        private void CreateIconVertices()
        {
            iconVertices = new VertexPositionTexture[4];

            iconVertices[0].Position = new Vector3(-10, 0, -10);
            iconVertices[1].Position = new Vector3(10, 0, -10);
            iconVertices[2].Position = new Vector3(-10, 0, 10);
            iconVertices[3].Position = new Vector3(10, 0, 10);

            iconVertices[0].TextureCoordinate = new Vector2(0, 1);
            iconVertices[1].TextureCoordinate = new Vector2(0, 0);
            iconVertices[2].TextureCoordinate = new Vector2(1, 1);
            iconVertices[3].TextureCoordinate = new Vector2(1, 0); 
        }

        private void CreateEffects()
        {            
            // Track vertices are already in world space and carry their own colour, so world is
            // identity and lighting and texturing are off.
            trackBasicEffect = new BasicEffect(graphics);
            trackBasicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
            trackBasicEffect.AmbientLightColor = new Vector3(1.0f, 1.0f, 1.0f);
            trackBasicEffect.LightingEnabled = false;
            trackBasicEffect.World = Matrix.Identity;
            trackBasicEffect.TextureEnabled = false;
            trackBasicEffect.VertexColorEnabled = true;

            iconsBasicEffect = new BasicEffect(graphics);
            iconsBasicEffect.TextureEnabled = true;
            iconsBasicEffect.VertexColorEnabled = false;
            iconsBasicEffect.LightingEnabled = false;

            // HiDef gets a blend state built from source alpha and inverse source alpha for both
            // colour and alpha; other profiles use the built-in AlphaBlend state.
            if (graphics.GraphicsProfile == GraphicsProfile.HiDef)
            {
                blendState = new BlendState();
                blendState.AlphaDestinationBlend = Blend.InverseSourceAlpha;
                blendState.AlphaSourceBlend = Blend.SourceAlpha;
                blendState.ColorDestinationBlend = Blend.InverseSourceAlpha;
                blendState.ColorSourceBlend = Blend.SourceAlpha;
            }
            else
            {
                blendState = BlendState.AlphaBlend;
            }
        }

        /// <summary>
        /// x and y are pixel coordinates, in native game resolution, where the track centre should
        /// appear; playerIndex picks whose icon is drawn as the rotated player marker.
        /// </summary>
        public void Render(int x, int y, int playerIndex)
        {
            // Let's set the x, y position in the projection matrix
            float xFloat = (float)x / GameConstants.NativeGameWidth;
            // Pixels map to normalised device coordinates with y flipped: x = 0 gives -1, the full
            // width gives 1, and y = 0 gives 1 at the top. Because the projection is orthographic,
            // its translation row shifts the whole image by exactly these amounts.
            float orthoCenterX = 2.0f * xFloat - 1.0f;
            float yFloat = (float)y / GameConstants.NativeGameHeight;
            float orthoCenterY = 1.0f - 2.0f * yFloat;

            projection.Translation = new Vector3(orthoCenterX, orthoCenterY, 0.0f);
            
            // Only the blend state is restored afterwards. Depth testing is switched off so the
            // flat overlay draws over the scene and the icons stack in draw order.
            BlendState oldState = graphics.BlendState;

            graphics.BlendState = blendState;
            graphics.DepthStencilState = DepthStencilState.None;
            RenderTrack();
            RenderIcons(playerIndex);

            graphics.BlendState = oldState;
        }

        private void RenderTrack()
        {
            trackBasicEffect.View = view;
            trackBasicEffect.Projection = projection;

            // Render track vertices

            EffectPass pass = trackBasicEffect.CurrentTechnique.Passes[0];
            pass.Apply();

            // The draw calls below read sections of the shared buffer at the offsets set in
            // BuildVertexBuffer; each line strip draws one segment fewer than its vertex count.
            graphics.SetVertexBuffer(vertexBuffer);

            // Draw the poly track

            graphics.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2 * numNodes);

            // Draw the left/right track widths vertices
                        
            graphics.DrawPrimitives(PrimitiveType.LineStrip, leftTrackWidthsIndex, numNodes);
            graphics.DrawPrimitives(PrimitiveType.LineStrip, rightTrackWidthsIndex, numNodes);
            
            // Draw the start line

            graphics.DrawPrimitives(PrimitiveType.LineStrip, startLineIndex, 1);
        }

        private void RenderIcons(int playerIndex)
        {
            // playerIndex must be a valid index into Players.
            Player player = playerManager.Players[playerIndex];

            // Calculate player orientation
            float dot = Vector3.Dot(player.Orientation.Forward, Vector3.UnitY);

            Matrix playerWorld;

            // CreateWorld builds its axes from a cross product of forward and up. When forward is
            // almost parallel to +Y that product nears zero, so the right vector is used as
            // forward instead.
            if (Math.Abs(dot) < 0.99999f)
            {
                playerWorld = Matrix.CreateWorld(player.Position, player.Orientation.Forward, Vector3.UnitY);
            }
            else
            {
                playerWorld = Matrix.CreateWorld(player.Position, player.Orientation.Right, Vector3.UnitY);
            }

            iconsBasicEffect.View = view;
            iconsBasicEffect.Projection = projection;

            // Every other player shares the AI texture and gets only a translation, so those icons
            // are never rotated.
            iconsBasicEffect.Texture = aiIcon;

            for (int i = 0; i < playerManager.NumberOfPlayers; i++)
            {
                if (i != playerIndex)
                {
                    // draw the other players
                    iconsBasicEffect.World = Matrix.CreateTranslation(playerManager.Players[i].Position);

                    EffectPass iconPass = iconsBasicEffect.CurrentTechnique.Passes[0];
                    iconPass.Apply();

                    graphics.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, iconVertices, 0, 2);
                }
            }

            // Drawn last so that, with depth testing off, the viewing player's icon sits on top of
            // the others.
            iconsBasicEffect.Texture = playerIcon;
            iconsBasicEffect.World = playerWorld;

            EffectPass playerPass = iconsBasicEffect.CurrentTechnique.Passes[0];
            playerPass.Apply();

            // draw human player
            graphics.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, iconVertices, 0, 2);
        }
        
        /// <summary>
        /// Grows the box on each axis to include pos. The box is passed by ref because BoundingBox
        /// is a struct, and otherwise Min and Max would change only on a copy.
        /// </summary>
        private void AddToBoundingBox(ref BoundingBox bbox, Vector3 pos)
        {
            if (pos.X < bbox.Min.X)
            {
                bbox.Min.X = pos.X;
            }

            if (pos.X > bbox.Max.X)
            {
                bbox.Max.X = pos.X;
            }

            if (pos.Y < bbox.Min.Y)
            {
                bbox.Min.Y = pos.Y;
            }

            if (pos.Y > bbox.Max.Y)
            {
                bbox.Max.Y = pos.Y;
            }

            if (pos.Z < bbox.Min.Z)
            {
                bbox.Min.Z = pos.Z;
            }

            if (pos.Z > bbox.Max.Z)
            {
                bbox.Max.Z = pos.Z;
            }
        }
    }
}
