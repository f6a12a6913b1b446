namespace PRIRORA.DanteStageBox.Driver
{
    using SolteRen;

    using PRIRORA.DanteStageBox.Annotations;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.DanteStageBox.Driver.Models;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.UtilsLib;

    /// <summary>Driver intended for the compensated version of an 8 I/O stage box.</summary>
    [StageBoxDeviceContracts]
    [StageBoxSpecification(PluginProviderEditorSerializer.pathInstance, 0, 0, 0)]
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    internal sealed class PluginProviderEditorSerializer : ImageDictionaryEditorSerializer
    {
        /// <summary>Number of transmit channels of this device.</summary>
        public const ushort pathInstance = 8;

        #region  Private Static Data Members

        /// <summary>Gets the PRIRORA severity trace source for this class.</summary>
        private static readonly SeverityTraceSource traceSource = 
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        /// <summary>Gets the auxiliary/supplementary PRIRORA severity trace source for this class.</summary>
        private static readonly SeverityTraceSource infoTraceSource = 
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)",
                                    System.Diagnostics.SourceLevels.Information);

        /// <summary>Dante channel capability set for this device driver.</summary>
        private static readonly DanteChannelRanges channelRanges =
            new DanteChannelRanges(
                new RangeSpecifier(pathInstance, pathInstance),
                new RangeSpecifier(0, 0));

        #endregion

        /// <summary>
        /// The channel ranges are fixed and shared by every instance: 8 receive channels and no
        /// transmit channels, as built in the static field.
        /// </summary>
        private PluginProviderEditorSerializer(DeviceDriverConstructionArgs args) 
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            // FinishInit runs only after the base constructor has applied the channel ranges, so
            // initialisation sees the full channel layout.
            this.FinishInit();
        }

        #region  Other Public Properties

        /// <summary>Gets the base object providing tracing/logging support.</summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return traceSource;
            }
        }

        /// <summary>Gets the base object providing tracing/logging support.</summary>
        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return infoTraceSource;
            }
        }

        #endregion

        /// <summary>Factory object for producing driver objects.</summary>
        internal sealed class AspectLoaderEditorSerializer : AddinListEditorSerializer<PluginProviderEditorSerializer>
        {
            /// <summary>Initializes a new instance of the <see cref="AspectLoaderEditorSerializer"/> class.</summary>
            /// <param name="classification">The implementing device class.</param>
            internal AspectLoaderEditorSerializer(CompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            /// <summary>Factory method that may be overridden to create a driver object.</summary>
            /// <param name="args">The driver construction arguments.</param>
            /// <returns>Returns the new driver object.</returns>
            protected override DeviceDriverBase PublishSelection(DeviceDriverConstructionArgs args)
            {
                // Each call builds a new driver from the given construction arguments; the
                // constructor asserts that these are not null.
                return new PluginProviderEditorSerializer(args);
            }

            /// <summary>Translates a Dante Device ID into a device driver ID.</summary>
            /// <param name="danteDeviceId">Identifies the device to be translated.</param>
            /// <returns>Returns the translated device driver ID.</returns>
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // Device ID translation goes to the shared helper in the base class, so this
                // driver's IDs match the other stage box drivers built on it.
                return ImageDictionaryEditorSerializer.UpdateQueueAndReplaceBuilder(danteDeviceId);
            }
        }
    }
}
