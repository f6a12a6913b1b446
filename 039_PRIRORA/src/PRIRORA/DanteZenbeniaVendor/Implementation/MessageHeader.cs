/*
 * Holds the protocol version and command read from the first two payload bytes, with the version
 * byte widened to ushort.
 */
namespace PRIRORA.DanteZenbeniaVendor.Implementation
{
    public class MessageHeader
    {
        public MessageHeader(ushort version, Constants.Command command)
        {
            this.Version = version;
            this.Command = command;
        }

        public ushort Version { get; }

        public Constants.Command Command { get; }
    }
}
