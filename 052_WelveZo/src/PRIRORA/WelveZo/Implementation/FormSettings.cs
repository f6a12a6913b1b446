/*
 * Carries the header values of one decoded message: the protocol versions, the multi-part id and
 * part total, the part's sequence number and the op code. The one-argument constructor leaves
 * receivedProtocolVersion at Version.None and every number at 0. IsProtocolVersionSupported asks
 * ProtocolVersioning whether the sender's version can be understood.
 */
using PRIRORA.WelveZo.Implementation.Messaging;


namespace PRIRORA.WelveZo.Implementation
{
    class FormSettings
    {
        public readonly Version protocolVersion;
        public readonly Version receivedProtocolVersion = Version.None;
        public readonly uint commsVersion;
        public readonly uint totalParts;
        public readonly uint partSequenceNumber;
        public readonly uint opCode;

        public FormSettings(Version protocolVersion)
        {
            this.protocolVersion = protocolVersion;
        }

        public FormSettings(
            Version protocolVersion,
            Version receivedProtocolVersion,
            MultiPartMessagingId multiPartId,
            uint partSequenceNumber,
            uint opCode
        )
        {
            this.protocolVersion = protocolVersion;
            this.receivedProtocolVersion = receivedProtocolVersion;
            commsVersion = multiPartId.Id;
            totalParts = multiPartId.Total;
            this.partSequenceNumber = partSequenceNumber;
            this.opCode = opCode;
        }
        public bool IsProtocolVersionSupported => ProtocolVersioning.VersionIsComprehensible(protocolVersion);
    }
}
