using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Shared.Graphics;

namespace Graphics
{
    //Delegate for callback setup at the renderer: This callback function is called whenever the renderer needs to 
    //render the scene in the proper way. This way the programmer can call whatever he wants without worring about
    //which effect is selected.
    public delegate void RenderScene(String techniqueName, List<PairParameterName> parameters, int humanPlayerIndex); //Pass only some parameters we may need at the rendering rate.
    /// <summary>
    /// Alpha variant that can also receive the scene depth and the opaque color as textures; the
    /// callers pass null for both when they are not needed.
    /// </summary>
    public delegate void RenderAlphaScene(String techniqueName, List<PairParameterName> parameters, int humanPlayerIndex, Texture2D depthTexture, Texture2D screenRenderTexture);
}
