/*
 * Holds the header of one parameter in a message: its id, an optional result code, a body size and
 * a checksum. The reading constructor takes these as big-endian words from a stream, using the
 * received operation and the version flags to decide which optional words are present. The other
 * constructors take the values directly, and Words turns the header back into 32-bit words.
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
    /// Represents the parameter header formed by the protocol. Parses a read parameter header and forms a protocol parameter header.
    /// </summary>
    internal class ParameterHeader
    {
        /// <summary>
        /// Constant emitted by Words in the extra legacy slot, the same slot the reading
        /// constructor skips.
        /// </summary>
        private const uint SizeInBytes = 1U;
        private readonly ParameterId _parameterId;
        private readonly ResultCode _resultCode;
        private readonly uint _size;
        private readonly uint _checksum;
        private readonly bool _hasLegacyParameterVersion;

        internal ParameterHeader(ParameterId parameterId, ResultCode resultCode, uint size, uint checksum, bool hasLegacyParameterVersion)
        {
            _parameterId = parameterId;
            _resultCode = resultCode;
            _size = size;
            _checksum = checksum;

            _hasLegacyParameterVersion = hasLegacyParameterVersion;
        }

        /// <summary>
        /// The result code defaults to zero.
        /// </summary>
        internal ParameterHeader(ParameterId parameterId, uint size, uint checksum, bool hasLegacyParameterVersion)
            : this(parameterId, 0, size, checksum, hasLegacyParameterVersion)
        {

        }

        internal ParameterHeader(BinaryReader reader, Version dcVersion, Operation receivedOperation, bool hasLegacyParameterVersion)
        {
            PriroraAssert.Assert(reader != null);

            _parameterId = (ParameterId)reader.ReadUInt32BigEndian();

            var paramOp = receivedOperation as ParameterOperation;
            var isUpdateRequest = receivedOperation is ParameterOperation && paramOp.DefaultResult == Result.Update;
            // When the caller passes the legacy flag, the checksum, and with it any result code,
            // is absent, except for an Update request on parameter 0.
            var omitsChecksum = !(isUpdateRequest && ParameterId == 0) & hasLegacyParameterVersion;
            // From here on the legacy flag comes from the device-contract version, not from the
            // hasLegacyParameterVersion argument.
            _hasLegacyParameterVersion = ProtocolVersioning.VersionHasLegacyParameterVersioning(dcVersion);

            var legacyOn = HasLegacyParameterVersion;
            if (legacyOn)
            {
                // Skips one 4-byte word unread, which needs a seekable stream.
                reader.BaseStream.Seek(sizeof(uint), SeekOrigin.Current);
            }

            // message header may or may not include a result code.
            _resultCode = 0;
            var hasResultCode = (receivedOperation as ParameterOperation)?.ContainsResultCode ?? false;

            // Example: with no legacy versioning on either side and an operation that contains a
            // result code, four words are read: id, result code, size and checksum.
            if (hasResultCode && !omitsChecksum)
            {
                _resultCode = (ResultCode)reader.ReadUInt32BigEndian();
            }

            _size = reader.ReadUInt32BigEndian();
            // A missing checksum is stored as 0.
            _checksum = omitsChecksum ? 0 : reader.ReadUInt32BigEndian();
        }

        internal ParameterId ParameterId => _parameterId;
        internal ResultCode ResultCode => _resultCode;
        internal uint Size => _size;
        internal uint Checksum => _checksum;
        internal bool HasLegacyParameterVersion => _hasLegacyParameterVersion;

        /// <summary>
        /// A result code is never emitted, so the output is the id, the legacy constant when the
        /// flag is set, the size and the checksum.
        /// </summary>
        internal IEnumerable<uint> Words
        {
            get
            {
                yield return (uint)ParameterId;

                if (HasLegacyParameterVersion)
                    yield return SizeInBytes;

                yield return Size;
                yield return Checksum;
            }
        }
    }
}
