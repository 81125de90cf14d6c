/*
 * Defines the handler signature for gamepad events: sender plus GamePadEventArgs.
 */
namespace Shared.Input
{
    public delegate void OnGamePadEvent(object sender, GamePadEventArgs args);
}
