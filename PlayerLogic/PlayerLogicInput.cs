/*
 * Bundles one player's per-frame input with an optional request to respot at a transform.
 */
using Microsoft.Xna.Framework;
using PlayerInput;

namespace PlayerLogic
{
    public struct PlayerLogicInput
    {
        public bool mustRespot;
        public Matrix respotPos;
        public PlayerInput.PlayerInput playerInput;
    }
}
