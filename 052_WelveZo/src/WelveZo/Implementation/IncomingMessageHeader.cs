/*
 * Holds the fields read from an incoming datagram header, and IsComprehensible asks
 * ProtocolVersioning whether its protocol version can be handled.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;

    /// <summary>
    /// Describes an incoming datagram
    /// </summary>
    class IncomingMessageHeader
    {
        public readonly Version protocolVersion;
        /// <summary>
        /// Stays Version.None unless the second constructor sets it.
        /// </summary>
        public readonly Version messagingVersion = Version.None;
        public readonly uint multiPartId;
        public readonly uint multiPartTotal;
        public readonly uint opCode;
        public readonly uint sessionId;

        /// <summary>
        /// Used when the version is not comprehensible: the other fields stay zero and
        /// messagingVersion stays Version.None.
        /// </summary>
        public IncomingMessageHeader(Version protocolVersion)
        {
            this.protocolVersion = protocolVersion;
        }

        /// <summary>
        /// Unpacks the multipart id into its fragment id and total.
        /// </summary>
        public IncomingMessageHeader(Version protocolVersion, Version messagingVersion, MultiPartMessagingId multiPartId, uint opCode, uint sessionId)
        {
            this.protocolVersion = protocolVersion;
            this.messagingVersion = messagingVersion;
            this.multiPartId = multiPartId.Id;
            this.multiPartTotal = multiPartId.Total;
            this.opCode = opCode;
            this.sessionId = sessionId;
        }

        public bool IsComprehensible => ProtocolVersioning.VersionIsComprehensible(this.protocolVersion);
    }
}
