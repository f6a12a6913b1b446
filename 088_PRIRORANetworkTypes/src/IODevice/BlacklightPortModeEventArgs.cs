/*
 * Pairs a Blacklight port mode, taken from an existing enum event args, with the number of the
 * port it applies to.
 */
namespace PRIRORA.NetworkTypes.IODevice {
    public class BlacklightPortModeEventArgs : EnumValueEventArgs<BlacklightPortMode>
    {
        public BlacklightPortModeEventArgs(EnumValueEventArgs<BlacklightPortMode> mode, int portNumber)
            : base(mode.EnumValue) {
            PortNumber = portNumber;
        }

        public int PortNumber { get; }
    }
}
