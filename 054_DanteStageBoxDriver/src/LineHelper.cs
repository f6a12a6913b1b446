using System.ComponentModel.Composition;
using SolteRen;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provides the I/O driver implementation for the 8 I/O stage box without gain compensation.
    /// </summary>
    [StageBoxSpecification(8, 8, 4, 4)]
    [StageBoxDeviceContracts()]
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    internal sealed class LineHelper : PartitionEventArgs
    {
        /// <summary>
        ///     Contains the number of inputs.
        /// </summary>
        public const ushort uri = 8;

        /// <summary>
        ///     Contains the number of outs.
        /// </summary>
        public const ushort nextUserData = 8;

        #region Instantiation

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="LineHelper" />
        ///     class.
        /// </summary>
        private LineHelper(DeviceDriverConstructionArgs args)
            : base(args, RequiredChannelRanges)
        {
            // FinishInit is the last step of construction and runs after the base class has
            // received both the 8-input and the 8-output ranges.
            this.FinishInit();
        }

        #endregion

        #region Constants

        /// <summary>
        ///     Contains RequiredChannelRanges supported by StageBox.
        /// </summary>
        private static readonly DanteChannelRanges RequiredChannelRanges =
            new DanteChannelRanges(new RangeSpecifier(8, 0), new RangeSpecifier(8, 0));

        #endregion

        #region Nested Types

        /// <summary>
        ///     Provides the I/O driver factory that captures this I/O driver implementation.
        /// </summary>
        [Export(typeof (DeviceDriverFactory))]
        internal sealed class ActivityScope : DatabaseSite<LineHelper>
        {
            /// <summary>
            ///     Initializes a new instance of the <see cref="ActivityScope" /> class.
            /// </summary>
            [ImportingConstructor]
            public ActivityScope(UncompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            /// <inheritdoc />
            protected override DeviceDriverBase ReplaceControl(DeviceDriverConstructionArgs args)
            {
                // The factory is exported to MEF and imports the uncompensated 8 I/O
                // classification; it creates a driver for each request.
                return new LineHelper(args);
            }
        }

        #endregion
    }
}
