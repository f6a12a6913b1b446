using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for event GPI output actions that should be presented to the user.
    /// </summary>
    public static class EventGpiOutputActionNames
    {
        /// <summary>
        /// Returns the full display name (the enum description) for the specified GPI output action.
        /// </summary>
        public static string FullDisplayName( this GpiOutputAction value )
        {
            return value.ToDescription();
        }
    }
}
