/*
 * Abstract base for objects that show legends, leaving both the legend display and the value
 * display entirely to subclasses.
 */
namespace USBTiles
{
    using PRIRORA.NetworkTypes;

    using PRIRORA.USBTiles;

    internal abstract class ResourceCollectionConditionInfo : IDisplaysLegend
    {
        protected ResourceCollectionConditionInfo()
        {
        }

        public abstract void DisplayLegend(PrepareEventArgs args);

        public abstract void DisplayValue(
            PRIRORA.DisplayUtils.ValueDisplayStringGenerator valueDisplayStringGenerator,
            ValueEventArgs args,
            PrepareEventArgs lastPrepareArgs,
            bool recentlyMoved);
    }
}
