using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Shared.Graphics;

using MiniRaceSetupInfo;

namespace Graphics
{
	/*IRENDERER INTERFACE : The main interface to be implemented by a renderer in order to implement a different rendering technique for the
	game, extending the base functionality provided in base renderer*/
	public interface IRenderer
	{
        /// <summary>
        /// Settings read for buffer size, such as backBufferWidth and backBufferHeight.
        /// </summary>
        GraphicsSetUp GraphicsQualitySetup { get; }
		GraphicsDevice Graphics { get; }
		ContentManager Content { get; }
		RenderSettings RenderSettings { get; }
		SpriteBatch SpriteBatch { get; }
		DirectionalLight Light { get; set; }

        /// <summary>
        /// Size of one player's view, which can be smaller than the screen in split-screen.
        /// </summary>
        int ViewportWidth { get; }
        int ViewportHeight { get; }

			#region METHODS
			
		//Load all the resources needed
		void LoadContent();

		//Unload all the resources
		void UnloadContent();

		//Function to set some settings up
		void SetUpScene(	BaseCamera currentCamera, DirectionalLight light, 
								RenderScene renderCallback, RenderAlphaScene renderAlphaCallback);

		//Update the settings as well as the camera
		void Update(	float elapsedInSecs);

		//Apply the rendering pipeline to the scene
		void Render(	RenderTarget2D finalRenderTarget, BaseCamera camera, 
						List<PairMeshTransform>
                        renderVisibleMeshes, List<PairMeshTransform> shadowMapVisibleMeshes);

		#endregion
    }

}
