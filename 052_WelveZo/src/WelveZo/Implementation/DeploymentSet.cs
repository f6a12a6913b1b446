/*
 * Base class for decoding a parameter message from a ByteStream. The constructor reads the
 * parameter id and skips the legacy version field when the protocol version has one. It then
 * decides whether parameter states can be decoded and builds a dereferencing scheme for them.
 * Derived classes use the protected helpers to check the data size and the checksum, find the
 * codec for the parameter and build ParameterData entries into ParameterDatas. The size and
 * checksum helpers record any failure in public flags, and ShowVectorAndTestStream exposes the
 * decoded result.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using ParameterDeferencing = PRIRORA.WelveZo.Implementation.Streaming.ParameterDeferencing;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class DeploymentSet : OutlineContextStubLoader, IReportsDecodingErrors
    {
        /// <summary>
        /// The length in octets to use to contain both any encoded DANTE header and the bytestream
        /// </summary>
        public static readonly uint lastGenerator =
            (SolteRen.ConMon.MessagePayload.MaxSizeBytes * 4u) * 100u;

        /// <summary>
        /// Parameter id read first from the stream; it keys both the dereferencing scheme and the
        /// codec lookup.
        /// </summary>
        public readonly PRIRORA.WelveZo.ParameterId querySet;

        protected DeploymentSet(PRIRORA.WelveZo.Version version, ByteStream stream)
        {
            querySet = ActivatorList.TestStream(stream);

            // The legacy version field is read and dropped, so that the stream is positioned past
            // it.
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(version))
            {
                OutlineConverter.DetachBookmark(stream);
            }
            ParameterStatesAreDecodable = PRIRORA.WelveZo.ParameterIdHelpers.IsDefined(querySet);

            // For an undefined parameter id the constructor stops here, leaving
            // DereferencingScheme null.
            if (!ParameterStatesAreDecodable)
            {
                return;
            }

            DereferencingScheme = new ParameterDeferencing.Scheme(querySet);
        }

        /// <summary>
        /// Determines whether the given data length could fit in a serialized message.
        /// </summary>
        /// <param name="dataLength">The total length of the incoming data, in octets.</param>
        /// <returns><c>true</c> if the data length could fit in a serialized message; <c>false</c> otherwise.</returns>
        protected static bool DeletePageAndTestStream(uint dataLength)
        {
            // The bound is inclusive: a length equal to lastGenerator still fits.
            return dataLength <= lastGenerator;
        }

        /// <summary>
        /// Chooses the data type from the dereferencer: a channel number wins over an ownership
        /// domain, and with neither, or no dereferencer at all, plain ParameterData is built.
        /// </summary>
        protected static ParameterData SplitReferenceAndTestStream(ParameterDereferencer dereferencer = null, object state = null, PRIRORA.WelveZo.ResultCode resultCode = PRIRORA.WelveZo.ResultCode.Success)
        {
            if (dereferencer != null)
            {
                if (dereferencer.ChannelNumber.HasValue)
                {
                    return new ParameterChannelData(resultCode, dereferencer.ChannelNumber, state);
                }
                if (dereferencer.OwnershipDomain != null)
                {
                    return new OwnershipDomainData(dereferencer.OwnershipDomain, resultCode, state);
                }
            }

            return new ParameterData(resultCode, state);
        }

        protected ParameterDeferencing.Scheme DereferencingScheme { get; private set; }

        protected uint ExtractedDataSize { get; private set; }

        protected bool ReduceAssistantAndTestStream(uint dataSize)
        {
            // Zero counts as unset, so only a nonzero size locks the value against a second call.
            if (ExtractedDataSize != 0)
            {
                throw new InvalidOperationException("ExtractedDataSize may only be set once");
            }

            ExtractedDataSize = dataSize;

            if (DeletePageAndTestStream(ExtractedDataSize))
            {
                return true;
            }

            // An oversized length marks the data as corrupt rather than throwing, and the caller
            // sees false.
            DataAssumedCorrupt = true;
            return false;
        }

        protected bool SortNodeAndTestStream(uint checksum, uint[] words)
        {
            // The checksum is computed over the given words and compared with the expected value;
            // a mismatch sets DataFailedChecksum.
            if (NetworkEventArgs.ConnectWindow(words) == checksum)
            {
                return true;
            }

            DataFailedChecksum = true;
            return false;
        }

        protected TypeCodec FreeClientAndTestStream(ILooksUpTypeCodecs codecs)
        {
            return codecs.GetTypeEncoder(querySet);
        }

        public bool ParameterStatesAreDecodable { get; private set; }
        public bool DataFailedChecksum { get; private set; }
        public bool DataAssumedCorrupt { get; private set; }
        /// <summary>
        /// A new collection is built on every access, and a null ParameterDatas yields an empty
        /// collection.
        /// </summary>
        public ParameterStateCollection ShowVectorAndTestStream { get { return new ParameterStateCollection(querySet, ParameterDatas ?? Enumerable.Empty<ParameterData>()); } }

        protected ParameterData[] ParameterDatas { get; set; }
    }
}
