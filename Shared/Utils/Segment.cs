/*
 * Declares an empty Segment class with only a parameterless constructor.
 */
namespace Shared.Utils
{
    public class Segment
    {
        public Segment()
        {
        }
    }
}
