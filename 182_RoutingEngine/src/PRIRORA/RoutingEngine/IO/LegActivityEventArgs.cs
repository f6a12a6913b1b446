/*
 * Event data that pairs a source leg number and a destination leg number with a wrapped activity
 * argument of any EventArgs type; the constructor sets all three values once, and the private
 * setters leave them read-only from outside.
 */
using System;

namespace PRIRORA.RoutingEngine.IO
{
    public class LegActivityEventArgs<TActivityEventArgs>
        : EventArgs
        where TActivityEventArgs : EventArgs
    {
        private int sourceLeg;
        private int destLeg;
        private TActivityEventArgs activity;

        public LegActivityEventArgs(int sourceLeg, int destLeg, TActivityEventArgs activity)
        {
            Activity = activity;
            DestLeg = destLeg;
            SourceLeg = sourceLeg;
        }

        public int SourceLeg
        {
            get { return sourceLeg; }
            private set { sourceLeg = value; }
        }

        public int DestLeg
        {
            get { return destLeg; }
            private set { destLeg = value; }
        }

        public TActivityEventArgs Activity
        {
            get { return activity; }
            private set { activity = value; }
        }
    }
}
