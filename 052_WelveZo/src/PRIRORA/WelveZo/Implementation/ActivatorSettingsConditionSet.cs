/*
 * Holds the read-only routing and versioning values for one received message part: its protocol
 * and peer versions, multi-part id and expected total, its own OpCode, and the ContainerOpCode
 * used to look up the operation that decodes it.
 */
using System;
using PRIRORA.WelveZo.Implementation.Messaging;

namespace PRIRORA.WelveZo.Implementation
{
    internal class ActivatorSettingsConditionSet
    {
        /// <summary>
        /// With only a protocol version, PeerVersion stays Version.None and every numeric field
        /// stays zero.
        /// </summary>
        public ActivatorSettingsConditionSet(Version protocol)
        {
            VesrionProtocol = protocol;
        }

        public ActivatorSettingsConditionSet(Version protocol, Version peerProtocol, MultiPartMessagingId multiPartMessagingId, uint opCode, uint containerOpCode)
        {
            VesrionProtocol = protocol;
            PeerVersion = peerProtocol;
            MultiPartId = multiPartMessagingId.Id;
            TotalDataBytes = multiPartMessagingId.Total;
            OpCode = opCode;
            ContainerOpCode = containerOpCode;
        }

        /// <summary>
        /// Each read asks ProtocolVersioning again whether VesrionProtocol can be understood.
        /// </summary>
        public bool IsProtocolComprehensible => ProtocolVersioning.VersionIsComprehensible(VesrionProtocol);

        public readonly Version VesrionProtocol;

        public readonly Version PeerVersion = Version.None;

        public readonly uint MultiPartId;

        public readonly uint TotalDataBytes;

        public readonly uint OpCode;

        public readonly uint ContainerOpCode;
    }
}
