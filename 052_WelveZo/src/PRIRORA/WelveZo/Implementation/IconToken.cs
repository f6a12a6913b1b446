/*
 * Base for decoded parameter messages. The constructor reads the parameter id from the stream,
 * skips a legacy version word when the protocol needs one, and builds a dereferencing scheme only
 * for defined ids. Derived constructors then record the data size, which is capped, and check the
 * checksum. The flags record why decoding stopped, and ParameterDatas stays null when it did.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Streaming;
    using UtilsLib;
    using Version = PRIRORA.WelveZo.Version;

    abstract class IconToken : DisposableObject, IReportsDecodingErrors
    {
        public readonly ParameterId ParameterId;

        /// <summary>
        /// Set only when the id is defined, so it stays null for undecodable ids.
        /// </summary>
        ParameterDeferencing.Scheme dereferencingSchemeBacker;

        uint extractedDataSize;
        
        bool parameterStatesAreDecodable;
        
        bool dataFailedChecksum;

        bool failedToDecodeData;

        ParameterData[] parameterStates;

        protected IconToken(Version protocolVersion, ByteStream stream)
        {
            ParameterId = FunctionResolver.ExtractControl(stream);
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(protocolVersion))
            {
                // The legacy version word is read and discarded so the stream stays aligned with
                // the fields that follow.
                ServerInfo.ExtractControl(stream);
            }
            ParameterStatesAreDecodable = ParameterIdHelpers.IsDefined(ParameterId);
            if (!ParameterStatesAreDecodable)
            {
                // Returning here leaves DereferencingScheme null, so derived classes must check
                // ParameterStatesAreDecodable before decoding entries.
                return;
            }
            this.DereferencingScheme = new ParameterDeferencing.Scheme(this.ParameterId);
        }

        /// <summary>
        /// For example, a payload maximum of 1000 bytes gives a limit of 1000 * 4 * 100 = 400000
        /// words.
        /// </summary>
        public static readonly uint MaxDataSize =
            PRIRORA.SolteRen.ConMon.MessagePayload.MaxSizeBytes * 4u * 100u;

        protected static bool ConnectConditionAndExtractControl(uint dataSize) => dataSize <= MaxDataSize;

        /// <summary>
        /// Builds the entry type from the dereferencer. A channel number wins over an ownership
        /// domain, and a null dereferencer, or one with neither, gives a plain ParameterData.
        /// </summary>
        protected static ParameterData InsertEditorAndExtractControl(
            Streaming.ParameterDereferencer dereferencer = null,
            object state = null,
            ResultCode resultCode = ResultCode.Success)
        {
            if (dereferencer != null)
            {
                if (dereferencer.ChannelNumber.HasValue)
                {
                    return new ParameterChannelData(
                       resultCode,
                        dereferencer.ChannelNumber,
                      state);
                }
                
                if (dereferencer.OwnershipDomain != null)
                {
                    return new OwnershipDomainData(
                        dereferencer.OwnershipDomain,
                        resultCode,
                        state);
                }
            }

            return new ParameterData(resultCode, state);
        }

        protected ParameterDeferencing.Scheme DereferencingScheme
        {
            get => dereferencingSchemeBacker;
            private set => dereferencingSchemeBacker = value;
        }

        protected uint ExtractedDataSize
        {
            get => extractedDataSize;
            private set => extractedDataSize = value;
        }

        protected bool DisconnectFormAndExtractControl(uint dataSize)
        {
            // The once-only guard tests for zero, so a recorded size of 0 does not block a second
            // call.
            if (this.ExtractedDataSize != 0)
            {
                throw new InvalidOperationException("ExtractedDataSize may only be set once");
            }

            this.ExtractedDataSize = dataSize;
            if (ConnectConditionAndExtractControl(this.ExtractedDataSize))
            {
                return true;
            }

            // An oversized length is flagged before any data is read, so the caller can stop
            // without reading a huge block.
            this.DataAssumedCorrupt = true;
            return false;
        }

        protected bool ExtractComponentAndExtractControl(uint checksum, [SuppressMessage("ReSharper", "ParameterTypeCanBeEnumerable.Local")] uint[] data)
        {
            if (BitmapToken.RegisterTreeNode(data) == checksum)
            {
                return true;
            }

            // A mismatch only sets the flag, and the caller decides whether to stop.
            this.DataFailedChecksum = true;
            return false;
        }

        protected TypeCodec ClearDomainAndExtractControl(ILooksUpTypeCodecs codecLookup) => codecLookup.GetTypeEncoder(this.ParameterId);

        public bool ParameterStatesAreDecodable
        {
            get => parameterStatesAreDecodable;
            private set => parameterStatesAreDecodable = value;
        }

        public bool DataFailedChecksum
        {
            get => dataFailedChecksum;
            private set => dataFailedChecksum = value;
        }

        public bool DataAssumedCorrupt
        {
            get => failedToDecodeData;
            private set => failedToDecodeData = value;
        }

        /// <summary>
        /// A null ParameterDatas after a failed decode gives an empty collection, not a null one.
        /// </summary>
        public ParameterStateCollection NavigateMethodAndExtractControl => new ParameterStateCollection(this.ParameterId, this.ParameterDatas ?? Enumerable.Empty<ParameterData>());

        protected ParameterData[] ParameterDatas
        {
            get => parameterStates;
            set => parameterStates = value;
        }
    }
}
