/*
 * Holds the fixed header at the start of each message: protocol version, optional device contract
 * version, the three multi-part fields and the opcode. It can be built from values or read
 * big-endian from a BinaryReader. When reading, whether the device contract version is present
 * depends on the protocol version. The Tokens sequence lists the header as 32-bit words, and its
 * second token depends on HasLegacyParameterVersion. TokenCount gives the length of that sequence.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    class MessageHeader
    {
        private readonly Version protocolVersion;
        private readonly Version deviceContractVersion;
        private uint multiPartId;
        private uint multiPartTotal;
        private uint multiPartIndex;
        private readonly uint opCode;
        private readonly bool hasLegacyParameterVersion;

        internal MessageHeader(Version protocolVersion, Version deviceContractVersion, uint multiPartId, uint multiPartTotal, uint multiPartIndex,
            uint opCode, bool hasLegacyParameterVersion)
        {
            this.protocolVersion = protocolVersion;
            this.deviceContractVersion = deviceContractVersion;
            this.MultiPartId = multiPartId;
            this.MultiPartTotal = multiPartTotal;
            this.MultiPartIndex = multiPartIndex;
            this.opCode = opCode;
            this.hasLegacyParameterVersion = hasLegacyParameterVersion;
        }

        /// <summary>
        /// Builds a single-part header: ID, total and index are all 0, and a total of 0 is what the
        /// decoder treats as unfragmented.
        /// </summary>
        internal MessageHeader(Version protocolVersion, Version deviceContractVersion, uint opCode, bool hasLegacyParameterVersion)
            : this(protocolVersion, deviceContractVersion, 0, 0, 0, opCode, hasLegacyParameterVersion)
        {
        }

        /// <summary>
        /// Fields are read in this order: protocol version, device contract version if the version
        /// supports it, multi-part ID, total, index, then opcode. hasLegacyParameterVersion is not
        /// set here, so it stays false.
        /// </summary>
        internal MessageHeader(BinaryReader reader)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(reader != null);

            this.protocolVersion = RegistryStreamOutlineAttribute.ReplacePage(reader.ReadUInt32BigEndian());

            bool hasDeviceContractVersion = ProtocolVersioning.VersionHasDeviceContractVersioning(ProtocolVersion);

            // Defaults to Version.None when the protocol version has no device contract field.
            this.deviceContractVersion = Version.None;
            if (hasDeviceContractVersion)
            {
                this.deviceContractVersion = RegistryStreamOutlineAttribute.ReplacePage(reader.ReadUInt32BigEndian());
            }

            MultiPartId = reader.ReadUInt32BigEndian();
            MultiPartTotal = reader.ReadUInt32BigEndian();
            MultiPartIndex = reader.ReadUInt32BigEndian();
            this.opCode = reader.ReadUInt32BigEndian();
        }

        internal Version ProtocolVersion
        {
            get { return this.protocolVersion; }
        }

        internal Version DeviceContractVersion
        {
            get { return this.deviceContractVersion; }
        }

        internal uint MultiPartId
        {
            get { return this.multiPartId; }
            set { this.multiPartId = value; }
        }

        internal uint MultiPartTotal
        {
            get { return this.multiPartTotal; }
            set { this.multiPartTotal = value; }
        }

        internal uint MultiPartIndex
        {
            get { return this.multiPartIndex; }
            set { this.multiPartIndex = value; }
        }

        internal uint OpCode
        {
            get { return this.opCode; }
        }

        internal bool HasLegacyParameterVersion
        {
            get { return this.hasLegacyParameterVersion; }
        }

        /// <summary>
        /// Matches the number of items Tokens yields: 6 with the device contract version, 5
        /// without.
        /// </summary>
        internal uint TokenCount
        {
            get { return HasLegacyParameterVersion ? 6U : 5U; }
        }

        /// <summary>
        /// Yielded lazily, so the values are those current when the sequence is enumerated. The
        /// multi-part fields have setters and may have changed since construction.
        /// </summary>
        internal IEnumerable<uint> Tokens
        {
            get
            {
                yield return RegistryStreamOutlineAttribute.SearchActivity(ProtocolVersion);

                if (HasLegacyParameterVersion)
                {
                    yield return RegistryStreamOutlineAttribute.SearchActivity(DeviceContractVersion);
                }

                yield return MultiPartId;
                yield return MultiPartTotal;
                yield return MultiPartIndex;
                yield return OpCode;
            }
        }
    }
}
