using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement
{
    /// <summary>
    /// Defines behaviours for an instance to display status information for 
    /// a control, such as meter levels etc
    /// </summary>
    public interface IDisplaysLegendOrValue
    {
        /// <summary>
        /// Sends prepare data so the legend can be shown before any value arrives.
        /// </summary>
        void DisplayPrepareData(PrepareEventArgs args);
        /// <summary>
        /// The last prepare arguments are passed in so a value can be formatted against the
        /// settings it was prepared with.
        /// </summary>
        void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator,
                         ValueEventArgs args,
                         PrepareEventArgs lastPrepareArgs,
                         bool recentlyMoved);
    }
}
