using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for event source types that should be presented to the user.
    /// </summary>
    public static class EventSourceTypeNames
    {
        /// <summary>
        /// Returns the full display name (the enum description) for the specified event source type.
        /// </summary>
        public static string FullDisplayName( this EventSourceType value )
        {
            return value.ToDescription();
        }
    }
}
