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
    /// Provides the I/O driver implementation for the 8 I/O stage box with gain compensation.
    /// </summary>
    [StageBoxSpecification(8, 0, 0, 0)]
    [StageBoxDeviceContracts()]
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    internal sealed class MethodResolver : NetworkLoader
    {
        /// <summary>
        /// Contains the number of inputs.
        /// </summary>
        public const ushort uri = 8;

        #region Instantiation
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MethodResolver" />
        /// class.
        /// </summary>
        private MethodResolver(DeviceDriverConstructionArgs args)
            : base(args, RequiredChannelRanges)
        {
            // FinishInit runs once the base constructor has received the channel ranges, and it is
            // the last step of construction.
            this.FinishInit();
        }
        #endregion

        #region Constants
        /// <summary>
        /// Contains RequiredChannelRanges supported by StageBox.
        /// </summary>
        static readonly DanteChannelRanges RequiredChannelRanges = new DanteChannelRanges(inputRange: new RangeSpecifier(value: 8, size: 8), outputRange: new RangeSpecifier(value: 0, size: 0));
        #endregion

        #region Nested Types

        /// <summary>
        /// Provides the I/O driver factory that captures this I/O driver implementation.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class AspectTree :
            DatabaseSite<MethodResolver>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AspectTree"/> class.
            /// </summary>
            [ImportingConstructor]
            private AspectTree(CompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            /// <inheritdoc/>
            protected override DeviceDriverBase ReplaceControl(DeviceDriverConstructionArgs args)
            {
                // Called by the exported factory; the constructor is private, so this is the only
                // place a driver of this model is created.
                return new MethodResolver(args);
            }

            /// <inheritdoc/>
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // The device id is converted through the shared helper on the base class, so all
                // compensated models map ids the same way.
                return NetworkLoader.DeleteEditorAndDisconnectNetwork(danteDeviceId);
            }
        }

        #endregion
    }
}
