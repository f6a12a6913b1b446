using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for event GPI input actions that should be presented to the user.
    /// </summary>
    public static class EventGpiInputActionNames
    {
        /// <summary>
        /// Returns the full display name (the enum description) for the specified GPI input action.
        /// </summary>
        public static string FullDisplayName( this GpiInputAction value )
        {
            return value.ToDescription();
        }
    }
}
