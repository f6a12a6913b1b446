/*
 * Holds the fields read from a message's header: the protocol and alternate versions, the
 * multipart id, total and part index, and the opcode.
 */
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    internal class MessageHeader
    {
        public readonly Version ProtocolVersion;
        public readonly Version AlternateVersion = Version.None;
        public readonly uint MultiPartId;
        public readonly uint MultiPartTotal;
        public readonly uint PartIndex;
        public readonly uint OpCode;
        /// <summary>
        /// With only a version given, the multipart id, total, part index and opcode stay zero and
        /// the alternate version stays None, so the message is handled as single-part.
        /// </summary>
        public MessageHeader(Version protocolVersion)
        {
            this.ProtocolVersion = protocolVersion;
        }

        public MessageHeader(Version protocolVersion, Version alternateVersion, MultiPartMessagingId multiPartId, uint partIndex, uint opCode)
        {
            this.ProtocolVersion = protocolVersion;
            this.AlternateVersion = alternateVersion;
            this.MultiPartId = multiPartId.Id;
            this.MultiPartTotal = multiPartId.Total;
            this.PartIndex = partIndex;
            this.OpCode = opCode;
        }

        /// <summary>
        /// Delegates the version check to ProtocolVersioning; the decoder rejects any message that
        /// fails it.
        /// </summary>
        public bool IsVersionComprehensible => ProtocolVersioning.VersionIsComprehensible( this.ProtocolVersion );
    }
}
