using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for solo feed points and the solo buses they feed that should be presented to the user.
    /// </summary>
    public static class SoloFeedNames
    {
        /// <summary>
        /// Returns the full display name (the enum description) for the specified solo feed point.
        /// </summary>
        public static string FullDisplayName( this PathMainSoloFeedPoint value )
        {
            return value.ToDescription();
        }

        /// <summary>
        /// Returns the full display name (the enum description) for the specified solo bus to feed.
        /// </summary>
        public static string FullDisplayName( this SoloBusToFeed value )
        {
            return value.ToDescription();
        }
    }
}
