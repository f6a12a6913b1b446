/*
 * Carries an optional index with a graph change; no index marks the change as global, and GetIndex
 * then returns false and sets -1.
 */
using System;

namespace PRIRORA.DisplayUtils
{
    public class GraphUpdateEventArgs : EventArgs
    {
        public const int InvalidIndex = -1;

        private readonly int? index;

        public GraphUpdateEventArgs(int? index = null)
        {
            this.index = index;
        }

        public bool IsGlobal => !index.HasValue;

        public bool GetIndex(out int index)
        {
            if (!this.index.HasValue)
            {
                index = InvalidIndex;
                return false;
            }

            index = this.index.Value;
            return true;
        }
    }
}
