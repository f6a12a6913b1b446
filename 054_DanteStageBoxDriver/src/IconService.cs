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
    /// Provides the I/O driver implementation for the 16 input stage box without gain compensation.
    /// </summary>
    [StageBoxSpecification(16, 0, 4, 4)]
    [StageBoxDeviceContracts()]
    [DeviceClassification("16 In Dante Stage Box", false)]
    internal sealed class IconService : PartitionEventArgs
    {
        /// <summary>
        /// Contains the number of inputs.
        /// </summary>
        public const ushort uri = 16;

        #region Instantiation
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="IconService" />
        /// class.
        /// </summary>
        private IconService(DeviceDriverConstructionArgs args)
            : base(args, RequiredChannelRanges)
        {
            // FinishInit is the last step of construction and runs after the base class has
            // received the 16-input range with no outputs.
            this.FinishInit();
        }
        #endregion

        #region Constants

        /// <summary>
        /// Contains RequiredChannelRanges supported by StageBox.
        /// </summary>
        static readonly DanteChannelRanges RequiredChannelRanges = new DanteChannelRanges(new RangeSpecifier(16, 0), new RangeSpecifier(0, 0));
        #endregion

        #region Nested Types

        /// <summary>
        /// Provides the I/O driver factory that captures this I/O driver implementation.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class OptionsSite : DatabaseSite<IconService>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="OptionsSite"/> class.
            /// </summary>
            [ImportingConstructor]
            private OptionsSite(UncompensatedSixteenInClassification classification)
                : base(classification)
            {
            }


            /// <inheritdoc/>
            protected override DeviceDriverBase ReplaceControl(DeviceDriverConstructionArgs args)
            {
                // Unlike the compensated factories, this factory does not override the Dante id
                // conversion, so the base class behavior applies.
                return new IconService(args);
            }
        }

        #endregion
    }
}
