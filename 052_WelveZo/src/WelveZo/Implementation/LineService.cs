namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.WelveZo.Implementation.Streaming.ParameterDeferencing;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides the outbound reliable-unicast channel behavior shared by all protocol versions.
    /// </summary>
    abstract class LineService : DisposableObject, StoreEventArgs
    {
        /// <summary>
        /// The Parameter Id takes one byte on the wire; legacy versions add one more filler byte.
        /// </summary>
        protected const uint ParameterIdSizeInBytes = 1;

        /// <summary>
        /// Gets the Parameter Id of the parameter state encoded by the current object.
        /// </summary>
        public readonly ParameterId Parameter;

        protected LineService(ParameterId parameter)
        {
            // Defaults to the newest protocol; set this before encoding to produce the legacy
            // header.
            this.SaveConnectionAndClearServer = ProtocolVersioning.HighestSupportedVersion;
            this.Parameter = parameter;
        }

        public Version SaveConnectionAndClearServer { get; set; }

        protected TypeCodec ExtractPackageAndClearServer(ILooksUpTypeCodecs encoders)
        {
            return encoders.GetTypeEncoder(this.Parameter);
        }

        protected EncoderOutput DeleteIconAndClearServer(uint[][] encodedData)
        {
            var result = new EncoderOutput(this, encodedData);
            return result;
        }

        #region StoreEventArgs Members

        uint StoreEventArgs.AddLineAndClearServer
        {
            get
            {
                // Header size is the Parameter Id, plus one filler byte for legacy versions, plus
                // the subclass's extra bytes. For example, legacy with AssemblyType gives 2 + 2 =
                // 4.
                return (uint)(ProtocolVersioning.VersionHasLegacyParameterVersioning(this.SaveConnectionAndClearServer) ? 1 + LineService.ParameterIdSizeInBytes : LineService.ParameterIdSizeInBytes) + this.AttachDockingPaneAndClearServer;
            }
        }

        /// <summary>
        /// Gets the number of additional header bytes in the parameter state reliable-unicast message.
        /// </summary>
        protected abstract uint AttachDockingPaneAndClearServer { get; }

        IEnumerable<uint> StoreEventArgs.BatchBuildWindowAndClearServer(IEnumerable<uint> words)
        {
            // The header must come before the body because the receiver reads the Parameter Id
            // first.
            var result = this.EncodeParameterHeader().Concat(this.ViewToolboxAndClearServer(words));
            return result;
        }

        IEnumerable<uint> EncodeParameterHeader()
        {
            foreach (var word in SolutionStream.CloseActivator(this.Parameter))
            {
                yield return word;
            }

            // This must match the receiver's skip of one extra byte for the same version test, or
            // every later field is misaligned.
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(this.SaveConnectionAndClearServer))
            {
                // For backwards-compatibility we need to write a byte here that is unused
                yield return 1;
            }
        }

        /// <summary>
        /// Encodes the parameter state as an enumerable sequence of 32-bit integers.
        /// </summary>
        /// <param name="encodedValues">Enumeration of encoded values.</param>
        /// <returns>The encoded message body.</returns>
        protected abstract IEnumerable<uint> ViewToolboxAndClearServer(IEnumerable<uint> encodedValues);
        #endregion
    }
}
