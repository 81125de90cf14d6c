using System;
using Shared.GUI2D;
using Shared.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Shared.Input;
using Microsoft.Xna.Framework;

namespace MiniRaceSetupInfo
{
	/// <summary>
	/// This class contains the code to process the common events with the other game states.
	/// </summary>
	public class MiniRaceBaseState
	{
		//---------------------------
		// Racing logic related
		protected RaceSetupInfo raceSetupInfo;
		public virtual RaceSetupInfo RaceSetupInfo { 
			get { return raceSetupInfo; } 
			set { raceSetupInfo = value; } 
		}
		public virtual GraphicsDevice Graphics { 
			get { return raceSetupInfo.Graphics; } 
		}
		public virtual InputManager InputManager { 
			get { return raceSetupInfo.InputManager; } 
		}

		//---------------------------
		// 2D Rendering related
		protected RenderTarget2D finalRenderTarget; //The game is always rendered to this target first  
		public virtual SpriteBatch SpriteBatch { get; protected set; }

		/// <summary>
		/// The target always has the native 1280x720 size, whatever the back buffer is. It uses the
		/// back buffer's format plus a depth-stencil buffer.
		/// </summary>
		protected void CreateFinalRenderTarget()
		{
			PresentationParameters pp = Graphics.PresentationParameters;
			finalRenderTarget = new RenderTarget2D(Graphics,
				MiniRaceSetupInfo.GameConstants.NativeGameWidth,
				MiniRaceSetupInfo.GameConstants.NativeGameHeight,
				false,
				pp.BackBufferFormat,
				DepthFormat.Depth24Stencil8);
		}

		/// <summary>
		/// Fits the native frame into the back buffer. Ratios within 0.01 count as equal and are
		/// stretched. A wider frame gets bars above and below, and a taller one gets bars on the
		/// sides.
		/// </summary>
		protected void PresentFinalRenderTarget()
		{
			int backBufferWidth = Graphics.PresentationParameters.BackBufferWidth;
			int backBufferHeight = Graphics.PresentationParameters.BackBufferHeight;

			// Calculate how we want to scale. I.E. do we want to stretch, maintain the aspect ratio...
            float finalRenderTargetRatio = (float)finalRenderTarget.Width / (float)finalRenderTarget.Height;
            float backBufferRatio = (float)backBufferWidth / (float)backBufferHeight;
            Rectangle destinationRect;
            // This allows for rounding. For example, 1366x768 gives 1.7786, close enough to
            // 1.7778, so the frame is stretched.
            if (Math.Abs(finalRenderTargetRatio - backBufferRatio) < 0.01f)
            {
                // Just draw to the whole back buffer (stretch)
                destinationRect = new Rectangle(0, 0, backBufferWidth, backBufferHeight);
            }
            else if (finalRenderTargetRatio > backBufferRatio)
            {
                // Draw to the whole back buffer, with black borders (letterbox)
                float scale = (float)backBufferWidth / (float)finalRenderTarget.Width;
                // For example, a 1280x1024 back buffer gives a scale of 1.0, a height of 720 and a
                // top margin of 152.
                int scaledRenderTargetHeight = (int)(scale * finalRenderTarget.Height);
                int marginY = (backBufferHeight - scaledRenderTargetHeight) / 2;
                destinationRect = new Rectangle(0, marginY, backBufferWidth, scaledRenderTargetHeight);
            }
            else
            {
                // Draw to pillarbox
                float scale = (float)backBufferHeight / (float)finalRenderTarget.Height;
                // For example, a 2560x1080 back buffer gives a scale of 1.5, a width of 1920 and a
                // side margin of 320.
                int scaledRenderTargetWidth = (int)(scale * finalRenderTarget.Width);
                int marginX = (backBufferWidth - scaledRenderTargetWidth) / 2;
                destinationRect = new Rectangle(marginX, 0, scaledRenderTargetWidth, backBufferHeight);
            }

            // Resolve the rendering into the back buffer
            Graphics.Clear(Color.Black);
            SpriteBatch.Begin();
			SpriteBatch.Draw(finalRenderTarget, destinationRect, Color.White);
            SpriteBatch.End();
		}

		protected void DestroyRenderTargets()
		{
			if (finalRenderTarget != null)
			{
				finalRenderTarget.Dispose();
				finalRenderTarget = null;
			}
		}
	}
}
