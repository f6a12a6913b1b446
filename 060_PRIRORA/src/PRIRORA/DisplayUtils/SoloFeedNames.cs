using System;
using System.Linq;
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
        /// Returns the two character name for the specified solo feed point: the initials of the first two
        /// words of its display name (Pre Fader: PF, Pre Tone/TB: PT).
        /// </summary>
        public static string TwoCharDisplayName( this PathMainSoloFeedPoint value )
        {
            var words = value.ToDescription().Split( new[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries );
            return string.Concat( words.Take( 2 ).Select( word => word[0] ) );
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
