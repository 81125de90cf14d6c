/*
 * Defines the handler signature for key events: sender plus KeyEventArgs.
 */
namespace Shared.Input
{
    public delegate void OnKeyEvent(object sender, KeyEventArgs args);
}
