using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for bus feed points that should be presented to the user.
    /// </summary>
    public static class BusFeedPointNames
    {
        /// <summary>
        /// Returns the full display name (the enum description) for the specified type of BusFeedPoint.
        /// </summary>
        public static string FullDisplayName( this BusFeedPoint busFeedPoint )
        {
            // The name comes from the enum member's description, through ToDescription.
            return busFeedPoint.ToDescription();
        }
    }
}
