/*
 * Declares the callback type for player events and the phases a race moves through.
 */
using Microsoft.Xna.Framework;
using PlayerInput;

namespace PlayerLogic
{
    public delegate void PlayerEventDelegate(Player player);

    public enum RaceState
    {
        PreRace,
        Countdown,
        Race,
        PlayerFinished,
        RaceFinished
    }
}
