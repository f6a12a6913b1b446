/*
 * Read-only event data that carries a count and a change style; the style is Rebuilt when the
 * constructor gets only a count.
 */
using System;

namespace PRIRORA.RoutingEngine.IO
{
    public class LegsConfigChangeEventArgs
        : EventArgs
    {
        private readonly int count;
        private readonly LegsConfigChangeStyle changeStyle;

        public LegsConfigChangeEventArgs(int count, LegsConfigChangeStyle changeStyle = LegsConfigChangeStyle.Rebuilt)
        {
            this.count = count;
            this.changeStyle = changeStyle;
        }

        public int Count
        {
            get { return count; }
        }

        public LegsConfigChangeStyle ChangeStyle
        {
            get { return changeStyle; }
        }
    }
}
