using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for event types that should be presented to the user.
    /// </summary>
    public static class EventTypeNames
    {
        /// <summary>
        /// Returns the full display name (the enum description) for the specified event type.
        /// </summary>
        public static string FullDisplayName( this EventType value )
        {
            return value.ToDescription();
        }
    }
}
