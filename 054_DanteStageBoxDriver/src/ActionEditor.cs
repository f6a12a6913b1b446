using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provides a device driver for the compensated 16 channel Dante Analogue Input Stage Box.
    /// </summary>
    [StageBoxDeviceContracts]
    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    [StageBoxSpecification(16, 0, 0, 0)]
    internal sealed class ActionEditor : ReferenceList
    {
        /// <summary>
        /// Number of analogue input channels on this model, matching the 16 inputs in the stage box
        /// specification.
        /// </summary>
        public const ushort rootTimer = 16;

        /// <summary>
        /// The Dante channel ranges of this device driver.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(16, 16), new RangeSpecifier(0, 0));

        #region Constructors

        /// <summary>
        /// Private to ensure the driver can only be constructed with the DeviceDriverConstructionArgs object provided by the DeviceDriverFactory.
        /// </summary>
        /// <param name="args">The device driver construction arguments provided by the DeviceDriverFactory.</param>
        private ActionEditor(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // Runs once the base has the channel ranges, so any per-channel setup it does sees all
            // 16 inputs.
            EditSolutionAndTestStream();
        }

        #endregion

        /// <summary>
        /// Exported so that composition discovers this factory alongside the other stage box
        /// factories.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class Package : DriveStream<ActionEditor>
        {
            #region Constructors

            /// <summary>
            /// The classification is supplied by composition; the constructor is private so only
            /// the container can build the factory.
            /// </summary>
            [ImportingConstructor]
            private Package(CompensatedSixteenInClassification classification)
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
                // Only this factory may call the private driver constructor, keeping construction
                // tied to factory-supplied args.
                return new ActionEditor(args);
            }
        }
    }
}
