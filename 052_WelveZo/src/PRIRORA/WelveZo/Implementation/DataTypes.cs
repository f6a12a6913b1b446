/*
 * Holds the fixed header fields of request packets and responses, and reassembles response bodies
 * split over several packets. Each header class can be built from its fields or parsed from a
 * BinaryReader as big-endian 32-bit values in a fixed order. That order depends on the protocol
 * version. Each header class exposes HeaderValues, which yields its fields as a sequence of uints.
 * FragmentedResponse keeps one slot per expected fragment, fills the slots through AddBody, and
 * reports IsComplete once every slot holds a body.
 */
using System;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib;
namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Represents the response header.
    /// </summary>
    internal class ResponseProperties
    {
        /// <summary>
        /// Value emitted in the parameter version slot when the legacy layout is used; parsing
        /// skips that slot rather than reading it.
        /// </summary>
        private const uint LegacyParameterVersion = 1;
        private readonly PRIRORA.WelveZo.ParameterId parameterId;
        private readonly PRIRORA.WelveZo.ResultCode resultCode;
        private readonly uint size;
        private readonly uint checksum;
        /// <summary>
        /// Decides whether HeaderValues includes the extra version slot; the parsing constructor
        /// derives it from the protocol version.
        /// </summary>
        private readonly bool hasLegacyParameterVersion;
        /// <summary>
        /// Initialises a new instance of the <see cref="ResponseProperties"/> class.
        /// </summary>
        /// <param name="parameterId">The ID of the parameter this response relates to.</param>
        /// <param name="resultCode">The operation result.</param>
        /// <param name="size">The size of the data in bytes.</param>
        internal ResponseProperties(PRIRORA.WelveZo.ParameterId parameterId, PRIRORA.WelveZo.ResultCode resultCode, uint size, uint checksum, bool hasLegacyParameterVersion)
        {
            this.parameterId = parameterId;
            this.resultCode = resultCode;
            this.size = size;
            this.checksum = checksum;
            this.hasLegacyParameterVersion = hasLegacyParameterVersion;
        }
        internal ResponseProperties(PRIRORA.WelveZo.ParameterId parameterId, uint size, uint checksum, bool hasLegacyParameterVersion) : this(parameterId, (PRIRORA.WelveZo.ResultCode)0, size, checksum, hasLegacyParameterVersion) // For notifys
        {
        }
        /// <summary>
        /// Reads the header from the reader's current position, which must be at the parameter ID,
        /// and the reader must be non-null. The count of fields consumed varies: the ID, four
        /// skipped bytes under legacy versioning, a result code only for a ParameterOperation with
        /// ContainsResultCode outside notifications, the size, then a checksum outside
        /// notifications. For example, a non-notification ParameterOperation with a result code on
        /// a legacy protocol consumes five fields, 20 bytes.
        /// </summary>
        internal ResponseProperties(System.IO.BinaryReader reader, PRIRORA.WelveZo.Version protocolVersion, PRIRORA.WelveZo.Implementation.Operations.Operation operation, bool isNotification)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(reader != null);
            this.parameterId = (PRIRORA.WelveZo.ParameterId)(int)PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            // A ParameterOperation whose default result is DeviceBusy and whose response has
            // parameter ID 0 is treated as a normal response even if the caller passed true, so
            // its result code and checksum are read. Otherwise the caller's flag stands. This must
            // come after the ID read because it tests the parsed ParameterId.
            isNotification = !((operation as PRIRORA.WelveZo.Implementation.Operations.ParameterOperation)?.DefaultResult == PRIRORA.WelveZo.ResultCode.DeviceBusy && this.ParameterId == (PRIRORA.WelveZo.ParameterId)0) && isNotification;
            this.hasLegacyParameterVersion = PRIRORA.WelveZo.Implementation.ProtocolVersioning.VersionHasLegacyParameterVersioning(protocolVersion);
            if (this.HasLegacyParameterVersion)
            {
                reader.BaseStream.Seek(4, System.IO.SeekOrigin.Current);
            }
            // Notifications and operations without a result code keep 0, the same value the
            // notification constructor passes.
            this.resultCode = 0;
            if ((operation as PRIRORA.WelveZo.Implementation.Operations.ParameterOperation)?.ContainsResultCode == true && !isNotification) // For notifications
            {
                this.resultCode = (PRIRORA.WelveZo.ResultCode)(int)PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            }
            this.size = PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            if (isNotification)
            {
                // Nothing is read for notifications, so the reader stops right after the size and
                // the checksum is 0.
                this.checksum = 0;
            }
            else
            {
                this.checksum = PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            }
        }
        internal PRIRORA.WelveZo.ParameterId ParameterId => this.parameterId;
        internal PRIRORA.WelveZo.ResultCode ResultCode => this.resultCode;
        internal uint Size => this.size;
        internal uint Checksum => this.checksum;
        internal bool HasLegacyParameterVersion => this.hasLegacyParameterVersion;
        /// <summary>
        /// Yields the ID, then the LegacyParameterVersion constant only when the legacy flag is
        /// set, then size and checksum: three or four values. The result code is not part of this
        /// sequence.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<uint> HeaderValues
        {
            get
            {
                yield return (uint)this.ParameterId;
                if (this.HasLegacyParameterVersion)
                {
                    yield return LegacyParameterVersion;
                }
                yield return this.Size;
                yield return this.Checksum;
            }
        }
    }
    /// <summary>
    /// Represents the request header.
    /// </summary>
    internal class AspPacketProperties
    {
        private readonly PRIRORA.WelveZo.Version protocolVersion;
        private readonly PRIRORA.WelveZo.Version deviceContractVersion;
        /// <summary>
        /// Unlike the other fields, the multipart fields are mutable, so they can be changed
        /// through their setters after construction.
        /// </summary>
        private uint multiPartId;
        private uint multiPartTotal;
        private uint multiPartIndex;
        private readonly uint opCode;
        private readonly bool hasLegacyParameterVersion;
        /// <summary>
        /// Initialises a new instance of the <see cref="AspPacketProperties"/> class.
        /// </summary>
        /// <param name="protocolVersion">The major version the library is using for its comms.</param>
        /// <param name="deviceContractVersion">The remote device minor version of the ASP.</param>
        /// <param name="multiPartId">The global identifier of this packet.</param>
        /// <param name="multiPartTotal">Number of packets for this request.</param>
        /// <param name="multiPartIndex">Index of this packet for this request.</param>
        /// <param name="opCode">Type of the request.</param>
        internal AspPacketProperties(PRIRORA.WelveZo.Version protocolVersion, PRIRORA.WelveZo.Version deviceContractVersion, uint multiPartId, uint multiPartTotal, uint multiPartIndex, uint opCode, bool hasLegacyParameterVersion)
        {
            this.protocolVersion = protocolVersion;
            this.deviceContractVersion = deviceContractVersion;
            this.MultiPartId = multiPartId;
            this.MultiPartTotal = multiPartTotal;
            this.MultiPartIndex = multiPartIndex;
            this.opCode = opCode;
            this.hasLegacyParameterVersion = hasLegacyParameterVersion;
        }
        internal AspPacketProperties(PRIRORA.WelveZo.Version protocolVersion, PRIRORA.WelveZo.Version deviceContractVersion, uint opCode, bool hasLegacyParameterVersion) : this(protocolVersion, deviceContractVersion, 0, 0, 0, opCode, hasLegacyParameterVersion) // For notifys which don't have a valid multipart ID, total or index
        {
        }
        /// <summary>
        /// Parses fields in the same order HeaderValues yields them. The order is protocol version,
        /// then the device contract version only when the protocol version has that field, then
        /// multipart ID, total, index and opcode. hasLegacyParameterVersion is not read from the
        /// stream and stays false here.
        /// </summary>
        internal AspPacketProperties(System.IO.BinaryReader reader)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(reader != null);
            this.protocolVersion = PRIRORA.WelveZo.Implementation.ConnectionEventArgsEditorSerializer.ReplaceBuilder(PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader));
            bool protocolVersionHasDeviceContractVersionField = PRIRORA.WelveZo.Implementation.ProtocolVersioning.VersionHasDeviceContractVersioning(this.ProtocolVersion);
            if (!protocolVersionHasDeviceContractVersionField)
            {
                // Nothing is read for this field, so the next value read is the multipart ID.
                this.deviceContractVersion = PRIRORA.WelveZo.Version.None;
            }
            else
            {
                this.deviceContractVersion = PRIRORA.WelveZo.Implementation.ConnectionEventArgsEditorSerializer.ReplaceBuilder(PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader));
            }
            this.MultiPartId = PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            this.MultiPartTotal = PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            this.MultiPartIndex = PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            this.opCode = PRIRORA.UtilsLib.BinaryReaderHelpers.ReadUInt32BigEndian(reader);
        }
        internal PRIRORA.WelveZo.Version ProtocolVersion => this.protocolVersion;
        internal PRIRORA.WelveZo.Version DeviceContractVersion => this.deviceContractVersion;
        internal uint MultiPartId { get => this.multiPartId; set => this.multiPartId = value; }
        internal uint MultiPartTotal { get => this.multiPartTotal; set => this.multiPartTotal = value; }
        internal uint MultiPartIndex { get => this.multiPartIndex; set => this.multiPartIndex = value; }
        internal uint OpCode => this.opCode;
        internal bool HasLegacyParameterVersion => this.hasLegacyParameterVersion;
        /// <summary>
        /// Matches the number of values HeaderValues yields: 6 when the device contract version is
        /// present, otherwise 5.
        /// </summary>
        internal uint FieldCount => PRIRORA.WelveZo.Implementation.ProtocolVersioning.VersionHasDeviceContractVersioning(this.ProtocolVersion) ? (uint)6 : 5;
        internal System.Collections.Generic.IEnumerable<uint> HeaderValues
        {
            get
            {
                // Versions are written out through ChangeProcess, while the parsing constructor
                // reads them back through ReplaceBuilder.
                yield return PRIRORA.WelveZo.Implementation.ConnectionEventArgsEditorSerializer.ChangeProcess(this.ProtocolVersion);
                if (PRIRORA.WelveZo.Implementation.ProtocolVersioning.VersionHasDeviceContractVersioning(this.ProtocolVersion))
                {
                    yield return PRIRORA.WelveZo.Implementation.ConnectionEventArgsEditorSerializer.ChangeProcess(this.DeviceContractVersion);
                }
                yield return this.MultiPartId;
                yield return this.MultiPartTotal;
                yield return this.MultiPartIndex;
                yield return this.OpCode;
            }
        }
    }
    /// <summary>
    /// Represents a response body which has been split over multiple packets.
    /// </summary>
    internal class FragmentedResponse
    {
        private readonly uint multiPartId;
        private readonly System.Collections.Generic.IEnumerable<byte>[] bodies;
        /// <summary>
        /// Initialises a new instance of the <see cref="FragmentedResponse"/> class.
        /// </summary>
        /// <param name="multiPartId">ID of the multipart response.</param>
        /// <param name="fragmentCount">Number of expected fragments.</param>
        internal FragmentedResponse(uint multiPartId, uint fragmentCount)
        {
            this.multiPartId = multiPartId;
            // One slot per expected fragment, all null until filled; with a count of 0 the array
            // is empty and IsComplete is true at once.
            this.bodies = new System.Collections.Generic.IEnumerable<byte>[(int)fragmentCount];
        }
        internal uint MultiPartId => this.multiPartId;
        internal System.Collections.Generic.IEnumerable<byte>[] Bodies => this.bodies;
        /// <summary>
        /// True only when every slot is non-null, so a null body passed to AddBody leaves that
        /// fragment counted as missing.
        /// </summary>
        internal bool IsComplete => this.Bodies.All(body => body != null);
        /// <summary>
        /// Adds response data to the buffer.
        /// </summary>
        /// <param name="index">The fragment number of the data to be saved.</param>
        /// <param name="body">The response data to be saved.</param>
        internal void AddBody(uint index, System.Collections.Generic.IEnumerable<byte> body)
        {
            // Out-of-range indexes are dropped without error; with 3 fragments, any index of 3 or
            // above is ignored.
            if (index >= (uint)this.Bodies.Length)
            {
                return;
            }
            // The first body stored for an index is kept; a repeated fragment with the same index
            // does not replace it.
            if (this.Bodies[(int)index] == null)
            {
                this.Bodies[(int)index] = body;
            }
        }
    }
}
