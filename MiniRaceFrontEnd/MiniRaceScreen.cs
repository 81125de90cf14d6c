/*
 * Base for the race front-end screens, each driving a shared FrontEndScene that it advances and
 * draws before the base screen's own controls, so the GUI appears over the scene. UserProfile
 * starts as null and must be assigned before a derived screen reads it in Activate.
 */
using Shared.GUI2D;
using Shared.Input;
using Shared.Utils;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using MiniRaceSetupInfo;

namespace MiniRaceFrontEnd
{
    public class MiniRaceScreen : Screen
    {
        protected FrontEndScene frontEndScene;
        internal UserProfile UserProfile
        {
            get;
            set;
        }

        public MiniRaceScreen(ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch, InputManager inputManager, Rectangle windowRect, string screenName, FrontEndScene scene)
            : base(content, graphics, spriteBatch, inputManager, windowRect, screenName)
        {
            UserProfile = null;
            frontEndScene = scene;

            // windowRect is a struct copy, so only the stored WindowRect gets the fixed 1280x720
            // size, keeping the caller's X and Y.
            windowRect.Width = 1280;
            windowRect.Height = 720;
            WindowRect = windowRect;
        }

        public override void Update(float elapsedInSecs)
        {
            frontEndScene.Update(elapsedInSecs);
            base.Update(elapsedInSecs);
        }

        public override void Render(float elapsedInSecs)
        {
            // A null target is passed on to the scene when the caller supplies none.
            this.Render(elapsedInSecs, null);
        }

        public virtual void Render(float elapsedInSecs, RenderTarget2D finalRenderTarget)
        {
            frontEndScene.Render(elapsedInSecs, finalRenderTarget);            
            base.Render(elapsedInSecs);
        }
    }
}
