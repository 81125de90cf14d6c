/*
 * Names each input source, with Invalid marking none.
 */
namespace Shared.Input
{
    public enum InputType
    {
        GamePadOne,
        GamePadTwo,
        GamePadThree,
        GamePadFour,
        Keyboard,
        /// <summary>
        /// Set to -1, outside the 0–4 range of the values above.
        /// </summary>
        Invalid = -1,
    }
}
