/*
 * Decodes the common header of incoming parameter data from a ByteStream and holds the checks and
 * results that concrete decoders share. The constructor takes the parameter id and skips one extra
 * value under legacy versioning. It builds a dereferencing scheme only when the id is defined.
 * FormContext, for example, then calls ExitAddinAndJoinDirectory and GenerateGroupAndJoinDirectory
 * in that order and fills ParameterDatas; callers read the outcome through the flags and
 * RemoveActivatorAndJoinDirectory.
 */
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class AspectType: DisposableObject, IReportsDecodingErrors
    {
        protected AspectType(Version version, ByteStream stream)
        {
            fontMapAndurlInstance = QueueScope.JoinDirectory(stream);

            // The legacy value is consumed only to keep the stream positioned; it is not stored.
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(version))
                IconDictionary.JoinDirectory(stream);

            ParameterStatesAreDecodable = fontMapAndurlInstance.IsDefined();

            // With an undefined id DereferencingScheme stays null, so subclasses must check
            // ParameterStatesAreDecodable before using it.
            if (!ParameterStatesAreDecodable)
                return;

            DereferencingScheme = new ParameterDeferencing.Scheme(fontMapAndurlInstance);
        }

        private ParameterDeferencing.Scheme dereferencingScheme;
        protected ParameterDeferencing.Scheme DereferencingScheme
        {
            get { return dereferencingScheme; }
            private set { dereferencingScheme = value; }
        }

        public readonly ParameterId fontMapAndurlInstance;

        private uint extractedDataSize;
        protected uint ExtractedDataSize
        {
            get { return extractedDataSize; }
            private set { extractedDataSize = value; }
        }

        protected bool ExitAddinAndJoinDirectory(uint size)
        {
            // Zero counts as unset, so after a size of 0 a second call does not throw.
            if (ExtractedDataSize != 0)
                throw new System.InvalidOperationException("ExtractedDataSize may only be set once");

            // The size is stored even when it exceeds the limit; only DataAssumedCorrupt records
            // the rejection.
            ExtractedDataSize = size;
            if (EnableMemoryAndJoinDirectory(ExtractedDataSize))
                return true;

            DataAssumedCorrupt = true;
            return false;
        }

        /// <summary>
        /// Upper bound for ExtractedDataSize: four hundred times MessagePayload.MaxSizeBytes; a
        /// size equal to it still passes.
        /// </summary>
        public static readonly uint uriDisposedAndurlInstance
            = SolteRen.ConMon.MessagePayload.MaxSizeBytes * 4 * 100;
        protected static bool EnableMemoryAndJoinDirectory(uint totalPostDecodingReserveable)
        {
            return totalPostDecodingReserveable <= uriDisposedAndurlInstance;
        }

        protected bool GenerateGroupAndJoinDirectory(uint checksum, uint[] buffer)
        {
            // A mismatch sets DataFailedChecksum and leaves it to the caller to stop decoding.
            if (ActivityProvider.ProcessIcon(buffer) == checksum)
                return true;

            DataFailedChecksum = true;
            return false;
        }

        public bool ParameterStatesAreDecodable { get; private set; }
        public bool DataFailedChecksum { get; private set; }
        public bool DataAssumedCorrupt { get; private set; }

        protected ParameterData[] ParameterDatas { get; set; }
        public ParameterStateCollection RemoveActivatorAndJoinDirectory
        {
            // Before ParameterDatas is assigned, for example after an early return in decoding,
            // this yields an empty collection for the id.
            get
            {
                return new ParameterStateCollection(
                    fontMapAndurlInstance, this.ParameterDatas ?? Enumerable.Empty<ParameterData>());
            }
        }

        protected static ParameterData EnableViewAndJoinDirectory(
            ParameterDereferencer dereferencer = null, object defaultDataObject = null,
            ResultCode defaultResult = default(ResultCode))
        {
            // A channel number takes priority over an ownership domain; a null dereferencer, or
            // one with neither, gives plain ParameterData.
            if (dereferencer != null)
            {
                if (dereferencer.ChannelNumber != null)
                    return new ParameterChannelData(defaultResult,
                        dereferencer.ChannelNumber, defaultDataObject);

                // Casting to object compares the reference directly, bypassing any == overload on
                // the domain type.
                if ((object)dereferencer.OwnershipDomain != null)
                    return new OwnershipDomainData(dereferencer.OwnershipDomain, defaultResult, defaultDataObject);
            }

            return new ParameterData(defaultResult, defaultDataObject);
        }

        protected TypeCodec BuildDomainAndJoinDirectory(ILooksUpTypeCodecs codecLookup)
        {
            return codecLookup.GetTypeEncoder(fontMapAndurlInstance);
        }
    }
}
