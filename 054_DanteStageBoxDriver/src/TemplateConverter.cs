using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provides a device driver for the 8 channel Dante Analogue Input/Output Stage Box.
    /// </summary>
    [StageBoxDeviceContracts]
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    [StageBoxSpecification(8, 8, 4, 4)]
    internal sealed class TemplateConverter : ComponentInvoker
    {
        /// <summary>
        /// Number of analogue input channels, matching the first value of the stage box
        /// specification.
        /// </summary>
        public const ushort rootTimer = 8;

        /// <summary>
        /// Number of analogue output channels, matching the second value of the stage box
        /// specification.
        /// </summary>
        public const ushort categorySet = 8;

        /// <summary>
        /// The Dante channel ranges of this device driver.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(8, 0), new RangeSpecifier(8, 0));

        #region Constructors

        /// <summary>
        /// Private to ensure the driver can only be constructed with the DeviceDriverConstructionArgs object provided by the DeviceDriverFactory.
        /// </summary>
        /// <param name="args">The device driver construction arguments provided by the DeviceDriverFactory.</param>
        private TemplateConverter(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // Called after the base constructor has stored the channel ranges, so the setup covers
            // both the 8 inputs and 8 outputs.
            EditSolutionAndTestStream();
        }

        #endregion

        /// <summary>
        /// Exported so composition finds this factory among all device driver factories.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class CommandSite : DriveStream<TemplateConverter>
        {
            #region Constructors

            /// <summary>
            /// The constructor is public here, whereas the sibling factories use private importing
            /// constructors.
            /// </summary>
            [ImportingConstructor]
            public CommandSite(UncompensatedEightInOutClassification classification)
                : base(classification)
            {}

            #endregion

            /// <summary>
            /// Creates the device driver for the given device driver construction arguments.
            /// </summary>
            /// <param name="args">The construction arguments for the device driver to be created.</param>
            /// <returns>The device driver for the given device driver construction arguments.</returns>
            protected override ContextLayoutRegistryTree DetachBookmark(DeviceDriverConstructionArgs args)
            {
                // The driver constructor is private, so this nested factory is the only place that
                // creates the driver.
                return new TemplateConverter(args);
            }
        }
    }
}
