using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using MiniRaceSetupInfo;
//ENUMS

namespace Graphics
{
    //This enumerator define the debug rendering states for the game viewport. Which buffer we show in the screen.
    public enum DebugRenderStates
    {
        /// <summary>
        /// None shows the normal final image; the other values pick one intermediate buffer to
        /// display instead.
        /// </summary>
        None,
        Normals,
        SceneBeforePostProcess,
        ColorId,
        Depth,
        Lighting,
        Edges,
        LightView,
        LightViewBlurred,
        ShadowMap,
        ShadowMapBlurred
    }

}
