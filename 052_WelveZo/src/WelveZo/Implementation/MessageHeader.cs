/*
 * Holds the fixed header of a protocol message: a protocol version, an optional device-contract
 * version, three multipart counters and an opcode. One constructor reads the header from a stream
 * of big-endian 32-bit words, and the others build it from given values. Words yields the header
 * back as 32-bit words, and WordCount gives how many. The multipart counters stay settable after
 * construction, unlike the versions and opcode.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Represents the message header. Parses a read message header and forms a protocol message header.
    /// </summary>
    internal class MessageHeader
    {
        private readonly Version _protocolVersion;
        private readonly Version _dcVersion;
        private uint _multiPartId;
        private uint _multiPartTotal;
        private uint _multiPartIndex;
        private readonly uint _opCode;
        private readonly bool _hasLegacyParameterVersion;

        internal MessageHeader(Version protocolVersion, Version dcVersion, uint multiPartId, uint multiPartTotal, uint multiPartIndex, uint opCode, bool hasLegacyParameterVersion)
        {
            _protocolVersion = protocolVersion;
            _dcVersion = dcVersion;
            _multiPartId = multiPartId;
            _multiPartTotal = multiPartTotal;
            _multiPartIndex = multiPartIndex;
            _opCode = opCode;

            _hasLegacyParameterVersion = hasLegacyParameterVersion;
        }

        /// <summary>
        /// Single-part header: the multipart id, total and index are all zero.
        /// </summary>
        internal MessageHeader(Version protocolVersion, Version dcVersion, uint opCode, bool hasLegacyParameterVersion)
            : this(protocolVersion, dcVersion, 0, 0, 0, opCode, hasLegacyParameterVersion)
        {

        }

        /// <summary>
        /// Reads the protocol version first, then a device-contract version only if that protocol
        /// version supports one, then id, total, index and opcode, so it consumes 5 or 6 big-endian
        /// words.
        /// </summary>
        internal MessageHeader(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);

            _protocolVersion = VersionConversion.FromWord(reader.ReadUInt32BigEndian());

            var dcVersionExists = ProtocolVersioning.VersionHasDeviceContractVersioning(ProtocolVersion);

            // Stays Version.None when the protocol version carries no device-contract version
            // word.
            _dcVersion = Version.None;

            if (dcVersionExists)
            {
                _dcVersion = VersionConversion.FromWord(reader.ReadUInt32BigEndian());
            }

            _multiPartId = reader.ReadUInt32BigEndian();
            _multiPartTotal = reader.ReadUInt32BigEndian();
            _multiPartIndex = reader.ReadUInt32BigEndian();
            _opCode = reader.ReadUInt32BigEndian();
        }

        internal Version ProtocolVersion => _protocolVersion;
        internal Version DeviceContractVersion => _dcVersion;

        internal uint MultiPartId
        {
            get => _multiPartId;
            set => _multiPartId = value;
        }

        internal uint MultiPartTotal
        {
            get => _multiPartTotal;
            set => _multiPartTotal = value;
        }

        internal uint MultiPartIndex
        {
            get => _multiPartIndex;
            set => _multiPartIndex = value;
        }

        internal uint OpCode => _opCode;

        internal bool HasLegacyParameterVersion => _hasLegacyParameterVersion;

        /// <summary>
        /// Equals the number of items Words yields: 6 when the device-contract version word is
        /// included, 5 when it is not.
        /// </summary>
        internal uint WordCount
        {
            get
            {
                return HasLegacyParameterVersion ? 6U : 5U;
            }
        }

        internal IEnumerable<uint> Words
        {
            get
            {
                yield return VersionConversion.ToWord(ProtocolVersion);
                // The device-contract version word is emitted only when HasLegacyParameterVersion
                // is set; the remaining words keep the order the reading constructor uses.
                if (HasLegacyParameterVersion)
                    yield return VersionConversion.ToWord(DeviceContractVersion);
                yield return MultiPartId;
                yield return MultiPartTotal;
                yield return MultiPartIndex;
                yield return OpCode;
            }
        }
    }
}
