using System.Collections.Generic;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// The reasons known for routes that could not be made, by their routes specifier, which the
    /// snapshot load's offline route messages quote. No file records a reason, so none is found
    /// and the messages say only that the route is offline.
    /// </summary>
    public sealed class ImageManagerDriveConverter
    {
        private readonly Dictionary<AddressedRoutesSpecifier, string> reasons = new Dictionary<AddressedRoutesSpecifier, string>();

        /// <summary>
        /// The reason recorded for the specifier's route, if any.
        /// </summary>
        public bool RebuildSelection(AddressedRoutesSpecifier routesSpecifier, out string reason)
        {
            lock (reasons)
            {
                return reasons.TryGetValue(routesSpecifier, out reason);
            }
        }
    }
}
