/*
 * A mutable value type holding one integer x and y coordinate pair.
 */
using Utilities;

namespace PRIRORA.MultiTouchDrivers
{
    public struct tagPOINT
    {
        public int x;
        public int y;

        public tagPOINT(int _x, int _y)
        {
            x = _x;
            y = _y;
        }
    }
}
