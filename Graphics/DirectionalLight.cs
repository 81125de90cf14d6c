/*
 * Renders shadows for one directional light in passes. The constructor sizes the light-view
 * targets from the shadows quality setting, loads the light and blur effects, and fits an
 * orthographic light camera around the whole scene box. Each frame, UpdateLightCamera or
 * UpdateLightCameraAllScene refits that camera. CreateShadowMap then draws depth from the light
 * into the light-view targets, and both of its paths leave the result in LightViewBlurredTexture.
 * RenderShadowMap or RenderShadowMapWithGBuffer reads that texture to write a screen-sized shadow
 * image, and BlurShadowMap can soften it. The light camera and a scratch array of eight corners
 * are shared by the camera-fitting methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Shared.Graphics;
using Shared.Utils;
using BoundingFrustum = Microsoft.Xna.Framework.BoundingFrustum;

namespace Graphics
{
    public class DirectionalLight
    {
        public const int HighShadowsTextureSize = 2048;
        public const int MediumShadowsTextureSize = 1024;
        public const int LowShadowsTextureSize = 512;
        public const int RandomNumbersTextureWidth = 256;
        public const int RandomNumbersTextureHeight = 256;
        
        #region Properties

        /// <summary>
        /// Backed by a static field, so every instance shares one light-view size, and the last
        /// instance constructed sets it for all.
        /// </summary>
        public static int ShadowMapWidth
        {
            get { return DirectionalLight.shadowMapWidth; }
            protected set { DirectionalLight.shadowMapWidth = value; }
        }

        public static int ShadowMapHeight
        {
            get { return DirectionalLight.shadowMapHeight; }
            protected set { DirectionalLight.shadowMapHeight = value; }
        }

        /// <summary>
        /// Read when the light camera is fitted and when effect parameters are pushed, so a new
        /// value takes effect on the next call to those methods.
        /// </summary>
        public Vector3 Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }

        public Color Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        /// <summary>
        /// Only read by the camera-fitting methods; changing it does not refit the light camera by
        /// itself.
        /// </summary>
        public BoundingBox SceneBoundingBox
        {
            get { return this.sceneBoundingBox; }
            set { this.sceneBoundingBox = value; }
        }

        /// <summary>
        /// Replaced by UpdateLightCamera and cleared to null by UpdateLightCameraAllScene;
        /// RenderShadowMapWithGBuffer reads its view and projection matrices.
        /// </summary>
        public BaseCamera Camera
        {
            get { return this.camera; }
            set { this.camera = value; }
        }

        public OrthographicCamera LightCamera
        {
            get { return this.lightCamera; }
        }

        /// <summary>
        /// Holds the unblurred light-view depth only on the blurred path; the non-blurred path
        /// writes straight into LightViewBlurredTexture.
        /// </summary>
        public Texture2D LightViewTexture
        {
            get { return this.lightViewRenderTarget; }
        }

        /// <summary>
        /// The light-view result both CreateShadowMap paths produce, and the texture the
        /// screen-space shadow passes sample.
        /// </summary>
        public Texture2D LightViewBlurredTexture
        {
            get { return this.lightViewBlurredRenderTarget; }
        }

        public Texture2D ShadowMapTexture
        {
            get { return this.shadowMapRenderTarget; }
        }

        public Texture2D ShadowMapBlurredTexture
        {
            get { return this.shadowMapBlurredRenderTarget; }
        }

        /// <summary>
        /// A 256 by 256 texture of random RGBA values, filled once at construction.
        /// </summary>
        public Texture2D RandomValuesTexture
        {
            get { return this.randomValuesTexture; }
        }

        public Effect LightEffect
        {
            get { return this.lightEffect; }
        }

        private GraphicsDevice Graphics
        {
            get { return this.graphics; }
        }

        #endregion

        #region Constructors and Initialization


        /// <summary>
        /// The camera must be non-null, because its view-projection matrix seeds the frustum and
        /// Init needs the renderer's quality setup. For that reason every field is assigned before
        /// Init runs.
        /// </summary>
        public DirectionalLight(GraphicsDevice graphics, ContentManager content, Vector3 direction, Color color, BoundingBox sceneBBox, BaseCamera camera, BaseRenderer renderer)
        {
            this.graphics = graphics;

            this.direction = direction;
            this.color = color;
            this.sceneBoundingBox = sceneBBox;

            this.camera = camera;
            this.renderer = renderer;

            // The frustum object is built once here and then reused, with only its matrix
            // reassigned in UpdateLightCamera.
            this.cameraFrustum = new BoundingFrustum(camera.ViewProjMatrix);

            this.Init(content);
        }

        private void Init(ContentManager content)
        {
            // Has to run before the light-view targets are created below, because their size comes
            // from the static width and height it sets.
            this.SetUpShadowsQuality(renderer.GraphicsQualitySetup.shadowsQuality);

            this.lightEffect = content.Load<Effect>("DirectionalLightEffect");
            this.blurEffect = content.Load<Effect>("BlurEffect");
             
            SurfaceFormat format = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format;

            // The light-view targets store a single float channel per texel with a 24-bit depth
            // buffer, at the shadow-quality size.
            this.lightViewRenderTarget = new RenderTarget2D(this.Graphics, ShadowMapWidth, ShadowMapHeight, false, SurfaceFormat.Single, DepthFormat.Depth24);
            this.lightViewBlurredRenderTarget = new RenderTarget2D(this.Graphics, ShadowMapWidth, ShadowMapHeight, false, SurfaceFormat.Single, DepthFormat.Depth24);

            PresentationParameters presParams = Graphics.PresentationParameters;
            int width = renderer.ViewportWidth;
            int height = renderer.ViewportHeight;
            // The shadow-map targets match the renderer's viewport instead, so they line up pixel
            // for pixel with the screen.
            this.shadowMapRenderTarget = new RenderTarget2D(this.Graphics, width, height, false, presParams.BackBufferFormat, DepthFormat.Depth24);
            this.shadowMapBlurredRenderTarget = new RenderTarget2D(this.Graphics, width, height, false, presParams.BackBufferFormat, DepthFormat.Depth24);

            this.CreateRandomNumbersTexture();

            // Depends on sceneBoundingBox and direction being set. The first camera covers the
            // whole scene box.
            this.lightCamera = this.CreateLightCamera();

            // Two clip-space triangles in strip order cover the full screen from -1 to 1. V is
            // flipped, so clip-space top (y = 1) samples texture row 0.
            this.squareVertices = new VertexPositionTexture[] {
                new VertexPositionTexture( new Vector3(1.0f, -1.0f, 0), new Vector2(1, 1) ),
                new VertexPositionTexture( new Vector3(-1.0f, -1.0f, 0), new Vector2(0, 1) ),
                new VertexPositionTexture( new Vector3(1.0f, 1.0f, 0), new Vector2(1, 0) ),
                new VertexPositionTexture( new Vector3(-1.0f, 1.0f, 0), new Vector2(0, 0) )};

            // The blur offsets are one light-view texel apart. For example, at the High size of
            // 2048, dx = dy = 1/2048, about 0.00049.
            float dx = 1.0f / ShadowMapWidth, dy = 1.0f / ShadowMapHeight;
            Vector2[] sampleOffsets =
            {
                new Vector2( -dx, -dy ),new Vector2( 0, -dy ),new Vector2( dx, -dy ),
                new Vector2( -dx, 0 ),new Vector2( 0, 0 ),new Vector2( dx, 0 ),
                new Vector2( -dx, dy ),new Vector2( 0, dy ),new Vector2( dx, dy )
            };
            this.blurEffect.Parameters["sampleOffsets"].SetValue(sampleOffsets);

            // A 3x3 kernel whose weights add up to 20, so the center texel gets 8/20 = 0.4 of the
            // result and each corner gets 1/20.
            var weights = new float[] { 1, 2, 1, 2, 8, 2, 1, 2, 1 };
            float totalWeight = 0;
            foreach (float w in weights)
            {
                totalWeight += w;
            }

            this.blurEffect.Parameters["sampleWeights"].SetValue(weights);
            this.blurEffect.Parameters["totalWeight"].SetValue(totalWeight);
        }

        /// <summary>
        /// Can be called more than once, since each resource is null-checked and then cleared. The
        /// effects came from the ContentManager and are only dropped, not disposed.
        /// </summary>
        public void Dispose()
        {
            if (this.lightViewRenderTarget != null)
            {
                this.lightViewRenderTarget.Dispose();
                this.lightViewRenderTarget = null;
            }

            if (this.lightViewBlurredRenderTarget != null)
            {
                this.lightViewBlurredRenderTarget.Dispose();
                this.lightViewBlurredRenderTarget = null;
            }

            if (this.shadowMapRenderTarget != null)
            {
                this.shadowMapRenderTarget.Dispose();
                this.shadowMapRenderTarget = null;
            }

            if (this.shadowMapBlurredRenderTarget != null)
            {
                this.shadowMapBlurredRenderTarget.Dispose();
                this.shadowMapBlurredRenderTarget = null;
            }

            if (this.randomValuesTexture != null)
            {
                this.randomValuesTexture.Dispose();
                this.randomValuesTexture = null;
            }

            this.blurEffect = null;
            this.squareVertices = null;
            this.lightCamera = null;
            this.graphics = null;
            this.camera = null;
        }

        /// <summary>
        /// A quality value that matches no case leaves the current static size unchanged. The
        /// default size is High (2048).
        /// </summary>
        private void SetUpShadowsQuality(MiniRaceSetupInfo.GraphicsSetUp.ShadowsQuality quality)
        {
            switch (quality)
            {
                case MiniRaceSetupInfo.GraphicsSetUp.ShadowsQuality.Low:
                    DirectionalLight.shadowMapWidth = LowShadowsTextureSize;
                    DirectionalLight.shadowMapHeight = LowShadowsTextureSize;
                    break;
                case MiniRaceSetupInfo.GraphicsSetUp.ShadowsQuality.Medium:
                    DirectionalLight.shadowMapWidth = MediumShadowsTextureSize;
                    DirectionalLight.shadowMapHeight = MediumShadowsTextureSize;
                    break;
                case MiniRaceSetupInfo.GraphicsSetUp.ShadowsQuality.High:
                    DirectionalLight.shadowMapWidth = HighShadowsTextureSize;
                    DirectionalLight.shadowMapHeight = HighShadowsTextureSize;
                    break;
            }
        }
        #endregion

        #region Public

        /// <summary>
        /// Scratch array reused by all three camera-fitting methods. UpdateLightCamera fills it
        /// first with the game frustum's corners and then with the clipped scene box.
        /// </summary>
        private Vector3[] lightCameraFrustumCorners = new Vector3[8];
        private Plane frustumBottomPlane = new Plane();
        private Line frustumBottomLine = new Line();
        
        /// <summary>
        /// Transforms the scene box corners into a look-at space along the light and takes their
        /// bounds there. For example, with lightDir (0,0,-1) and a box from (0,0,0) to (10,4,20),
        /// the result is Width 10, Height 4 and Distance 10, with Center (5,2,10).
        /// </summary>
        private OrthographicCamera CreateLightCamera()
        {
            Vector3 sceneMin = this.sceneBoundingBox.Min;
            Vector3 sceneMax = this.sceneBoundingBox.Max;

            BoundingBox sceneBBox = new BoundingBox(sceneMin, sceneMax);
            sceneBBox.GetCorners(lightCameraFrustumCorners);

            Vector3 lightDir = direction;

            // The eye sits at the origin and only the rotation matters. Direction must not be
            // parallel to Vector3.Up, or the look-at basis is degenerate.
            Matrix lightView = Matrix.CreateLookAt(Vector3.Zero, -lightDir, Vector3.Up);
            for (int i = 0; i < lightCameraFrustumCorners.Length; i++)
                lightCameraFrustumCorners[i] = Vector3.Transform(lightCameraFrustumCorners[i], lightView);

            BoundingBox transformedSceneBBox = BoundingBox.CreateFromPoints(lightCameraFrustumCorners);
            Vector3 bboxSize = transformedSceneBBox.Max - transformedSceneBBox.Min;
            Vector3 halfBBSize = bboxSize * 0.5f;

            //  Create the orthographic camera for rendering the shadow map
            Vector3 lightCameraPosition = transformedSceneBBox.Min + halfBBSize;
            // Minimum Z in this space is the box face lying furthest against the light direction,
            // so the position starts on that face, centered in X and Y.
            lightCameraPosition.Z = transformedSceneBBox.Min.Z;

            // We need the position back in world coordinates so we transform 
            // the light position by the inverse of the lights transformation matrix
            lightCameraPosition = Vector3.Transform(
                lightCameraPosition,
                Matrix.Invert(lightView));

            OrthographicCamera shadowMapCamera = new OrthographicCamera();
            shadowMapCamera.Direction = lightDir;
            // Steps half the box depth along lightDir. This lands at mid-depth only when Direction
            // has unit length; otherwise the step scales with its length.
            shadowMapCamera.Center = lightCameraPosition + halfBBSize.Z * lightDir;
            shadowMapCamera.Width = bboxSize.X;
            shadowMapCamera.Height = bboxSize.Y;
            shadowMapCamera.Distance = halfBBSize.Z;
            return shadowMapCamera;
        }

        /// <summary>
        /// new Random() is unseeded, so the values differ from run to run. Each float in [0,1) is
        /// quantized to a byte by Color.
        /// </summary>
        private void CreateRandomNumbersTexture()
        {
            Random random = new Random();
            this.randomValuesTexture = new Texture2D(Graphics, DirectionalLight.RandomNumbersTextureWidth, DirectionalLight.RandomNumbersTextureHeight);
            Color[] textureData = new Color[DirectionalLight.RandomNumbersTextureWidth * DirectionalLight.RandomNumbersTextureHeight];

            for (int i = 0; i < textureData.Length; ++i)
                textureData[i] = new Color((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble());

            this.randomValuesTexture.SetData<Color>(textureData);
        }

        /// <summary>
        /// Normalizes a local copy, so the stored direction keeps its length. Alpha is dropped from
        /// both colors.
        /// </summary>
        public virtual void UpdateLightEffectParameters(Color ambientLight)
        {
            Vector3 lightDirn = direction;
            lightDirn.Normalize();

            lightEffect.Parameters["LightDirection"].SetValue(lightDirn);
            lightEffect.Parameters["AmbientLight"].SetValue(ambientLight.ToVector3());
            lightEffect.Parameters["DiffuseLight"].SetValue(color.ToVector3());
        }

        /// <summary>
        /// Fits the light camera to the part of the scene box that the game camera can see. This
        /// keeps the shadow map's area and depth range tight.
        /// </summary>
        public virtual void UpdateLightCamera(BaseCamera gameCamera)
        {
            this.camera = gameCamera;

            //  Get the 8 points of the view frustum in world space 
            //  (Correct the far plane of the view frustum if it's far to beyond the 
            //  last object to avoid wasting depth precision on far away objects which
            //  aren't in potential shadow receivers). 

            Vector3 sceneMin = this.sceneBoundingBox.Min;
            Vector3 sceneMax = this.sceneBoundingBox.Max;

            // XNA orders the frustum corners as four near corners followed by the four matching
            // far corners, which CutFrustumCornersAgainstBottom relies on.
            cameraFrustum.Matrix = this.camera.ViewProjMatrix;
            cameraFrustum.GetCorners(lightCameraFrustumCorners);
            CutFrustumCornersAgainstBottom(lightCameraFrustumCorners, this.sceneBoundingBox);  //  prevent the corners of the frustum to be below the bottom plane of the bounding box
            // Seeding the box from corners 0 and 1 unsorted does no harm, because the loop visits
            // every corner, including those two.
            BoundingBox frustumInScene = new BoundingBox(lightCameraFrustumCorners[0], lightCameraFrustumCorners[1]);
            foreach (Vector3 v in lightCameraFrustumCorners)
            {
                frustumInScene.Min.X = Math.Min(frustumInScene.Min.X, v.X);
                frustumInScene.Min.Y = Math.Min(frustumInScene.Min.Y, v.Y);
                frustumInScene.Min.Z = Math.Min(frustumInScene.Min.Z, v.Z);

                frustumInScene.Max.X = Math.Max(frustumInScene.Max.X, v.X);
                frustumInScene.Max.Y = Math.Max(frustumInScene.Max.Y, v.Y);
                frustumInScene.Max.Z = Math.Max(frustumInScene.Max.Z, v.Z);
            }

            // Takes the intersection of the scene box and the frustum's bounds, axis by axis: the
            // larger of the minimums and the smaller of the maximums.
            sceneMin.X = Math.Max(sceneMin.X, frustumInScene.Min.X);
            sceneMin.Y = Math.Max(sceneMin.Y, frustumInScene.Min.Y);
            sceneMin.Z = Math.Max(sceneMin.Z, frustumInScene.Min.Z);

            sceneMax.X = Math.Min(sceneMax.X, frustumInScene.Max.X);
            sceneMax.Y = Math.Min(sceneMax.Y, frustumInScene.Max.Y);
            sceneMax.Z = Math.Min(sceneMax.Z, frustumInScene.Max.Z);


            BoundingBox sceneBBox = new BoundingBox(sceneMin, sceneMax);        
            sceneBBox.GetCorners(lightCameraFrustumCorners);

            Vector3 lightDir = direction;

            Matrix lightView = Matrix.CreateLookAt(Vector3.Zero, -lightDir, Vector3.Up);
            for (int i = 0; i < lightCameraFrustumCorners.Length; i++)
                lightCameraFrustumCorners[i] = Vector3.Transform(lightCameraFrustumCorners[i], lightView);

            BoundingBox transformedSceneBBox = BoundingBox.CreateFromPoints(lightCameraFrustumCorners);
            Vector3 bboxSize = transformedSceneBBox.Max - transformedSceneBBox.Min;
            Vector3 halfBBSize = bboxSize * 0.5f;

            //  Create the orthographic camera for rendering the shadow map
            Vector3 lightCameraPosition = transformedSceneBBox.Min + halfBBSize;
            lightCameraPosition.Z = transformedSceneBBox.Min.Z;

            // We need the position back in world coordinates so we transform 
            // the light position by the inverse of the lights transformation matrix
            lightCameraPosition = Vector3.Transform(
                lightCameraPosition,
                Matrix.Invert(lightView));

            // Reuses the existing light camera, so CreateLightCamera must have run first. Its
            // direction is set again, so a changed Direction reaches the camera.
            this.lightCamera.Direction = lightDir;
            this.lightCamera.Center = lightCameraPosition + halfBBSize.Z * lightDir;
            this.lightCamera.Width = bboxSize.X;
            this.lightCamera.Height = bboxSize.Y;
            this.lightCamera.Distance = halfBBSize.Z;
        }

        /// <summary>
        /// Same fit as CreateLightCamera over the whole scene box, but it updates the existing
        /// light camera in place. It also clears the game camera reference, which
        /// RenderShadowMapWithGBuffer needs set again before use.
        /// </summary>
        public virtual void UpdateLightCameraAllScene()
        {
            this.camera = null;

            Vector3 sceneMin = this.sceneBoundingBox.Min;
            Vector3 sceneMax = this.sceneBoundingBox.Max;

            BoundingBox sceneBBox = new BoundingBox(sceneMin, sceneMax);        
            sceneBBox.GetCorners(lightCameraFrustumCorners);

            Vector3 lightDir = direction;

            Matrix lightView = Matrix.CreateLookAt(Vector3.Zero, -lightDir, Vector3.Up);
            for (int i = 0; i < lightCameraFrustumCorners.Length; i++)
                lightCameraFrustumCorners[i] = Vector3.Transform(lightCameraFrustumCorners[i], lightView);

            BoundingBox transformedSceneBBox = BoundingBox.CreateFromPoints(lightCameraFrustumCorners);
            Vector3 bboxSize = transformedSceneBBox.Max - transformedSceneBBox.Min;
            Vector3 halfBBSize = bboxSize * 0.5f;

            //  Create the orthographic camera for rendering the shadow map
            Vector3 lightCameraPosition = transformedSceneBBox.Min + halfBBSize;
            lightCameraPosition.Z = transformedSceneBBox.Min.Z;

            // We need the position back in world coordinates so we transform 
            // the light position by the inverse of the lights transformation matrix
            lightCameraPosition = Vector3.Transform(
                lightCameraPosition,
                Matrix.Invert(lightView));

            OrthographicCamera shadowMapCamera = this.lightCamera;
            shadowMapCamera.Direction = lightDir;
            shadowMapCamera.Center = lightCameraPosition + halfBBSize.Z * lightDir;
            shadowMapCamera.Width = bboxSize.X;
            shadowMapCamera.Height = bboxSize.Y;
            shadowMapCamera.Distance = halfBBSize.Z;
        }

        /// <summary>
        /// The choice is read from the renderer's quality setup on every call. Either path ends
        /// with the default render target bound again.
        /// </summary>
        public virtual void CreateShadowMap(List<PairMeshTransform> visibleMeshes)
        {
            if (renderer.GraphicsQualitySetup.blurShadowMap)
                this.CreateBlurredShadowMap(visibleMeshes);
            else
                this.CreateNonBlurredShadowMap(visibleMeshes);
        }

        /// <summary>
        /// Renders depth into the unblurred target and then blurs it into the blurred one using
        /// point sampling. This way, neighboring depth texels are averaged rather than
        /// interpolated.
        /// </summary>
        private void CreateBlurredShadowMap(List<PairMeshTransform> visibleMeshes)
        {
            //  Create the non blurred shadow map texture at first
            this.Graphics.SetRenderTarget(this.lightViewRenderTarget);
            this.RenderLightView("CreateShadowMap", visibleMeshes);

            //  Now blur the created shadow map texture for soft shadows
            this.Graphics.SetRenderTarget(this.lightViewBlurredRenderTarget);
            this.BlurTexture(this.lightViewRenderTarget, true);

            this.Graphics.SetRenderTarget(null);
        }

        private void CreateNonBlurredShadowMap(List<PairMeshTransform> visibleMeshes)
        {
            //  Or create the non blurred shadow map and use it directly             
            this.Graphics.SetRenderTarget(this.lightViewBlurredRenderTarget);
            this.RenderLightView("CreateShadowMap", visibleMeshes);

            this.Graphics.SetRenderTarget(null);
        }

        /// <summary>
        /// XNA uses row vectors, so view is applied first and projection second.
        /// </summary>
        public virtual Matrix GetLightViewProjMatrix()
        {
            return this.lightCamera.ViewMatrix * this.lightCamera.ProjMatrix;
        }

        /// <summary>
        /// The clear color passed to OptimizedRenderScene is white, the farthest depth a
        /// single-channel target holds after clearing. On profiles other than HiDef, no geometry is
        /// drawn into the light view.
        /// </summary>
        private void RenderLightView(string techniqueName, List<PairMeshTransform> visibleMeshes)
        {
            lightEffect.Parameters["LightViewProj"].SetValue(this.GetLightViewProjMatrix());

            //  Clear the render target to the maximum depth value representable
            if (Graphics.GraphicsProfile == GraphicsProfile.HiDef)
                this.renderer.OptimizedRenderScene(lightEffect, techniqueName, visibleMeshes, new List<PairParameterName>(), Color.White);
            else
                this.Graphics.Clear(Color.White);       //  Just a white texture (it is going to be blurred anyway)
        }

        /// <summary>
        /// Plane normal (0,1,0) with D = -Min.Y marks the height of the scene floor. For each
        /// near-to-far edge, t is taken as the fraction along the edge. Only an edge crossing
        /// strictly between its ends gets its far corner pulled in. For example, near y = 10, far y
        /// = -30 and floor 0 give t = 0.25.
        /// </summary>
        private void CutFrustumCornersAgainstBottom(Vector3[] frustumCorners, BoundingBox sceneBBox)
        {
            this.frustumBottomPlane = new Plane(new Vector3(0.0f, 1.0f, 0.0f), -sceneBBox.Min.Y);
            for (int i = 0; i < 4; ++i)
            {
                this.frustumBottomLine.Set(frustumCorners[i], frustumCorners[i + 4] - frustumCorners[i]);       //  From near to far 
                float? t;
                Vector3? point;
                bool intersection = LineMathUtils.Intersect(this.frustumBottomLine, this.frustumBottomPlane, out t, out point);
                if (intersection && t.Value > 0.0f && t.Value < 1.0f)
                    frustumCorners[i + 4] = point.Value;
            }
        }

        /// <summary>
        /// With no meshes, the method returns before binding the shadow-map target, leaving its
        /// previous contents unchanged. Otherwise, the target is left bound for the caller.
        /// </summary>
        public void RenderShadowMap(List<PairMeshTransform> visibleMeshes)
        {
            if (visibleMeshes.Count == 0)
                return;

            //  Prepare the shadow map render target
            Shared.Graphics.PairParameterName lightViewTextureParameter = new PairParameterName("LightViewTexture");
            // Samples the blurred light-view target, so CreateShadowMap must run earlier in the
            // same frame.
            lightViewTextureParameter.SetValue(this.LightViewBlurredTexture);

            Shared.Graphics.PairParameterName lightViewProjParameter = new PairParameterName("LightViewProj");
            lightViewProjParameter.SetValue(this.GetLightViewProjMatrix());

            List<PairParameterName> parametersList = new List<PairParameterName>();
            parametersList.Add(lightViewTextureParameter);
            parametersList.Add(lightViewProjParameter);

            this.Graphics.SetRenderTarget(this.shadowMapRenderTarget);
            this.renderer.OptimizedRenderScene(lightEffect, "RenderShadowMap", visibleMeshes, parametersList);
        }

        /// <summary>
        /// A deferred variant. It rebuilds world positions per pixel from the depth texture with
        /// the inverse view-projection, then compares them against the light view. The shadow-map
        /// target stays bound afterward.
        /// </summary>
        public void RenderShadowMapWithGBuffer(Texture2D depthTexture)
        {
            Matrix lightViewProj = this.GetLightViewProjMatrix();

            Matrix viewProjMatrix = camera.ViewMatrix * camera.ProjMatrix;
            Matrix invertViewProj = Matrix.Invert(viewProjMatrix);
            // Texel size comes from the back buffer, not from the shadow-map target's viewport
            // size.
            float texelSizeX = 1.0f / Graphics.PresentationParameters.BackBufferWidth;
            float texelSizeY = 1.0f / Graphics.PresentationParameters.BackBufferHeight;

            lightEffect.Parameters["LightViewTexture"].SetValue(this.LightViewBlurredTexture);
            lightEffect.Parameters["LightViewProj"].SetValue(lightViewProj);
            lightEffect.Parameters["DepthTexture"].SetValue(depthTexture);
            lightEffect.Parameters["InvertViewProjection"].SetValue(invertViewProj);
            lightEffect.Parameters["TexelSizeX"].SetValue(texelSizeX);
            lightEffect.Parameters["TexelSizeY"].SetValue(texelSizeY);

            this.Graphics.SetRenderTarget(this.shadowMapRenderTarget);
            var rasterizerState = this.Graphics.RasterizerState; 
            // Culling is turned off so the quad draws whatever its winding; the previous state is
            // restored after the draw.
            this.Graphics.RasterizerState = RasterizerState.CullNone;

            lightEffect.CurrentTechnique = lightEffect.Techniques["RenderShadowMapWithGBuffer"];

            this.Graphics.Clear(Color.Black);            
            lightEffect.CurrentTechnique.Passes[0].Apply();            
            this.Graphics.DrawUserPrimitives(PrimitiveType.TriangleStrip, squareVertices, 0, 2);  //  Draw a quad on the entire screen

            this.Graphics.RasterizerState = rasterizerState;
        }

        /// <summary>
        /// Blurs the screen-space shadow map into its blurred target, keeping the current sampler
        /// so the texture is interpolated. The blur offsets still use light-view texel spacing.
        /// </summary>
        public void BlurShadowMap()
        {
            this.Graphics.SetRenderTarget(this.shadowMapBlurredRenderTarget);
            this.BlurTexture(this.shadowMapRenderTarget, false);
        }

        private static int shadowMapWidth = HighShadowsTextureSize;                  //  512 *4
        private static int shadowMapHeight = HighShadowsTextureSize;                 //  512 *4

        /// <summary>
        /// The caller has to bind the destination render target first. The target is cleared to
        /// white, then one full-screen quad is drawn with the 3x3 kernel set up in Init.
        /// </summary>
        private void BlurTexture(Texture2D texture, bool usePointTextureInterp)
        {
            //  Setup the blur effect
            this.blurEffect.CurrentTechnique = this.blurEffect.Techniques["Blur"];
            this.blurEffect.Parameters["Texture"].SetValue(texture);
            
            var rasterizerState = this.Graphics.RasterizerState; 
            this.Graphics.RasterizerState = RasterizerState.CullNone;

            this.Graphics.Clear(new Color(1.0f, 1.0f, 1.0f));            
            this.blurEffect.CurrentTechnique.Passes[0].Apply();

            // Sampler 0 is swapped to point sampling only for the draw and then put back, so the
            // device keeps its previous sampler afterward.
            SamplerState textureSamplerState = this.Graphics.SamplerStates[0];
            if (usePointTextureInterp)
                this.Graphics.SamplerStates[0] = SamplerState.PointWrap;

            this.Graphics.DrawUserPrimitives(PrimitiveType.TriangleStrip, squareVertices, 0, 2);  //  Draw a quad on the entire screen

            if (usePointTextureInterp)
                this.Graphics.SamplerStates[0] = textureSamplerState;

            this.Graphics.RasterizerState = rasterizerState;
        }
        #endregion

        #region Private members

        private GraphicsDevice graphics;

        private BoundingBox sceneBoundingBox;

        private BaseCamera camera;

        private BaseRenderer renderer;

        private Vector3 direction;

        private Color color;

        /// <summary>
        /// Created once in Init and then changed in place by the update methods, so callers holding
        /// LightCamera see those updates.
        /// </summary>
        private OrthographicCamera lightCamera;

        private BoundingFrustum cameraFrustum;

        private RenderTarget2D lightViewRenderTarget;

        private RenderTarget2D lightViewBlurredRenderTarget;

        private RenderTarget2D shadowMapRenderTarget;

        private RenderTarget2D shadowMapBlurredRenderTarget;

        private Texture2D randomValuesTexture;

        private Effect lightEffect;

        private Effect blurEffect;

        // Used for rendering directional light full screen quads
        VertexPositionTexture[] squareVertices;

        #endregion
    }
}
