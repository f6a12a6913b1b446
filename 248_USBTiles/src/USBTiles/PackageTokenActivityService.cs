/*
 * Abstract legend-displaying base: each subclass defines how a legend is shown from prepare
 * arguments and how a value is shown.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles;
namespace USBTiles {
    abstract class PackageTokenActivityService : IDisplaysLegend {

        public abstract void DisplayLegend(PrepareEventArgs args);

        public abstract void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved);
    }
}
