/*
 * Abstract base for objects that show a legend and a value, and leaves both operations to
 * subclasses.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DeviceManagement;


namespace PRIRORA.TelviLor
{
    internal abstract class ProcessAttributeMethodTree : IDisplaysLegend
    {

        /// <summary>
        /// Protected, so only a derived class can create an instance.
        /// </summary>
        protected ProcessAttributeMethodTree()
        {
        }

        public abstract void DisplayLegend(PrepareEventArgs args);

        /// <summary>
        /// Receives the last prepare arguments with each value, so it can format the value against
        /// the current legend.
        /// </summary>
        public abstract void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved);

    }
}
