/*
 * Describes one parameter record inside a message body: parameter ID, optional result code, size
 * in 4-byte tokens and checksum. When read from a stream, the legacy version field and the result
 * code are read only when the protocol and operation call for them. After an undefined-ID update,
 * the result code and checksum are not read at all. Tokens gives the header as 32-bit words for
 * output, and does not include the result code.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    class ParameterHeader
    {
        private const uint LegacyParameterIdVersion = 1;

        private readonly ParameterId parameterId;
        private readonly ResultCode resultCode;
        private readonly uint size;
        private readonly uint checksum;
        private readonly bool hasLegacyParameterVersion;

        internal ParameterHeader(ParameterId parameterId, ResultCode resultCode, uint size, uint checksum,
            bool hasLegacyParameterVersion)
        {
            this.parameterId = parameterId;
            this.resultCode = resultCode;
            this.size = size;
            this.checksum = checksum;
            this.hasLegacyParameterVersion = hasLegacyParameterVersion;
        }

        /// <summary>
        /// Uses ResultCode.Success as the result code.
        /// </summary>
        internal ParameterHeader(ParameterId parameterId, uint size, uint checksum, bool hasLegacyParameterVersion)
            : this(parameterId, ResultCode.Success, size, checksum, hasLegacyParameterVersion)
        {
        }

        /// <summary>
        /// The caller passes followsUndefinedUpdate, so the reading rules can change partway
        /// through a body.
        /// </summary>
        internal ParameterHeader(BinaryReader reader, Version protocolVersion, Operation operation, bool followsUndefinedUpdate)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(reader != null);

            this.parameterId = (ParameterId)reader.ReadUInt32BigEndian();

            // Fields are omitted only after an undefined update has been seen, and only for
            // headers that are not themselves an undefined-ID update. For example, with an Update
            // operation, an Undefined header still reads its checksum, while a later defined
            // header reads neither result code nor checksum.
            bool omitsResultAndChecksum = !((operation as ParameterOperation)?.DefaultResult == Result.Update &&
                          ParameterId == ParameterId.Undefined) &&
                         followsUndefinedUpdate;

            this.hasLegacyParameterVersion = ProtocolVersioning.VersionHasLegacyParameterVersioning(protocolVersion);
            if (HasLegacyParameterVersion)
            {
                // Skip the now-unused legacy parameter version field.
                reader.BaseStream.Seek(4, SeekOrigin.Current);
            }

            this.resultCode = ResultCode.Success;
            // The result code is read only when the operation declares one and the fields are not
            // omitted. Otherwise it stays Success.
            if (((operation as ParameterOperation)?.ContainsResultCode ?? false) && !omitsResultAndChecksum)
            {
                this.resultCode = (ResultCode)reader.ReadUInt32BigEndian();
            }

            this.size = reader.ReadUInt32BigEndian();

            // An omitted checksum is stored as 0. The decoder skips validation for exactly these
            // headers.
            this.checksum = omitsResultAndChecksum ? 0 : reader.ReadUInt32BigEndian();
        }

        internal ParameterId ParameterId
        {
            get { return this.parameterId; }
        }

        internal ResultCode ResultCode
        {
            get { return this.resultCode; }
        }

        internal uint Size
        {
            get { return this.size; }
        }

        internal uint Checksum
        {
            get { return this.checksum; }
        }

        internal bool HasLegacyParameterVersion
        {
            get { return this.hasLegacyParameterVersion; }
        }

        /// <summary>
        /// Emits the ID, the constant legacy version when applicable, the size and the checksum.
        /// The result code is never emitted.
        /// </summary>
        internal IEnumerable<uint> Tokens
        {
            get
            {
                yield return (uint)ParameterId;

                if (HasLegacyParameterVersion)
                {
                    yield return LegacyParameterIdVersion;
                }

                yield return Size;
                yield return Checksum;
            }
        }
    }
}
