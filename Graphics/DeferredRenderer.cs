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
/// Renderer that writes color, normal-depth, color id and depth in one multiple-render-target scene
/// pass, then composes alpha geometry over the saved color.
/// </summary>
public class DeferredRenderer : BaseRenderer
{
    //CONSTRUCTORS
    public DeferredRenderer(GraphicsDevice graphics, ContentManager content, RenderSettings renderSettings, GraphicsSetUp qualitySetUp)
        : base(graphics, content, renderSettings, qualitySetUp)
    {

    }

    //Render scene.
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

        //Deferred rendering, with post-processing
        profiler.StartProfiling("G-Buffer rendering", Color.LightBlue);
        {
            // All four G-buffer targets are bound together, so the "DeferredRendering" technique
            // has to write one output per bound target.
            SetGBuffer();
            {
                RenderSceneCallback.Invoke("DeferredRendering", null, 0);
            }
            // Unbinding is needed before the G-buffer textures are sampled; a texture cannot be
            // read while bound as a target.
            ResolveGBuffer();
        }
        profiler.EndProfiling("G-Buffer rendering");

        profiler.StartProfiling("Render-Alpha Scene", Color.LightBlue);
        {
            //Scene pre-alpha contains z-buffer info.
            RenderAlphaPartOfScene(colorRenderTarget, 0); //Compose into the scene rt.
        }
        profiler.EndProfiling("Render-Alpha Scene");

        //Render the shadow map once per frame -- not requiring camera visibility, so not needing meshes inside.
        profiler.StartProfiling("Render the shadow map", Color.LightPink);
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
            gd.SetRenderTarget(finalRenderTarget);
            ApplyPostProcess(colorRenderTarget.Width, colorRenderTarget.Height);
        }
        profiler.EndProfiling("Post-process");

        Graphics.BlendState = BlendState.Opaque;
        Graphics.DepthStencilState = DepthStencilState.Default;
        Graphics.RasterizerState = RasterizerState.CullCounterClockwise;
    }

    public override void RenderMultiScreen(RenderTarget2D finalRenderTarget, List<BaseCamera> cameras, List<PairMeshTransform> shadowMapVisibleMeshes)
    {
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

        for (int i = 0; i < cameras.Count; i++) //For each viewport, single, two, three or four times
        {
            //Set the proper viewport and camera state.
            camera = cameras[i]; //Select the camera for the current viewport. 

            // States are reset per viewport because the previous viewport's post passes leave
            // other blend, depth and raster states behind.
            Graphics.BlendState = BlendState.Opaque;
            Graphics.DepthStencilState = DepthStencilState.Default;
            Graphics.RasterizerState = RasterizerState.CullCounterClockwise;
        
            //Profiling
            profiler.StartProfiling("G-Buffer rendering", Color.LightBlue);
            {
                SetGBuffer(); //Multiple Render Targets.
                {
                    RenderSceneCallback.Invoke("DeferredRendering", null, i);
                }
                ResolveGBuffer();
            }
            profiler.EndProfiling("G-Buffer rendering");

            profiler.StartProfiling("Render-Alpha Scene", Color.LightBlue);
            {
                //Scene pre-alpha contains z-buffer info.
                RenderAlphaPartOfScene(colorRenderTarget, i); //Compose into the scene rt.
            }
            profiler.EndProfiling("Render-Alpha Scene");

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

    private void SetGBuffer()
    {
        // The binding order decides which shader output index fills which target, so it must match
        // the technique's outputs.
        RenderTargetBinding[] renderTargets = {new RenderTargetBinding(colorPreAlphaRenderTarget), 
                                               new RenderTargetBinding(normalDepthRenderTarget), 
                                               new RenderTargetBinding(colorIdTarget),
                                               new RenderTargetBinding(depthRenderTarget)}; //We could do this with 3 draw calls at most -- color + normal+ depth; otherwise we have to write useless values. Eg, we can share alpha and id of material.
        Graphics.SetRenderTargets(renderTargets);

        //We should render the whole scene in one pass. We could also do it in separated passes,
        //because Alpha changes more often than colors, and we don't want to have blending in between them.
        Graphics.BlendState = BlendState.Opaque;
    }
    private void ResolveGBuffer()
    {
        Graphics.SetRenderTarget(null);
    }

    /// <summary>
    /// Draws the saved opaque color and then alpha geometry into renderTarget, passing depth and
    /// color textures so the callback can test or sample them itself.
    /// </summary>
    private void RenderAlphaPartOfScene(RenderTarget2D renderTarget, int humanPlayerIndex) //Defined for being applied to the giant sphere with the sky, the firefly painting etc.
    {
        Graphics.SetRenderTarget(renderTarget);
        Graphics.BlendState = BlendState.AlphaBlend; //We need to see the background color, where we'll painting the glow etc.
        Graphics.DepthStencilState = DepthStencilState.None;

        spriteBatch.Begin();
            spriteBatch.Draw(colorPreAlphaRenderTarget, new Rectangle(0, 0, renderTarget.Width, renderTarget.Height), Color.White); //Render the color which we have saved.
        spriteBatch.End();


        // Depth and pre-alpha color are handed over as textures, since depth testing is disabled
        // for this pass.
        RenderAlphaCallback.Invoke("AlphaDeferredRender", null, humanPlayerIndex, depthRenderTarget, colorPreAlphaRenderTarget);

        Graphics.SetRenderTarget(null);
        Graphics.BlendState = BlendState.Opaque;
        Graphics.DepthStencilState = DepthStencilState.Default;
    }
}
}
