using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Shared.Utils
{
    public static class XboxGamerUtils
    {
        /// <summary>
        /// The gamer signed in on the given controller, or null when there is none.
        /// </summary>
        public static SignedInGamer FindSignedInGamer(PlayerIndex playerIndex)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == playerIndex)
                {
                    return gamer;
                }
            }
            return null;
        }
    }
}
