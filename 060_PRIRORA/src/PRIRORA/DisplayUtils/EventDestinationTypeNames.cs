using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for event destination types that should be presented to the user.
    /// </summary>
    public static class EventDestinationTypeNames
    {
        /// <summary>
        /// Returns the full display name (the enum description) for the specified event destination type.
        /// </summary>
        public static string FullDisplayName( this EventDestinationType value )
        {
            return value.ToDescription();
        }
    }
}
