/*
 * Shared layout for season-mode screens: it shows the player's name, championship points and
 * credits, draws the trophy medals earned so far for the current class, and offers a helper that
 * draws performance as dots. The labels are built in the constructor but filled in Activate from
 * the UserProfile, so their text reflects the profile as of the last activation. LoadResources
 * must run before Render or RenderPerformancePoints, which draw its textures.
 */
using Shared.GUI2D;
using Shared.Input;
using Shared.Utils;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace MiniRaceFrontEnd
{
    public class SeasonBaseScreen : MiniRaceScreen
    {
        // seasonInfo:
        ShadowTextLabel playerNameLabel;
        ShadowTextLabel championshipPointsLabel;
        ShadowTextLabel moneyLabel;
        Texture2D classCTrophyImage;
        Texture2D classBTrophyImage;
        Texture2D classATrophyImage;
        Texture2D emptyDotIcon;
        Texture2D halfDotIcon;
        Texture2D fullDotIcon;


        /// <summary>
        /// Label positions are normalized screen coordinates; the points and credits labels read "0
        /// Points" and "0 Credits" until Activate overwrites them.
        /// </summary>
        public SeasonBaseScreen(ContentManager content, GraphicsDevice graphics, SpriteBatch spriteBatch, 
                                InputManager inputManager, Rectangle windowRect, string name, FrontEndScene scene)
            : base(content, graphics, spriteBatch, inputManager, windowRect, name, scene)
        {           
            // player name in top left
            playerNameLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", "", Color.DarkBlue, new Color(0.8f, 0.8f, 1.0f), 1,
                                           new Vector2(0.08f, 0.20f), GUILocation.TopLeft);
            this.AddControl(playerNameLabel);
            this.championshipPointsLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", "0 Points", Color.Black, Color.White, 1,
                                           new Vector2(0.08f, 0.35f), GUILocation.TopLeft);
            this.AddControl(this.championshipPointsLabel);
            this.moneyLabel = new ShadowTextLabel(this, "Fonts/FormalFontNormal", "0 Credits", Color.Black, Color.White, 1,
                                           new Vector2(0.08f, 0.40f), GUILocation.TopLeft);
            this.AddControl(this.moneyLabel);
        }

        public override void LoadResources()
        {
            base.LoadResources();

            // load trophy icons
            this.classCTrophyImage = ContentManager.Load<Texture2D>("FrontEnd\\TrophyIcons\\" + "Bronze_Medal_Small");
            this.classBTrophyImage = ContentManager.Load<Texture2D>("FrontEnd\\TrophyIcons\\" + "Silver_Medal_Small");
            this.classATrophyImage = ContentManager.Load<Texture2D>("FrontEnd\\TrophyIcons\\" + "Gold_Medal_Small");

            // load performance dots
            this.emptyDotIcon = this.ContentManager.Load<Texture2D>("FrontEnd/Icons/DotEmpty");
            this.halfDotIcon = this.ContentManager.Load<Texture2D>("FrontEnd/Icons/DotHalf");
            this.fullDotIcon = this.ContentManager.Load<Texture2D>("FrontEnd/Icons/DotFull");
        }

        public override void Activate(InputType inputType)
        {
            // The base activates first, then the labels are refreshed from the profile, which must
            // already be assigned.
            base.Activate(inputType);
            this.playerNameLabel.Text = this.UserProfile.Name;
            this.championshipPointsLabel.Text = this.UserProfile.SeasonModeInfo.Points.ToString() + " Points";
            this.moneyLabel.Text = this.UserProfile.SeasonModeInfo.Money.ToString() + " Credits";
        }

        public override void Render(float elapsedInSecs, RenderTarget2D finalRenderTarget)
        {
            // The scene and controls draw first, then the trophies in a separate sprite batch on
            // top.
            base.Render(elapsedInSecs, finalRenderTarget);

            // display trophy icons
            bool hasClassCTrophy = !(this.UserProfile.SeasonModeInfo.CurrentClass == MiniRaceSetupInfo.ClassLimitation.ClassC);
            bool hasClassBTrophy = !(this.UserProfile.SeasonModeInfo.CurrentClass == MiniRaceSetupInfo.ClassLimitation.ClassC ||
                                   this.UserProfile.SeasonModeInfo.CurrentClass == MiniRaceSetupInfo.ClassLimitation.ClassB);
            bool hasClassATrophy = (this.UserProfile.SeasonModeInfo.CurrentClass == MiniRaceSetupInfo.ClassLimitation.AnyCar);

            // Icons sit in a row of 40-pixel squares at 27.5% of the window height. With the
            // 1280x720 size set by the base, y is WindowRect.Y + 198 and x is 102, 153 and 204.
            int y = WindowRect.Y + (int)(0.275f * WindowRect.Height);
            int size = 40;

            Rectangle classCTrophyDstRect = new Rectangle((int)(0.08f * WindowRect.Width), y, size, size);
            Rectangle classBTrophyDstRect = new Rectangle((int)(0.12f * WindowRect.Width), y, size, size);
            Rectangle classATrophyDstRect = new Rectangle((int)(0.16f * WindowRect.Width), y, size, size);

            this.SpriteBatch.Begin();

            if (hasClassCTrophy)
                this.SpriteBatch.Draw(classCTrophyImage, classCTrophyDstRect, Color.White);

            if (hasClassBTrophy)
                this.SpriteBatch.Draw(classBTrophyImage, classBTrophyDstRect, Color.White);

            if (hasClassATrophy)
                this.SpriteBatch.Draw(classATrophyImage, classATrophyDstRect, Color.White);

            this.SpriteBatch.End();
        }


        /// <summary>
        /// Draws five slots 30 pixels apart for a performance of 0 to 10, two points per full dot,
        /// so 7 gives 3 full, 1 half and 1 empty. It neither begins nor ends the sprite batch, so
        /// callers must call it between SpriteBatch.Begin and End.
        /// </summary>
        protected void RenderPerformancePoints(Vector2 pos, int performance)
        {
            int numFullDots = performance / 2;
            int numHalfDots = performance % 2;
            // Empty dots pad the row to five; above 10 this count goes negative and no empty dots
            // are drawn.
            int numEmptyDots = 5 - numFullDots - numHalfDots;

            for (int i = 0; i < numFullDots; i++)
            {
                this.SpriteBatch.Draw(this.fullDotIcon, pos, Color.White);                
                pos.X += 30.0f;
            }

            for (int i = 0; i < numHalfDots; i++)
            {
                this.SpriteBatch.Draw(this.halfDotIcon, pos, Color.White);                
                pos.X += 30.0f;
            }

            for (int i = 0; i < numEmptyDots; i++)
            {
                this.SpriteBatch.Draw(this.emptyDotIcon, pos, Color.White);                
                pos.X += 30.0f;
            }
        }
    }
}
