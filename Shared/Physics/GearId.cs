/*
 * Gear numbers: neutral is 0, forward gears are 1 to 6, reverse is 7, and the last member counts
 * them.
 */
namespace Shared.Physics
{
    public enum GearId
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Fifth = 5,
        Sixth = 6,
        Back = 7,
        TotalNumberOfGears = 8
    }
}
