/*
 * Event data carrying the path input/output pair from before and after a change; both pairs start
 * null until set.
 */
using System;

namespace RehearseMode
{
    internal sealed class PathIOChangeEventArgs : EventArgs
    {
        private PairedIO oldPathIO;
        private PairedIO newPathIO;
        public PathIOChangeEventArgs() { }
        public PairedIO OldPathIO { get { return oldPathIO; } set { oldPathIO = value; } }
        public PairedIO NewPathIO { get { return newPathIO; } set { newPathIO = value; } }
    }
}
