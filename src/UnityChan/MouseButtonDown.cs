/*
 * Internal enum naming the left, right and middle mouse buttons.
 */
namespace UnityChan
{
    internal enum MouseButtonDown
    {
        MBD_LEFT,
        MBD_RIGHT,
        MBD_MIDDLE
    }
}
