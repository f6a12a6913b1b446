namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Linq;

    using SolteRen;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.WelveZo.Implementation.Streaming.ParameterDeferencing;

    using PRIRORA.UtilsLib;

    using Version = PRIRORA.WelveZo.Version;

    /// <summary>
    /// Provides the inbound reliable-unicast channel behavior shared by all protocol versions.
    /// </summary>
    abstract class XmlFileType : DisposableObject, IReportsDecodingErrors
    {
        /// <summary>
        /// Upper bound for a plausible parameter-state size: one hundred maximum payloads, each
        /// counted at four bytes per unit.
        /// </summary>
        public static readonly uint ProtocolOverheadMax = ConMon.MessagePayload.MaxSizeBytes * 4 * 100;

        /// <summary>
        /// Reads the header in wire order: Parameter Id, then the legacy filler byte if the version
        /// has one; later reads depend on this order.
        /// </summary>
        protected XmlFileType(Version version, ByteStream reader)
        {
            // The first byte of the parameter state reliable-unicast message encodes the Parameter Id
            //
            this.Parameter = SolutionStream.ClearServer(reader);
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(version))
            {
                // For legacy versions there is an additional byte that is unused, we skip over it
                //
                PluginFactory.ClearServer(reader);
            }

            // For an unrecognised Parameter Id, DereferencingScheme stays null and subclasses must
            // not decode the body.
            this.ParameterStatesAreDecodable = this.Parameter.IsDefined();
            if (!this.ParameterStatesAreDecodable)
            {
                // If the Parameter Id is one that we don't understand, we skip over the entirety of this message
                //
                return;
            }

            this.DereferencingScheme = new Scheme(this.Parameter);
        }

        /// <summary>
        /// True when the declared size is within ProtocolOverheadMax; zero passes.
        /// </summary>
        protected static bool PrintRegistryAndClearServer(uint sizeInBytes)
        {
            bool result = sizeInBytes <= ProtocolOverheadMax;
            return result;
        }

        /// <summary>
        /// Builds the most specific result the dereferencer allows, checking a channel number
        /// before an ownership domain; with neither, or no dereferencer, a plain ParameterData is
        /// returned.
        /// </summary>
        protected static ParameterData ViewConnectionAndClearServer(ParameterDereferencer dereferencer = null, object data = null, ResultCode errorCode = default(ResultCode))
        {
            if (dereferencer != null)
            {
                if (dereferencer.ChannelNumber != null)
                {
                    // it could be a channel number
                    return new ParameterChannelData(errorCode, dereferencer.ChannelNumber, data);
                }

                if (dereferencer.OwnershipDomain != null)
                {
                    return new OwnershipDomainData(dereferencer.OwnershipDomain, errorCode, data);
                }
            }

            return new ParameterData(errorCode, data);
        }

        /// <summary>
        /// Controls how a parameter's Reason Id (if any) is encoded in the associated reliable-unicast message.
        /// </summary>
        protected Scheme DereferencingScheme { get; private set; }

        /// <summary>
        /// Gets the Parameter Id for the associated parameter state.
        /// <see cref="ParameterStatesAreDecodable"/> must be true before accessing this property.
        /// </summary>
        public readonly ParameterId Parameter;

        /// <summary>
        /// Gets or sets the size of the parameter state encoded by the message, in bytes.
        /// </summary>
        protected uint ExtractedDataSize { get; private set; }

        /// <summary>
        /// Sets the size of the parameter state encoded by the message and skips the message if it is too large.
        /// </summary>
        /// <param name="sizeBytes">The size of the parameter state in bytes.</param>
        /// <returns>True if the parameter state is of a plausible size.</returns>
        protected bool GenerateFunctionAndClearServer(uint sizeBytes)
        {
            // Zero doubles as "not yet set", so a first call with size zero lets a second call go
            // through.
            if (this.ExtractedDataSize != 0)
            {
                throw new InvalidOperationException("ExtractedDataSize may only be set once");
            }

            // The size is stored even when it is rejected, so ExtractedDataSize reflects what the
            // message claimed.
            this.ExtractedDataSize = sizeBytes;
            if (!PrintRegistryAndClearServer(this.ExtractedDataSize))
            {
                // Callers stop reading at this point, so the rest of the message is left unread.
                this.DataAssumedCorrupt = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the checksum on a received reliable-unicast message and skips the message if the checksums do not match.
        /// </summary>
        /// <param name="messageChecksum">The checksum of the reliable-unicast message.</param>
        /// <param name="payload">The payload portion of the reliable-unicast message.</param>
        /// <returns>True if the checksum is verified.</returns>
        protected bool FormatProjectAndClearServer(uint messageChecksum, uint[] payload)
        {
            // The checksum covers only the body words, not the header or the size field.
            var computedChecksum = SolutionContext.CloseActivator(payload);
            if (computedChecksum != messageChecksum)
            {
                // ParameterDatas stays null, so BuildProjectAndClearServer yields an empty
                // collection.
                this.DataFailedChecksum = true;
                return false;
            }

            return true;
        }

        protected TypeCodec DeleteOptionsAndClearServer(ILooksUpTypeCodecs encoders)
        {
            return encoders.GetTypeEncoder(this.Parameter);
        }

        /// <summary>
        /// Gets true if the Parameter Id associated with the parameter state is recognized.
        /// </summary>
        public bool ParameterStatesAreDecodable { get; private set; }

        /// <summary>
        /// Gets true if the received parameter state suffered a checksum error.
        /// </summary>
        public bool DataFailedChecksum { get; private set; }

        /// <summary>
        /// Gets true if the received parameter state fails basic sanity checking.
        /// </summary>
        public bool DataAssumedCorrupt { get; private set; }

        /// <summary>
        /// Gets the fully formed parameter state collection produced by this message.
        /// </summary>
        public ParameterStateCollection BuildProjectAndClearServer
        {
            // A new collection is built on each access; a message that was rejected or skipped
            // produces an empty one rather than null.
            get
            {
                var result = new ParameterStateCollection(this.Parameter, this.ParameterDatas ?? Enumerable.Empty<ParameterData>());
                return result;
            }
        }

        /// <summary>
        /// Gets or sets the set of received parameter states.
        /// </summary>
        protected ParameterData[] ParameterDatas { get; set; }
    }
}
