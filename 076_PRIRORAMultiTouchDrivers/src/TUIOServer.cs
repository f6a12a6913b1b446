/*
 * Declares two integer value types: a point, and a rectangle stored as four edge coordinates
 * rather than position and size.
 */
#region Using Directives

using System.CodeDom;

using System.Net.Sockets;
#endregion

namespace PRIRORA.MultiTouchDrivers
{
    public struct TagPoint
    {
        public int x;
        public int y;
        /// <summary>
        /// Sets both fields; the default struct value still leaves both at zero.
        /// </summary>
        public TagPoint(int _x, int _y)
        {
            this.x = _x;
            this.y = _y;
        }
    }

    public struct TagRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
