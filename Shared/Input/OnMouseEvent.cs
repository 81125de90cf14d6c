/*
 * Defines the handler signature for mouse events: sender plus MouseEventArgs.
 */
namespace Shared.Input
{
    public delegate void OnMouseEvent(object sender, MouseEventArgs args);
}
