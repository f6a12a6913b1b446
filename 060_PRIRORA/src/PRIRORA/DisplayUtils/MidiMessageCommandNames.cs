using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for MIDI message commands that should be presented to the user.
    /// </summary>
    public static class MidiMessageCommandNames
    {
        /// <summary>
        /// Returns the full display name (the enum description) for the specified MIDI message command.
        /// </summary>
        public static string FullDisplayName( this MidiMessage.Command value )
        {
            return value.ToDescription();
        }
    }
}
