/*
 * Draws one background image, loaded once in the constructor, centered and scaled to fit the
 * current back buffer over black. Render reads the back buffer size on every call, so it follows
 * resolution changes, and it does not read deltaTime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MiniRaceSetupInfo
{
	public class LoadingScreen
	{
		GraphicsDevice graphics;
		SpriteBatch spriteBatch;
		Texture2D backgroundImage;

		public Texture2D BackgroundImage { get { return backgroundImage; } }

		public LoadingScreen(GraphicsDevice graphics, ContentManager contentManager)
		{
			this.graphics = graphics;
			spriteBatch = new SpriteBatch(graphics);

			backgroundImage = contentManager.Load<Texture2D>("LoadingScreen/LoadingScreenBackgroundPC");
		}

		public void Render(float deltaTime)
		{
			//Render the loading screen
			Rectangle backgroundRect = CalculateBackgroundRect(
				graphics.PresentationParameters.BackBufferWidth,
				graphics.PresentationParameters.BackBufferHeight);

			graphics.Clear(Color.Black);
			spriteBatch.Begin();
			spriteBatch.Draw(backgroundImage, backgroundRect, Color.White);
			spriteBatch.End();
		}

		/// <summary>
		/// Takes the smaller of the two scale factors so that the whole image fits, then centers
		/// it. For a 1920x1080 image on a 1280x1024 buffer, the scale is 1280/1920, which gives
		/// 1280x720 at (0, 152).
		/// </summary>
		private Rectangle CalculateBackgroundRect(int screenWidth, int screenHeight)
		{
			int imageWidth = backgroundImage.Width;
			int imageHeight = backgroundImage.Height;

			float xScale = (float)screenWidth / (float)imageWidth;
			float yScale = (float)screenHeight / (float)imageHeight;

			float scale = Math.Min(xScale, yScale);

			int backgroundWidth;
			int backgroundHeight;
			if (scale != 1f)
			{
				backgroundWidth = (int)(scale * imageWidth);
				backgroundHeight = (int)(scale * imageHeight);
			}
			else
			{
				backgroundWidth = imageWidth;
				backgroundHeight = imageHeight;
			}

			int backgroundX = screenWidth - backgroundWidth;
			int backgroundY = screenHeight - backgroundHeight;

			return new Rectangle(backgroundX / 2, backgroundY / 2, backgroundWidth, backgroundHeight);
		}
	}
}
