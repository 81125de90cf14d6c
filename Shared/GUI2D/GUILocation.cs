namespace Shared.GUI2D
{
    /// <summary>
    /// Which point of a label or texture sits at its normalized position.
    /// </summary>
    public enum GUILocation
    {
        TopLeft,
        Center,
        UpperRight,
        TOP_CENTERED,
    }
}
