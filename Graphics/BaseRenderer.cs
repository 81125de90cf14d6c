/*
 * Provides the shared base for a deferred-shading renderer: it owns the graphics device, content
 * manager, effects, sprite batch and a set of G-buffer render targets that derived renderers draw
 * into. LoadContent loads and configures the effects, CreateRenderTargets or
 * CreateMultiScreenRenderTargets allocates the targets, and SetUpScene stores the camera, light
 * and scene callbacks and builds the full-screen quad used by the later passes. Derived classes
 * drive a frame through the protected helpers. EdgeDetect writes contours into the edges target,
 * BlurTexture and IlluminateWithPostProcess draw full-screen quads into whatever target is bound,
 * and ApplyPostProcess combines the color target with those results. In multi-screen mode each
 * viewport has its own output target, and PresentMultiViewportScreen tiles these with black
 * dividers. The order of calls matters because each later step reads fields that an earlier step
 * fills.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Shared.Graphics;
using Shared.Utils;
using MiniRaceSetupInfo;

namespace Graphics
{
    /// <summary>
    /// Implements IRenderer and leaves the actual frame to derived classes: RenderMultiScreen is
    /// abstract and Render is an empty virtual.
    /// </summary>
    public abstract class BaseRenderer : IRenderer
    {
        #region Protected & fields
        /// <summary>
        /// Used for every target switch, clear and draw in this class; it is assigned once by the
        /// constructor through the Graphics property.
        /// </summary>
        protected GraphicsDevice graphicsDevice;
        protected ContentManager contentManager;

        // quality setup
        protected GraphicsSetUp    graphicsQualitySetup;

        // render settings
        protected RenderSettings renderSettings;

        // RTs for deferred shading
        protected RenderTarget2D colorPreAlphaRenderTarget;
        protected RenderTarget2D colorRenderTarget;
        protected RenderTarget2D normalDepthRenderTarget;
        /// <summary>
        /// Passed to the edge-detection effect as ColorIdTexture alongside the normal-depth target.
        /// </summary>
        protected RenderTarget2D colorIdTarget;
        /// <summary>
        /// Created with SurfaceFormat.Single, so each pixel holds one 32-bit float rather than a
        /// color.
        /// </summary>
        protected RenderTarget2D depthRenderTarget;
        protected RenderTarget2D lightingRenderTarget;
        /// <summary>
        /// Written by EdgeDetect and read by ApplyPostProcess as EdgesTexture.
        /// </summary>
        protected RenderTarget2D edgesRenderTarget;
        /// <summary>
        /// Null in single-screen mode; otherwise it holds one output target per viewport.
        /// ViewportWidth, ViewportHeight and PresentMultiViewportScreen depend on it.
        /// </summary>
        protected RenderTarget2D[] multiScreenTarget;

        // blank texture
        protected Texture2D blankSeparatorTexture;

        // effects
        protected Effect deferredEffect;
        protected Effect vehiclesEffect;
        protected Effect alphaEffect;
        protected Effect postProcessEffect;
        protected Effect edgeDetectEffect;
        protected Effect blurEffect;

        // SpriteBath
        protected SpriteBatch spriteBatch;

        // improve bluring
        protected VertexPositionTexture[] squareVertices;

        // begin/end render callbacks
        protected DirectionalLight light;
        /// <summary>
        /// Assigned by SetUpScene and read by OptimizedRenderScene for the View and Projection
        /// matrices; UnloadContent clears it.
        /// </summary>
        protected BaseCamera camera;
        protected RenderScene renderSceneCallback;
        protected RenderAlphaScene renderAlphaCallback;

        #endregion

        #region Properties
        public virtual GraphicsSetUp GraphicsQualitySetup { get { return graphicsQualitySetup; } protected set { graphicsQualitySetup = value; } }
        public virtual GraphicsDevice Graphics { get { return graphicsDevice; } protected set { graphicsDevice = value; } }
        public virtual ContentManager Content { get { return contentManager; } protected set { contentManager = value; } }
        public virtual RenderSettings RenderSettings { get { return renderSettings; } protected set { renderSettings = value; } }

        /// <summary>
        /// These expose the targets as Texture2D for sampling and return null until a render-target
        /// creation method has run.
        /// </summary>
        public Texture2D ColorPreAlphaRenderTarget { get { return colorPreAlphaRenderTarget; } }
        public Texture2D ColorRenderTargetTexture { get { return colorRenderTarget; } }
        public Texture2D ColorIdTargetTexture { get { return colorIdTarget; } }
        public Texture2D NormalDepthRenderTargetTexture { get { return normalDepthRenderTarget; } }
        public Texture2D DepthRenderTargetTexture { get { return depthRenderTarget; } }
        public Texture2D LightingRenderTargetTexture { get { return lightingRenderTarget; } }
        public Texture2D EdgesRenderTargetTexture { get { return edgesRenderTarget; } }

        public Effect RenderEffect { get { return deferredEffect; } }
        public Effect RenderAlphaEffect { get { return alphaEffect; } }
        public Effect VehiclesEffect { get { return vehiclesEffect; } }
        public SpriteBatch SpriteBatch { get { return spriteBatch; } }

        public virtual RenderScene RenderSceneCallback { get { return renderSceneCallback; } set { renderSceneCallback = value; } }
        public virtual RenderAlphaScene RenderAlphaCallback { get { return renderAlphaCallback; } set { renderAlphaCallback = value; } }

        /// <summary>
        /// Stays null from construction until SetUpScene or this setter assigns it.
        /// ApplyPostProcess and IlluminateWithPostProcess dereference it.
        /// </summary>
        public virtual DirectionalLight Light { get { return light; } set { light = value; } }

        public bool UpdateLightCameraOnRender { get; set; }

        // viewport proeprties.
        public virtual int ViewportWidth { get { return multiScreenTarget == null ? GraphicsQualitySetup.backBufferWidth : multiScreenTarget[0].Width; } }
        /// <summary>
        /// Example: after CreateMultiScreenRenderTargets(4, 640, 360), this returns 360 instead of
        /// the back-buffer height from GraphicsQualitySetup, and ViewportWidth returns 640.
        /// </summary>
        public virtual int ViewportHeight { get { return multiScreenTarget == null ? GraphicsQualitySetup.backBufferHeight : multiScreenTarget[0].Height; } }

        // empty player image
        protected Texture2D emptyPlayerTexture;
        /// <summary>
        /// Loaded in LoadContent and drawn in the bottom-right quadrant when exactly three
        /// viewports are presented.
        /// </summary>
        public Texture2D EmptyPlayerTexture  { get { return emptyPlayerTexture;} }
		#endregion

		#region Constructos & Destructors
		/// <summary>
		/// Only stores references here. No GPU resource exists until LoadContent and one of the
		/// render-target creation methods have run.
		/// </summary>
		public BaseRenderer(GraphicsDevice graphics, ContentManager content,
                            RenderSettings renderSettings, GraphicsSetUp qualitySetUp)
        {
            GraphicsQualitySetup = qualitySetUp;
            this.Graphics = graphics;
            this.Content = content;
            this.RenderSettings = renderSettings;
            this.light = null;
            // Defaults to true and is not read elsewhere in this class.
            UpdateLightCameraOnRender = true;
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// Renders the scene once per camera to the multi-screen render targets and presents them in the specified render target.
        /// </summary>
        public abstract void RenderMultiScreen(RenderTarget2D finalRenderTarget, List<BaseCamera> cameras, List<PairMeshTransform> shadowMapVisibleMeshes);
        #endregion

        #region Virtual methods
        /// <summary>
        /// Loads effects and other content that is required to render
        /// </summary>
        public virtual void LoadContent()
        {
            // All effects are loaded before any technique is chosen. Content.Load throws if an
            // asset is missing, which leaves the remaining fields unset.
            this.deferredEffect = this.Content.Load<Effect>("DeferredEffect");
            this.vehiclesEffect = this.Content.Load<Effect>("VehicleEffect");
            this.alphaEffect = this.Content.Load<Effect>("AlphaDeferredEffect");
            this.edgeDetectEffect = this.Content.Load<Effect>("ExtractContoursEffect");
            this.postProcessEffect = this.Content.Load<Effect>("PostprocessEffect");
            this.blurEffect = this.Content.Load<Effect>("BlurEffect");

            // Sets default techniques. postProcessEffect gets its technique in
            // OnUpdateRenderSettings or ApplyPostProcess, and blurEffect gets its technique in
            // BlurTexture.
            this.deferredEffect.CurrentTechnique = this.deferredEffect.Techniques["DeferredRenderingTexture"];
            this.vehiclesEffect.CurrentTechnique = this.vehiclesEffect.Techniques["DeferredRendering"];
            this.alphaEffect.CurrentTechnique = this.alphaEffect.Techniques["AlphaDeferredRender"];
            this.edgeDetectEffect.CurrentTechnique = this.edgeDetectEffect.Techniques["EdgeDetect"];

            this.spriteBatch = new SpriteBatch(this.Graphics);

            // A 4x4 white texture that PresentMultiViewportScreen tints black and stretches into
            // the viewport dividers.
            CreateBlankSeparatorTexture(this.Graphics, 4, 4);

            emptyPlayerTexture = this.Content.Load<Texture2D>(@"FrontEnd\Backgrounds\InitialScreen");
        }

        /// <summary>
        /// Unloads content to free memory
        /// </summary>
        public virtual void UnloadContent()
        {
            // Drops the references to the targets and effects. LoadContent and a creation method
            // must run again before rendering, because the helpers dereference these fields
            // without null checks.
            if (this.colorPreAlphaRenderTarget != null)
            {
                this.colorPreAlphaRenderTarget = null;
            }

            if (this.colorRenderTarget != null)
            {
                this.colorRenderTarget = null;
            }

            if (this.colorIdTarget != null)
            {
                this.colorIdTarget = null;
            }

            if (this.normalDepthRenderTarget != null)
            {
                this.normalDepthRenderTarget = null;
            }

            if (this.depthRenderTarget != null)
            {
                this.depthRenderTarget = null;
            }

            if (this.lightingRenderTarget != null)
            {
                this.lightingRenderTarget = null;
            }

            if (this.edgeDetectEffect != null)
            {
                this.edgeDetectEffect = null;
            }

            this.postProcessEffect = null;
            this.edgeDetectEffect = null;
            this.deferredEffect = null;
            this.vehiclesEffect = null;
            this.alphaEffect = null;
            this.blurEffect = null;

            // The null check lets UnloadContent be called a second time without disposing the same
            // sprite batch twice.
            if (this.spriteBatch != null)
            {
                this.spriteBatch.Dispose();
                this.spriteBatch = null;
            }

            // Cleared here, so SetUpScene must supply a camera again before OptimizedRenderScene
            // is used.
            this.camera = null;
        }

        /// <summary>
        /// Render targets needed for deferred shading and other effects are created.
        /// </summary>
        public virtual void CreateRenderTargets()
        {
            // The size comes from the quality setup, while the pixel format comes from the
            // device's presentation parameters.
            PresentationParameters pp = this.Graphics.PresentationParameters;
            int width = GraphicsQualitySetup.backBufferWidth;
            int height = GraphicsQualitySetup.backBufferHeight;

            // Only the two color targets get a 16-bit depth buffer. The others have none, so depth
            // testing has no effect while they are bound.
            this.colorPreAlphaRenderTarget = new RenderTarget2D(this.Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.Depth16);
            this.colorRenderTarget = new RenderTarget2D(this.Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.Depth16);
            this.colorIdTarget = new RenderTarget2D(this.Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.None);
            this.normalDepthRenderTarget = new RenderTarget2D(this.Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.None);
            this.depthRenderTarget = new RenderTarget2D(this.Graphics, width, height, false, SurfaceFormat.Single, DepthFormat.None);
            this.lightingRenderTarget = new RenderTarget2D(this.Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.None);
            this.edgesRenderTarget = new RenderTarget2D(this.Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.None);
            // Null marks single-screen mode, so ViewportWidth and ViewportHeight report the
            // back-buffer size from the quality setup.
            this.multiScreenTarget = null;
        }

        /// <summary>
        /// Render targets needed for multi-screen rendering and other effects are created.
        /// </summary>
        public virtual void CreateMultiScreenRenderTargets(int numViewports, int viewportWidth, int viewportHeight)
        {

            // The G-buffer targets are sized to one viewport rather than the screen. There is a
            // single set of them, shared by all viewports; only the finished images are kept per
            // viewport.
            PresentationParameters pp = this.Graphics.PresentationParameters;

            // parameters that depend on the viewport
            this.colorPreAlphaRenderTarget = new RenderTarget2D(this.Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.Depth16);
            this.colorRenderTarget = new RenderTarget2D(this.Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.Depth16);
            this.colorIdTarget = new RenderTarget2D(this.Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.None);
            this.normalDepthRenderTarget = new RenderTarget2D(this.Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.None);
            this.depthRenderTarget = new RenderTarget2D(this.Graphics, viewportWidth, viewportHeight, false, SurfaceFormat.Single, DepthFormat.None);
            this.lightingRenderTarget = new RenderTarget2D(this.Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.None);
            this.edgesRenderTarget = new RenderTarget2D(this.Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.None);

            // Example: numViewports 4 at 640x360 gives four 640x360 targets, which
            // PresentMultiViewportScreen tiles into a 1280x720 output.
            this.multiScreenTarget = new RenderTarget2D[numViewports];

            for (int i = 0; i < numViewports; ++i )
            {
                this.multiScreenTarget[i] = new RenderTarget2D(this.Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.None);
            }
        }

        /// <summary>
        /// Sets up the light, camera, render scene and blur effect for the rendering process.
        /// </summary>
        public virtual void SetUpScene(BaseCamera currentCamera, DirectionalLight light, RenderScene renderCallback, RenderAlphaScene renderAlphaCallback)
        {
            this.light = light;
            this.camera = currentCamera;
            this.renderSceneCallback = renderCallback;
            this.renderAlphaCallback = renderAlphaCallback;

            // Runs on every SetUpScene call and rebuilds the quad and blur parameters. blurEffect
            // must already have been loaded by LoadContent, or this dereferences null.
            SetUpBlurEffect();
        }

        /// <summary>
        /// The base version sizes its sample offsets from the shadow-map dimensions rather than the
        /// screen, so each offset steps one shadow-map texel.
        /// </summary>
        protected virtual void SetUpBlurEffect()
        {
            #region Blur Setup
            //
            // Under Development! Both 'Blur' and 'DOF' may not work as intended.
            //

            float width = DirectionalLight.ShadowMapWidth;
            float height = DirectionalLight.ShadowMapHeight;

            #region Gaussian Setup
            // Four clip-space corners in triangle-strip order cover the whole target with two
            // triangles. Texture v is 1 at the bottom (y = -1), so the sampled image is not
            // flipped vertically.
            this.squareVertices = new VertexPositionTexture[4];
            this.squareVertices[0] = new VertexPositionTexture(new Vector3(1.0f, -1.0f, 0f), new Vector2(1.0f, 1.0f));
            this.squareVertices[1] = new VertexPositionTexture(new Vector3(-1.0f, -1.0f, 0f), new Vector2(0.0f, 1.0f));
            this.squareVertices[2] = new VertexPositionTexture(new Vector3(1.0f, 1.0f, 0f), new Vector2(1.0f, 0.0f));
            this.squareVertices[3] = new VertexPositionTexture(new Vector3(-1.0f, 1.0f, 0f), new Vector2(0.0f, 0.0f));

            // One texel step in each axis; for a 1024-texel-wide map, tu is about 0.00098. The
            // nine offsets below form a 3x3 neighbourhood in row-major order, with the centre at
            // index 4.
            float tu = 1.0f / width;
            float tv = 1.0f / height;
            Vector2[] sampleOffsets = new Vector2[9];
            sampleOffsets[0] = new Vector2(-tu, -tv);
            sampleOffsets[1] = new Vector2(0, -tv);
            sampleOffsets[2] = new Vector2(tu, -tv);
            sampleOffsets[3] = new Vector2(-tu, 0);
            sampleOffsets[4] = new Vector2(0, 0);
            sampleOffsets[5] = new Vector2(tu, 0);
            sampleOffsets[6] = new Vector2(-tu, tv);
            sampleOffsets[7] = new Vector2(0, tv);
            sampleOffsets[8] = new Vector2(tu, tv);

            // Set sample offsets for the 3x3 gaussian blur
            this.blurEffect.Parameters["sampleOffsets"].SetValue(sampleOffsets);

            // Weights are in the same row-major order as the offsets. The loop below sums them to
            // 1+2+1+2+8+2+1+2+1 = 20, which is passed as totalWeight.
            float[] sampleWeights = new float[9] { 1, 2, 1, 
                                                   2, 8, 2, 
                                                   1, 2, 1  };

            float totalWeight = 0;
            foreach (float f in sampleWeights)
            {
                totalWeight += f;
            }

            this.blurEffect.Parameters["sampleWeights"].SetValue(sampleWeights);
            this.blurEffect.Parameters["totalWeight"].SetValue(totalWeight);
            #endregion
            #endregion
        }

        /// <summary>
        /// Updates the needed resources to proceed to the rendering instance
        /// </summary>
        /// <param name="elapsedInSecs">The elapsed time in seconds since the last update.</param>
        public virtual void Update(float elapsedInSecs) 
        {
          
        }

        /// <summary>
        /// Renders the visible meshes using deferred shading to the specified render target.
        /// </summary>
        public virtual void Render(RenderTarget2D finalRenderTarget, BaseCamera camera, List<PairMeshTransform> renderVisibleMeshes, List<PairMeshTransform> shadowMapVisibleMeshes)
        {

        }

        /// <summary>
        /// Renders the visible meshes using only the specified effect. This is less expensive than the deferred shading technique.
        /// </summary>
        /// <param name="effect">Effect that will be used to render visible meshes.</param>
        /// <param name="techniqueName">Technique name in the specified effect to use.</param>
        /// <param name="visibleMeshes">Meshes to be rendered.</param>
        /// <param name="parameters">Additional parameters to be passed to the effect.</param>
        public virtual void OptimizedRenderScene(Effect effect, string techniqueName, List<PairMeshTransform> visibleMeshes, List<PairParameterName> parameters)
        {
            // Uses black as the clear color when none is given.
            OptimizedRenderScene(effect, techniqueName, visibleMeshes, parameters, Color.Black);
        }

        /// <summary>
        /// Renders the visible meshes using only the specified effect. This is less expensive than the deferred shading technique.
        /// </summary>
        /// <param name="effect">Effect that will be used to render visible meshes.</param>
        /// <param name="techniqueName">Technique name in the specified effect to use.</param>
        /// <param name="visibleMeshes">Meshes to be rendered.</param>
        /// <param name="parameters">Additional parameters to be passed to the effect.</param>
        /// <param name="clearColor">Color used to clear render target.</param>
        public virtual void OptimizedRenderScene(Effect effect, string techniqueName, List<PairMeshTransform> visibleMeshes, List<PairParameterName> parameters, Color clearColor)
        {
            // The profiling start is matched on both exits, including the early return for an
            // empty list.
            Profiler.Instance.StartProfiling("OptimizedRenderScene", Color.LightSalmon);

            // The clear happens before the empty check, so an empty mesh list still leaves the
            // bound target cleared to clearColor.
            this.Graphics.Clear(clearColor);

            // nothing to render.
            if (visibleMeshes.Count == 0)
            {
                Profiler.Instance.EndProfiling("OptimizedRenderScene");
                return;
            }

            // Reads this.camera, which SetUpScene assigns, so SetUpScene must have run first.
            effect.Parameters["View"].SetValue(this.camera.ViewMatrix);
            effect.Parameters["Projection"].SetValue(this.camera.ProjMatrix);

            // Indexing techniques by name yields null for an unknown name, and in that case the
            // effect keeps whatever technique it already had.
            EffectTechnique newTechnique = effect.Techniques[techniqueName];
            if (newTechnique != null)
            {
                effect.CurrentTechnique = newTechnique;
            }

            // render scene
            foreach (PairMeshTransform data in visibleMeshes)
            {
                // set world transformation
                effect.Parameters["World"].SetValue(data.transform);

                // set additional parameters
                foreach (PairParameterName pair in parameters)
                {
                    // Extra parameters are reapplied for every mesh after World is set. They must
                    // be in place before the pass is applied below, or this mesh would not see
                    // them.
                    pair.SetParameterToShader(effect);
                }

                // render mesh
                ModelMesh mesh = data.mesh;
                // Only pass 0 is applied, once per mesh, after all parameters are set, because
                // Apply sends the current parameter values to the device. Further passes of a
                // multi-pass technique are not drawn.
                effect.CurrentTechnique.Passes[0].Apply();

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Each part can use its own buffers, so indices and vertices are rebound per
                    // part. VertexOffset shifts the base vertex, while StartIndex and
                    // PrimitiveCount select the triangles to draw.
                    this.Graphics.Indices = part.IndexBuffer;
                    this.Graphics.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    this.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                }
            }

            Profiler.Instance.EndProfiling("OptimizedRenderScene");
        }

        /// <summary>
        /// Applies post-rocessing to the image that it is being rendered
        /// </summary>
        protected virtual void ApplyPostProcess(int viewportWidth, int viewportHeight)
        {
            #region Cartoon rendering & post-process
            /*
             * The resulted image from the deferred shading process is then has a post-process applied that determines the render style
             * which can be toon-style or sobel operator (contours detection).
             */
            // set toon shader params
            EffectParameterCollection param = this.postProcessEffect.Parameters;
            // Reads the targets filled earlier in the frame (normal-depth, edges and lighting)
            // plus the light's blurred shadow map. The light must therefore be set, and those
            // passes should already have run.
            RenderSettings r = this.RenderSettings;

            // ScreenResolution uses the viewport size given by the caller, which can differ from
            // the size of the target being drawn to.
            Vector2 screenResolution = new Vector2(viewportWidth, viewportHeight);
            Texture2D normalDepthTexture = normalDepthRenderTarget;
            Texture2D contoursTexture = edgesRenderTarget;
            Texture2D lightingTexture = lightingRenderTarget;

            param["EdgeWidth"].SetValue(r.EdgeWidth);
            param["EdgeIntensity"].SetValue(r.EdgeIntensity);
            param["ScreenResolution"].SetValue(screenResolution);
            param["NormalDepthTexture"].SetValue(normalDepthTexture);
            param["EdgesTexture"].SetValue(contoursTexture);
            param["LightingTexture"].SetValue(lightingTexture);
            param["ShadowMapTexture"].SetValue(light.ShadowMapBlurredTexture);

            #region Set technique
            // Uses the same mapping as OnUpdateRenderSettings: contours select an Edge technique,
            // sharpening selects the Sharpen variant, and neither flag selects Normal.
            if (r.RenderContours)
            {
                if (r.EnableSharpenEffect)
                {
                    this.postProcessEffect.CurrentTechnique = this.postProcessEffect.Techniques["EdgeSharpen"];
                }
                else
                {
                    this.postProcessEffect.CurrentTechnique = this.postProcessEffect.Techniques["EdgeDetect"];
                }
            }
            else
            {
                if (r.EnableSharpenEffect)
                {
                    this.postProcessEffect.CurrentTechnique = this.postProcessEffect.Techniques["OnlySharpen"];
                }
                else
                {
                    this.postProcessEffect.CurrentTechnique = this.postProcessEffect.Techniques["Normal"];
                }
            }
            #endregion
            int targetWidth;
            int targetHeight;

            // The output size is that of the currently bound target, or of the back buffer when
            // none is bound.
            GetCurrentRenderTargetSize(out targetWidth, out targetHeight);

            // Immediate mode sends each sprite as it is drawn, so the post-process pass applied
            // after Begin is active for the single draw. Opaque overwrites the target without
            // blending.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            this.postProcessEffect.CurrentTechnique.Passes[0].Apply();
            // The color target is stretched over the whole output; for example, a 640x360 viewport
            // image drawn into a 1280x720 back buffer fills it completely.
            spriteBatch.Draw(colorRenderTarget, new Rectangle(0, 0, targetWidth, targetHeight), Color.White);
            spriteBatch.End();
            #endregion
        }

        /// <summary>
        /// Detect edge.
        /// </summary>
        protected void EdgeDetect()
        {
            #region Edge Detect
            // Uses the color target's size, which matches every G-buffer target because both
            // creation methods allocate them together at one size.
            Vector2 screenResolution = new Vector2(this.colorRenderTarget.Width, this.colorRenderTarget.Height);
            Texture2D idTexture = colorIdTarget;

            // set params for effect intrinsics
            this.edgeDetectEffect.Parameters["ScreenResolution"].SetValue(screenResolution);
            this.edgeDetectEffect.Parameters["ColorIdTexture"].SetValue(idTexture);

            // set target to edges, get edges
            this.Graphics.SetRenderTarget(this.edgesRenderTarget);
            // The target is cleared to white before drawing. It stays bound when the method
            // returns, so the caller must bind its next target itself.
            this.Graphics.Clear(Color.White);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            this.edgeDetectEffect.CurrentTechnique.Passes[0].Apply();
            // Drawn at the origin without scaling, which fills the edges target exactly because
            // both targets share one size.
            spriteBatch.Draw(normalDepthRenderTarget, Vector2.Zero, Color.White);
            spriteBatch.End();
            #endregion
        }

        /// <summary>
        /// Blur texture.
        /// </summary>
        protected void BlurTexture(Texture2D texture)
        {
            #region Blur
            //
            // Under Development. It might not work as intended
            // One example is the resulting DepthOfField texture, which does not seem to be right

            this.blurEffect.CurrentTechnique = this.blurEffect.Techniques["Blur"];
            // Draws into whatever target the caller has bound, using the quad and sample
            // parameters from SetUpBlurEffect, so SetUpScene must have run first.
            this.blurEffect.Parameters["Texture"].SetValue(texture);

            // Culling is turned off so the quad's winding cannot hide it. This rasterizer state
            // also stays set for later draws.
            this.Graphics.RasterizerState = RasterizerState.CullNone;
            this.Graphics.Clear(new Color(1.0f, 1.0f, 1.0f));
            this.blurEffect.CurrentTechnique.Passes[0].Apply();
            // Four strip vertices give two triangles that cover the full target.
            this.Graphics.DrawUserPrimitives(PrimitiveType.TriangleStrip, this.squareVertices, 0, 2);
            #endregion
        }

        /// <summary>
        /// Apply the illumination equation with soft shadows.
        /// </summary>
        protected void IlluminateWithPostProcess(Effect effect, Texture2D shadowMapTexture)
        {
            #region Lighting & soft shadow processing

            // The technique is switched on the passed-in effect and stays set after this method
            // returns.
            effect.CurrentTechnique = effect.Techniques["LightingPostProcess"];

            // Vector3 is a struct, so normalizing this copy leaves light.Direction unchanged. A
            // zero-length direction would produce NaN components.
            Vector3 direction = light.Direction;
            direction.Normalize();

            effect.Parameters["NormalDepthTexture"].SetValue(normalDepthRenderTarget);
            effect.Parameters["ShadowMapTexture"].SetValue(shadowMapTexture);
            effect.Parameters["LightDirection"].SetValue(direction);

            // Draws a full-screen quad over a black clear into the currently bound target, using
            // squareVertices from SetUpBlurEffect.
            this.Graphics.RasterizerState = RasterizerState.CullNone;
            this.Graphics.Clear(Color.Black);
            effect.CurrentTechnique.Passes[0].Apply();
            this.Graphics.DrawUserPrimitives(PrimitiveType.TriangleStrip, squareVertices, 0, 2);
            #endregion
        }

        /// <summary>
        /// Called when changes in render settings are done.
        /// </summary>
        public virtual void OnUpdateRenderSettings()
        {
            #region Post-Process & Cartoon
            /// toon effect parameters
            postProcessEffect.Parameters["ToonThresholds"].SetValue(this.RenderSettings.CartoonThresholds);
            // Settings are pushed into the effects once per change here, while ApplyPostProcess
            // sets EdgeWidth, EdgeIntensity and the technique again every frame. LoadContent must
            // have run first.
            postProcessEffect.Parameters["ToonBrightnessLevels"].SetValue(this.RenderSettings.CartoonIntensities);
            postProcessEffect.Parameters["EdgeIntensity"].SetValue(this.RenderSettings.EdgeIntensity);
            postProcessEffect.Parameters["EdgeWidth"].SetValue(this.RenderSettings.EdgeWidth);

            /// contour detection
            edgeDetectEffect.Parameters["EdgeIntensity"].SetValue(this.RenderSettings.EdgeIntensity);

            /// sharpen effect parameters
            postProcessEffect.Parameters["SharpenRadius"].SetValue(this.RenderSettings.SharpenRadius);
            postProcessEffect.Parameters["SharpenIntensity"].SetValue(this.RenderSettings.SharpenIntensity);
            postProcessEffect.Parameters["SharpenConvolutionMatrix"].SetValue(this.RenderSettings.SharpenConvolutionMatrix);

            // select technique
            if (this.RenderSettings.RenderContours && this.RenderSettings.EnableSharpenEffect)
            {
                // The two flags give four combinations, each mapped to one technique; for example,
                // contours on with sharpening off selects EdgeDetect.
                postProcessEffect.CurrentTechnique = postProcessEffect.Techniques["EdgeSharpen"];
            }
            else if (this.RenderSettings.RenderContours && !this.RenderSettings.EnableSharpenEffect)
            {
                postProcessEffect.CurrentTechnique = postProcessEffect.Techniques["EdgeDetect"];
            }
            else if (!this.RenderSettings.RenderContours && this.RenderSettings.EnableSharpenEffect)
            {
                postProcessEffect.CurrentTechnique = postProcessEffect.Techniques["OnlySharpen"];
            }
            else
            {
                postProcessEffect.CurrentTechnique = postProcessEffect.Techniques["Normal"];
            }

            #endregion
        }

        /// <summary>
        /// present one surface or 4 depending the selected viewport mode.
        /// </summary>
        /// <param name="numViewports"></param>
        protected void PresentMultiViewportScreen(int numViewports)
        {
            // Draws onto the currently bound target, so the tiles scale to its size rather than to
            // the viewport targets' size.
            int screenWidth;
            int screenHeight;
            GetCurrentRenderTargetSize(out screenWidth, out screenHeight);

            // Two viewports sit side by side at full height, and any other count uses a 2x2 grid.
            // Example: a 1280x720 output gives two 640x720 halves.
            if (numViewports == 2)
            {
                int viewWidth = screenWidth / 2;
                int viewHeight = screenHeight;

                spriteBatch.Begin();
                spriteBatch.Draw(multiScreenTarget[0], new Rectangle(0, 0, viewWidth, viewHeight), Color.White);
                spriteBatch.Draw(multiScreenTarget[1], new Rectangle(viewWidth, 0, viewWidth, viewHeight), Color.White);
                // The divider is 4 pixels wide, starting at viewWidth - 2, so it is centred on the split
                // line. It is drawn last so it covers the edges of both views.
                spriteBatch.Draw(blankSeparatorTexture, new Rectangle(viewWidth - 2, 0, 4, viewHeight), Color.Black);
                spriteBatch.End();
            }
            else
            {
                // Example: a 1280x720 output gives 640x360 quadrants, with targets 0, 1 and 2
                // filling the top-left, top-right and bottom-left.
                int viewWidth = screenWidth / 2;
                int viewHeight = screenHeight / 2;
                spriteBatch.Begin();
                spriteBatch.Draw(multiScreenTarget[0], new Rectangle(0, 0, viewWidth, viewHeight), Color.White);
                spriteBatch.Draw(multiScreenTarget[1], new Rectangle(viewWidth, 0, viewWidth, viewHeight), Color.White);
                spriteBatch.Draw(multiScreenTarget[2], new Rectangle(0, viewHeight, viewWidth, viewHeight), Color.White);
                if (numViewports == 4)
                {
                    spriteBatch.Draw(multiScreenTarget[3], new Rectangle(viewWidth, viewHeight, viewWidth, viewHeight), Color.White);
                }
                else
                {
                    // With three viewports, the bottom-right quadrant shows the empty-player image
                    // instead of a fourth view.
                    spriteBatch.Draw(emptyPlayerTexture, new Rectangle(viewWidth, viewHeight, viewWidth, viewHeight), Color.White);
                    
                }
                // Drawn after the tiles so they cover the seams. A 4-pixel bar centred on
                // viewWidth runs the full height, and another centred on viewHeight runs the full
                // width; at 640x360 these span x 638 to 641 and y 358 to 361.
                spriteBatch.Draw(blankSeparatorTexture, new Rectangle(viewWidth - 2, 0, 4, 2 * viewHeight), Color.Black);
                spriteBatch.Draw(blankSeparatorTexture, new Rectangle(0, viewHeight - 2, 2 * viewWidth, 4), Color.Black);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// create a blank texture to use for viewport separator in N-Player mode
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        protected void CreateBlankSeparatorTexture(GraphicsDevice graphics, int width, int height)
        {
            // Every texel is white, so the Color passed at draw time fully determines the
            // separator's color. Each call replaces blankSeparatorTexture.
            blankSeparatorTexture = new Texture2D(graphics, width, height);
            Color[] values = new Color[width * height];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Color.White;
            }
            blankSeparatorTexture.SetData(values);
        }

        /// <summary>
        /// Get size (in pixels) of current render target.
        /// </summary>
        protected void GetCurrentRenderTargetSize(out int targetViewportWidth, out int targetViewportHeight)
        {
            // Only the first binding is checked. When no target is bound the array is empty, and
            // the back-buffer size from the presentation parameters is used.
            RenderTargetBinding[] currentTargets = this.Graphics.GetRenderTargets();
            // The as cast yields null for a binding that is not a RenderTarget2D, which also falls
            // back to the back-buffer size.
            RenderTarget2D target = currentTargets.Length > 0 ? currentTargets[0].RenderTarget as RenderTarget2D : null;
            if (target != null)
            {
                targetViewportWidth = target.Width;
                targetViewportHeight = target.Height;
            }
            else
            {
                targetViewportWidth = this.Graphics.PresentationParameters.BackBufferWidth;
                targetViewportHeight = this.Graphics.PresentationParameters.BackBufferHeight;
            }
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Maps the two generic technique names to a concrete variant based on whether the effect's
        /// Texture parameter holds a texture; any other name is returned unchanged. Example:
        /// DeferredRendering with no texture set returns DeferredRenderingColor.
        /// </summary>
        static public string UpdateTechniqueName(string techniqueName, Effect effect)
        {
            if (techniqueName == "DeferredRendering")  // replace with the real techniques from DeferredEffect.fx
            {                
                // A null result means no texture is set, so the color-only variant is chosen.
                if(effect.Parameters["Texture"].GetValueTexture2D() == null)
                    return "DeferredRenderingColor";
                else
                    return "DeferredRenderingTexture";
            }

            if (techniqueName == "NonDeferredBasicRendering")  // replace with the real techniques from DeferredEffect.fx
            {
                if (effect.Parameters["Texture"].GetValueTexture2D() == null)
                    return "NonDeferredBasicRenderingColor";
                else
                    return "NonDeferredBasicRenderingTexture";
            }

            return techniqueName;
        }
        #endregion
    }
}
