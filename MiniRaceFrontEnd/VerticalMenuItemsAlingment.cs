/*
 * Names three alignment choices for menu items: left, center and right.
 */
namespace MiniRaceFrontEnd
{
    public enum VerticalMenuItemsAlingment
    {
        Left,
        Center,
        Right
    }
}
