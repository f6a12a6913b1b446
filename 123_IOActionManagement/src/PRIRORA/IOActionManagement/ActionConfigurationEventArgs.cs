/*
 * Event arguments that carry one integer index, set once in the constructor and exposed read-only.
 */
using System;

namespace PRIRORA.IOActionManagement
{
    public class ActionConfigurationEventArgs : EventArgs
    {
        private readonly int mIndex;

        public ActionConfigurationEventArgs(int index)
        {
            mIndex = index;
        }

        public int Index => mIndex;
    }
}
