/*
 * Abstract base for editors that show a legend and values through IDisplaysLegend; it adds no
 * state or behaviour of its own, and each subclass must supply both display methods.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.USBTiles;

namespace USBTiles
{
    abstract class ActivatorSetDatabaseEditor : IDisplaysLegend
    {
        protected ActivatorSetDatabaseEditor()
        {
        }

        #region IDisplaysLegend Members

        public abstract void DisplayLegend(PrepareEventArgs args);

        public abstract void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved);
        #endregion
    }
}
