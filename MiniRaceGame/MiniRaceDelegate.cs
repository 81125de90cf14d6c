/*
 * Declares MiniRaceDelegate, a callback type taking no arguments and returning nothing.
 */
namespace MiniRaceGame
{
    public delegate void MiniRaceDelegate();
}
