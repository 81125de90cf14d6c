using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Shared.Graphics;
using Shared.Utils;
using MiniRaceSetupInfo;

namespace Graphics
{
/// <summary>
/// Renderer that fills the scene buffers with one scene pass per buffer instead of binding them
/// together, then lights, outlines and post-processes like the deferred path.
/// </summary>
public class NonDeferredRenderer : BaseRenderer
{
    //CONSTRUCTORS
    public NonDeferredRenderer(GraphicsDevice graphics, ContentManager content, RenderSettings renderSettings, GraphicsSetUp qualitySetUp)
        : base(graphics, content, renderSettings, qualitySetUp)
    {

    }
    public override void CreateRenderTargets()
    {
        PresentationParameters pp = Graphics.PresentationParameters;

        // Sizes come from the quality setup rather than the presentation parameters, so the
        // buffers can differ from the real back buffer; only the format is taken from pp.
        int width = GraphicsQualitySetup.backBufferWidth;
        int height = GraphicsQualitySetup.backBufferHeight;

        colorPreAlphaRenderTarget = new RenderTarget2D(Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.Depth24);
        colorRenderTarget = new RenderTarget2D(Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.Depth24);
        colorIdTarget = new RenderTarget2D(Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.Depth24);
        normalDepthRenderTarget = new RenderTarget2D(Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.Depth24);
        // Single float format keeps full-precision depth for edge detection and shadow lookups,
        // which an 8-bit color format would quantize.
        depthRenderTarget = new RenderTarget2D(Graphics, width, height, false, SurfaceFormat.Single, DepthFormat.Depth24);
        // Lighting and edges are full-screen passes only, so they need no depth buffer.
        lightingRenderTarget = new RenderTarget2D(Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.None);
        edgesRenderTarget = new RenderTarget2D(Graphics, width, height, false, pp.BackBufferFormat, DepthFormat.None);
        
        // Null marks single-screen mode; RenderMultiScreen reads index 0 of this array and needs
        // the multi-screen setup instead.
        multiScreenTarget = null;
    }

    public override void CreateMultiScreenRenderTargets(int numViewports, int viewportWidth, int viewportHeight)
    {
        PresentationParameters pp = Graphics.PresentationParameters;
        colorPreAlphaRenderTarget = new RenderTarget2D(Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.Depth24); //One for each viewport.
        colorRenderTarget = new RenderTarget2D(Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.Depth24); //One for each viewport.
        colorIdTarget = new RenderTarget2D(Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.Depth24); //One for each viewport.
        normalDepthRenderTarget = new RenderTarget2D(Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.Depth24); //One for each viewport.

        depthRenderTarget = new RenderTarget2D(Graphics, viewportWidth, viewportHeight, false, SurfaceFormat.Single, DepthFormat.Depth24);
        lightingRenderTarget = new RenderTarget2D(Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.None);
        edgesRenderTarget = new RenderTarget2D(Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.None);
        // One output per viewport so each player's finished image is kept until
        // PresentMultiViewportScreen composes them; numViewports must be at least the camera count
        // passed later.
        multiScreenTarget = new RenderTarget2D[numViewports];
        for (int i = 0; i < numViewports; i++)
        {
            multiScreenTarget[i] = new RenderTarget2D(Graphics, viewportWidth, viewportHeight, false, pp.BackBufferFormat, DepthFormat.None);
        }
    }

    public override void Render(RenderTarget2D finalRenderTarget, BaseCamera camera, List<PairMeshTransform> renderVisibleMeshes, List<PairMeshTransform> shadowMapVisibleMeshes)
    {
        Profiler profiler = Profiler.Instance;
        GraphicsDevice gd = Graphics;
        this.camera = camera;
        Graphics.BlendState = BlendState.Opaque;
        Graphics.DepthStencilState = DepthStencilState.Default;
        Graphics.RasterizerState = RasterizerState.CullCounterClockwise;

        profiler.StartProfiling("Create Shadow Maps", Color.LightBlue);
        {
            if (UpdateLightCameraOnRender)
            {
                profiler.StartProfiling("Update Light Camera", Color.LightPink);
                light.UpdateLightCamera(camera);
                profiler.EndProfiling("Update Light Camera");
            }

            //Shadow Map creation
            profiler.StartProfiling("Create the shadow map", Color.LightPink);
            light.CreateShadowMap(shadowMapVisibleMeshes);
            profiler.EndProfiling("Create the shadow map");

            gd.SetRenderTarget(finalRenderTarget);
        }
        profiler.EndProfiling("Create Shadow Maps");

        profiler.StartProfiling("G-Buffer rendering", Color.LightBlue);
        {
            // Passes write separate targets, so their order among themselves is free, but all four
            // must run before the light reads the depth target and the lighting pass reads the
            // rest.
            RenderBasicColorTarget(0); //We just need the color output

            RenderNormalDepthTarget(0);

            RenderColorIdTarget(0);

            RenderDepthTarget(0);

            // Unbinds the last target so it can be sampled as a texture by the shadow and lighting
            // passes below.
            graphicsDevice.SetRenderTarget(null);
        }
        profiler.EndProfiling("G-Buffer rendering");

        //Render the shadow map once per frame -- not requiring camera visibility, so not needing meshes inside.
        profiler.StartProfiling("Render the shadow map", Color.LightPink);
        {
            light.Camera = camera;
            // Uses the depth target of the current view, so it must follow RenderDepthTarget and
            // use the camera just assigned.
            light.RenderShadowMapWithGBuffer(depthRenderTarget); //Perspective shadow maps, this etc.
            light.BlurShadowMap();
        }
        profiler.EndProfiling("Render the shadow map");

        profiler.StartProfiling("Illumination Rendering", Color.LightBlue);
        //Supposing the scene has already been rendered, project the light in the scene.
        {
            gd.SetRenderTarget(lightingRenderTarget);
            // Lighting reads the blurred shadow map, so BlurShadowMap has to run first.
            IlluminateWithPostProcess(light.LightEffect, light.ShadowMapBlurredTexture);
        }
        profiler.EndProfiling("Illumination Rendering");

        profiler.StartProfiling("Edge Detect post-process", Color.LightBlue);
        {
            EdgeDetect();
        }
        profiler.EndProfiling("Edge Detect post-process");

        profiler.StartProfiling("Post-process", Color.LightBlue);
        {
            gd.SetRenderTarget(finalRenderTarget);
            // Output size follows the color target, which is the back buffer size set in
            // CreateRenderTargets.
            ApplyPostProcess(colorRenderTarget.Width, colorRenderTarget.Height);
        }
        profiler.EndProfiling("Post-process");

        // Restores the default states so later drawing outside the renderer does not inherit blend
        // or depth changes from the post passes.
        Graphics.BlendState = BlendState.Opaque;
        Graphics.DepthStencilState = DepthStencilState.Default;
        Graphics.RasterizerState = RasterizerState.CullCounterClockwise;
    }

    public override void RenderMultiScreen(	RenderTarget2D finalRenderTarget, 
                                            List<BaseCamera> cameras,
                                            List<PairMeshTransform> shadowMapVisibleMeshes)
    {
        // Viewport size comes from the first per-player target, so CreateMultiScreenRenderTargets
        // must run before this; after CreateRenderTargets the array is null and this line throws.
        int width = multiScreenTarget[0].Width;
        int height = multiScreenTarget[0].Height;

        Profiler profiler = Profiler.Instance;
        GraphicsDevice gd = Graphics;

        Graphics.BlendState = BlendState.Opaque;
        Graphics.DepthStencilState = DepthStencilState.Default;
        Graphics.RasterizerState = RasterizerState.CullCounterClockwise;

        //Build up the shadow map once per rendering 
        profiler.StartProfiling("Create Shadow Maps", Color.LightBlue);
        {
            //UPDATE LIGHT CAMERAS FOR EACH VIEWPORT.
            profiler.StartProfiling("Update Light Camera", Color.Blue);
            light.UpdateLightCameraAllScene();
            profiler.EndProfiling("Update Light Camera");

            //Shadow Map creation
            profiler.StartProfiling("Create the shadow map", Color.Blue);
            light.CreateShadowMap(shadowMapVisibleMeshes);
            profiler.EndProfiling("Create the shadow map");

            gd.SetRenderTarget(finalRenderTarget);
        }
        profiler.EndProfiling("Create Shadow Maps");

        // Each player reuses the same color, normal, id, depth, lighting and edge targets, so
        // every pass for one player must finish before the next player's loop starts; only the
        // multiScreenTarget entries survive the loop.
        for (int i = 0; i < cameras.Count; i++) //For each viewport, single, two, three or four times
        {
            //Set the proper viewport and camera state.
            camera = cameras[i]; //Select the camera for the current viewport. 

            //Profiling
            profiler.StartProfiling("G-Buffer rendering", Color.LightBlue);
            {
                //We just need the color output
                RenderBasicColorTarget(i);

                //Normal + Depth
                RenderNormalDepthTarget(i);

                //ColorID and material id + 
                RenderColorIdTarget(i);

                //Depth
                RenderDepthTarget(i);

                graphicsDevice.SetRenderTarget(null);
            }
            profiler.EndProfiling("G-Buffer rendering");


            //Render the shadow map once per frame -- not requiring camera visibility, so not needing meshes inside.
            profiler.StartProfiling("Render the shadow map", Color.Blue);
            {
                light.Camera = camera;
                light.RenderShadowMapWithGBuffer(depthRenderTarget); //Perspective shadow maps, this etc.
                light.BlurShadowMap();
            }
            profiler.EndProfiling("Render the shadow map");

            profiler.StartProfiling("Illumination Rendering", Color.LightBlue);
            //Supposing the scene has already been rendered, project the light in the scene.
            {
                gd.SetRenderTarget(lightingRenderTarget);
                IlluminateWithPostProcess(light.LightEffect, light.ShadowMapBlurredTexture);
            }
            profiler.EndProfiling("Illumination Rendering");

            profiler.StartProfiling("Edge Detect post-process", Color.LightBlue);
            {
                EdgeDetect();
            }
            profiler.EndProfiling("Edge Detect post-process");

            profiler.StartProfiling("Post-process", Color.LightBlue);
            {
                //Apply the post process
                gd.SetRenderTarget(multiScreenTarget[i]);
                ApplyPostProcess(width, height);
            }
            profiler.EndProfiling("Post-process");
        }

        profiler.StartProfiling("Multi-Screen composition");
        {
            gd.SetRenderTarget(finalRenderTarget);
            PresentMultiViewportScreen(cameras.Count);
        }
        profiler.EndProfiling("Multi-Screen composition");
    }
    //METHODS

    //Render the basic color with no illumination to a intermediate color HDR buffer. For now.
    private void RenderBasicColorTarget(int playerIndex)
    {
        // Alpha blending stays on for both the opaque and the alpha callback, and is reset to
        // Opaque afterwards so later passes are not blended.
        graphicsDevice.BlendState = BlendState.AlphaBlend; //Actually this should be opaque... And have 2 render passes for the scene..

        graphicsDevice.SetRenderTarget(colorRenderTarget);
            RenderSceneCallback.Invoke("NonDeferredBasicRendering", null, playerIndex);
            // Alpha geometry is drawn straight into the color target here, receiving no depth or
            // saved-color textures, unlike the deferred alpha pass.
            RenderAlphaCallback.Invoke("NonDeferredBasicRendering", null, playerIndex, null, null);
       
        graphicsDevice.BlendState = BlendState.Opaque;
    }

    //Render the information of normal and depth to a intermediate HDR buffer, for post-processing on a full-screen pass.
    private void RenderNormalDepthTarget(int playerIndex)
    {
        //Render the depth and normals information.
        graphicsDevice.SetRenderTarget(normalDepthRenderTarget);
            RenderSceneCallback.Invoke("NonDeferredNormalDepthRendering", null, playerIndex);
    }

    //Render the color ID to a intermediate RT for full screen post-process pass.
    private void RenderColorIdTarget(int playerIndex)
    {
        graphicsDevice.SetRenderTarget(colorIdTarget);
            RenderSceneCallback.Invoke("NonDeferredColorIdRendering", null, playerIndex);
    }

    //Render depth information for post-fx, depth of field etc.
    private void RenderDepthTarget(int playerIndex)
    {
        graphicsDevice.SetRenderTarget(depthRenderTarget); //We need the depth for edge detection and shadow map generation.
            RenderSceneCallback.Invoke("NonDeferredDepthRendering", null, playerIndex);
    }

    private void RenderAlphaPartOfScene(RenderTarget2D renderTarget)
    {
        Graphics.SetRenderTarget(renderTarget);
        // Blending lets the copied background show through where glow and other alpha geometry are
        // painted on top.
        Graphics.BlendState = BlendState.AlphaBlend; //We need to see the background color, where we'll painting the glow etc.
        // Depth testing is off, so alpha geometry is not hidden by the opaque scene's depth buffer
        // here.
        Graphics.DepthStencilState = DepthStencilState.None;

        Graphics.SamplerStates[0] = SamplerState.LinearClamp;
        Graphics.SamplerStates[1] = SamplerState.LinearWrap;
        Graphics.SamplerStates[2] = SamplerState.LinearWrap;
        Graphics.SamplerStates[3] = SamplerState.LinearWrap;

        spriteBatch.Begin();
            // Copies the saved pre-alpha color first, so alpha geometry composes over the finished
            // opaque scene.
            spriteBatch.Draw(colorPreAlphaRenderTarget, new Rectangle(0, 0, renderTarget.Width, renderTarget.Height), Color.White); //Render the color which we have saved.
        spriteBatch.End();


        // Player index is fixed at 0, so this pass always uses the first player's view.
        RenderAlphaCallback.Invoke("AlphaDeferredRender", null, 0, depthRenderTarget, colorPreAlphaRenderTarget);

        Graphics.SetRenderTarget(null);
        Graphics.BlendState = BlendState.Opaque;
        Graphics.DepthStencilState = DepthStencilState.Default;
    }
}
}
