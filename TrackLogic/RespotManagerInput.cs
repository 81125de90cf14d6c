/*
 * Holds one frame's time step and a fixed-size array of per-player respot inputs, sized by the
 * player count at construction. Reset zeroes the time step and assigns each element's track
 * position, position and orientation in place.
 */
using Microsoft.Xna.Framework;

namespace TrackLogic
{
    public class RespotManagerInput
    {
        public float deltaTime;
        public RespotPlayerInput[] playerInput;

        public RespotManagerInput(int nPlayers)
        {
            playerInput = new RespotPlayerInput[nPlayers];
        }

        public void Reset()
        {
            deltaTime = 0;
            for (int i = 0; i < playerInput.Length; ++i)
            {
                playerInput[i].trackPos = null;
                playerInput[i].pos = Vector3.Zero;
                playerInput[i].orientation = Matrix.Identity;
            }
        }
    }
}
