/*
 * Owns the skid-mark rendering resources and one SkidMarksPlayerState per player, and links them
 * to a shared SkidMarkBuffer. The expected order is the constructor, then LoadContent, which
 * creates the texture, effect, vertex buffer and skid-mark buffer. Each frame then runs Update,
 * which hands every player state its input and the buffer, then UpdateVisibility for each human
 * camera, then Render. Render draws with alpha blending, no culling, and depth testing without
 * depth writes, and afterwards puts back the device's previous states.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MiniRaceSetupInfo;
using Shared.Graphics;
using Shared.Physics;

namespace PlayerLogic
{
    public class SkidMarksManager
    {
        //Input
        private SkidMarksManagerInput input;
        public SkidMarksManagerInput Input { get { return input; } }

        //Rendering
        private GraphicsDevice graphics;
        private Effect effect;
        private BlendState blendState = BlendState.AlphaBlend;
        private RasterizerState rasterizerState = RasterizerState.CullNone;
        private DepthStencilState depthStencilState = new DepthStencilState();

        private VertexDeclaration vertexDeclaration;
        private DynamicVertexBuffer vertexBuffer;
        private Texture2D skidMarkTexture;
        public Texture2D SkidMarkTexture { get { return skidMarkTexture; } }
        /// <summary>
        /// The setter clones the given effect and binds whatever skidMarkTexture holds at that
        /// moment, so the clone only gets the texture if it is set after LoadContent. Parameters
        /// the effect lacks are skipped.
        /// </summary>
        public Effect Effect
        {
            get { return effect; }
            set
            {
                effect = value.Clone();
                if (effect.Parameters["TextureEnabled"] != null)
                {
                    effect.Parameters["TextureEnabled"].SetValue(true);
                }
                if (effect.Parameters["Texture"] != null)
                {
                    effect.Parameters["Texture"].SetValue(skidMarkTexture);
                }
            }
        }

        //Logic-related
        private SkidMarkBuffer skidMarksBuffer;
        private SkidMarksPlayerState[] playersInfo;

        public SkidMarksManager(RaceSetupInfo setupInfo)
        {
            graphics = setupInfo.Graphics;
            // The input and the player states are sized by NumberOfPlayers, while the visibility
            // lists created in LoadContent are sized by numHumanPlayer.
            input = new SkidMarksManagerInput(setupInfo.NumberOfPlayers);
            playersInfo = new SkidMarksPlayerState[setupInfo.NumberOfPlayers];
            for (int i = 0; i < setupInfo.NumberOfPlayers; i++)
            {
                playersInfo[i] = new SkidMarksPlayerState();
            }
        }

        public void LoadContent(ContentManager content, int numHumanPlayer)
        {
            skidMarkTexture = content.Load<Texture2D>("Vehicles/SkidMarkTexture");
            effect = content.Load<Effect>("AlphaDeferredEffect");
            effect.CurrentTechnique = effect.Techniques["AlphaDeferredRender"];

            if (effect != null && effect.Parameters["Texture"] != null)
            {
                effect.Parameters["Texture"].SetValue(skidMarkTexture);
            }

            vertexDeclaration = VertexPositionColorTexture.VertexDeclaration;
            // Room for 2048 slots of 16 vertices each, 32768 vertices in total.
            vertexBuffer = new DynamicVertexBuffer(graphics, typeof(VertexPositionColorTexture), SkidMarkBuffer.MaxSkidMarks * SkidMark.MaxVerticesPerSkidMark, BufferUsage.WriteOnly);

            //Create the skidmarks
            skidMarksBuffer = new SkidMarkBuffer(vertexBuffer, numHumanPlayer);
            // The loop uploads each slot's initial vertex array so the whole buffer holds defined
            // data before any mark is added.
            int vertexStride = vertexDeclaration.VertexStride;
            int offsetInBytes = 0;
            // Each skid mark fills its own slot of 16 vertices, as in SkidMarkBuffer.AddSkidMark.
            for (int i = 0; i < skidMarksBuffer.SkidMarks.Length; i++)
            {
                vertexBuffer.SetData<VertexPositionColorTexture>(offsetInBytes,
                skidMarksBuffer.SkidMarks[i].vertices,
                0, SkidMark.MaxVerticesPerSkidMark, vertexDeclaration.VertexStride,
                SetDataOptions.NoOverwrite);
                offsetInBytes += SkidMark.MaxVerticesPerSkidMark * vertexStride;
            }

            // Marks are hidden behind closer scene geometry but write no depth, so overlapping
            // translucent marks do not block one another.
            depthStencilState.DepthBufferEnable = true;
            depthStencilState.DepthBufferWriteEnable = false;
        }

        /// <summary>
        /// The vertex buffer made here is disposed; the rest is only dropped. After this call Update
        /// or Render would use null fields.
        /// </summary>
        public void UnloadContent()
        {
            input = null;
            graphics = null;
            effect = null;
            vertexBuffer.Dispose();
            vertexBuffer = null;
            skidMarkTexture = null;
            skidMarksBuffer = null;
            playersInfo = null;
        }

        /// <summary>
        /// Works on the input passed in, not on the object exposed by Input. Its playersInput must
        /// have at least one entry per player.
        /// </summary>
        public void Update(SkidMarksManagerInput input)
        {
            //Update Skidmarks
            skidMarksBuffer.Update(input.deltaTime);

            //Update info of each player
            for (int i = 0; i < playersInfo.Length; i++)
            {
                playersInfo[i].Update(input.deltaTime, input.playersInput[i], skidMarksBuffer);
            }
        }

        /// <summary>
        /// Saves the blend, rasterizer and depth states first so the device can be left as it was.
        /// </summary>
        public void Render(string techniqueName, BaseCamera camera, int humanPlayerIndex, Texture2D depthTexture, Texture2D screenRenderTexture)
        {
            BlendState oldBlendState = graphics.BlendState;
            RasterizerState oldRasterizerState = graphics.RasterizerState;
            DepthStencilState oldDepthStencilState = graphics.DepthStencilState;

            effect.Parameters["ViewProj"].SetValue(camera.ViewProjMatrix);
            // World is set to identity because the skid-mark vertices are stored in world space.
            effect.Parameters["World"].SetValue(Matrix.Identity);
            effect.Parameters["DepthTexture"].SetValue(depthTexture);
            effect.Parameters["RenderScreenTexture"].SetValue(screenRenderTexture);

            // The technique is chosen by name on each call, replacing the one set in LoadContent.
            effect.CurrentTechnique = effect.Techniques[techniqueName];

            graphics.BlendState = blendState;
            graphics.RasterizerState = rasterizerState;
            graphics.DepthStencilState = depthStencilState;

            // Pass 0 is applied once, before both the buffer draw and the player states' Render
            // calls.
            effect.CurrentTechnique.Passes[0].Apply();
            skidMarksBuffer.Render(graphics, humanPlayerIndex);

            for (int i = 0; i < playersInfo.Length; i++)
            {
                playersInfo[i].Render(graphics);
            }

            graphics.BlendState = oldBlendState;
            graphics.RasterizerState = oldRasterizerState;
            graphics.DepthStencilState = oldDepthStencilState;
        }

        /// <summary>
        /// Only disables every slot, so nothing from the buffer is drawn. The write position, the
        /// vertex buffer contents and the player states are left unchanged.
        /// </summary>
        public void Restart()
        {
            for (int i = 0; i < skidMarksBuffer.SkidMarks.Length; i++)
            {
                skidMarksBuffer.SkidMarks[i].enabled = false;
            }
        }

        /// <summary>
        /// Must be called for a human player before Render with the same index, since Render draws
        /// that player's last computed list.
        /// </summary>
        public void UpdateVisibility(BaseCamera camera, int humanPlayerIndex)
        {
            skidMarksBuffer.UpdateVisibility(camera, humanPlayerIndex);
        }
    }
}
