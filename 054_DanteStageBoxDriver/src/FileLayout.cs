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
    /// Provides a device driver for the 16 channel Dante Analogue Input Stage Box.
    /// </summary>
    [StageBoxDeviceContracts]
    [DeviceClassification("16 In Dante Stage Box", false)]
    [StageBoxSpecification(16, 0, 4, 4)]
    internal sealed class FileLayout : ComponentInvoker
    {
        /// <summary>
        /// Number of analogue input channels on this uncompensated model; it has no outputs.
        /// </summary>
        public const ushort rootTimer = 16;

        /// <summary>
        /// The Dante channel ranges of this device driver.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(16, 0), new RangeSpecifier(0, 0));

        #region Constructors

        /// <summary>
        /// Private to ensure the driver can only be constructed with the DeviceDriverConstructionArgs object provided by the DeviceDriverFactory.
        /// </summary>
        /// <param name="args">The device driver construction arguments provided by the DeviceDriverFactory.</param>
        private FileLayout(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // Called once the base holds the channel ranges so setup sees every input channel.
            EditSolutionAndTestStream();
        }

        #endregion

        /// <summary>
        /// Exported so composition picks this factory up alongside the other stage box factories.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class FormEventArgs : DriveStream<FileLayout>
        {
            #region Constructors

            /// <summary>
            /// Composition supplies the uncompensated 16-input classification that selects this
            /// factory.
            /// </summary>
            [ImportingConstructor]
            private FormEventArgs(UncompensatedSixteenInClassification classification)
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
                // Only this factory can reach the private driver constructor.
                return new FileLayout(args);
            }
        }
    }
}
