/*
 * Returns the port modes as arrays or as comma-separated text, for example "Blacklight, XLight"
 * for the valid physical modes.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using NetworkTypes.IODevice;

    public static partial class BlacklightPortModeHelper
    {
        public static PhysicalPortMode[] ValidPhysicalPortModes()
        {
            return new[]
                   {
                           PhysicalPortMode.Blacklight,
                           PhysicalPortMode.XLight
                   };
        }

        public static string DisplayValidPhysicalPortModes()
        {
            return string.Join(", ", ValidPhysicalPortModes());
        }

        public static string DisplayBlacklightPortModes()
        {
            // Lists every name of the enum, not only the valid configured modes shown by the next
            // method.
            return string.Join(", ", Enum.GetNames(typeof(BlacklightPortMode)));
        }

        public static string DisplayValidConfiguredBlacklightPortModes()
        {
            // The full name selects the NetworkTypes helper, which this partial class of the same
            // name would otherwise hide.
            return string.Join(", ", NetworkTypes.IODevice.BlacklightPortModeHelper.ValidConfiguredModes());
        }
    }
}
