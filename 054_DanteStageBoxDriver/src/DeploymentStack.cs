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
    /// Provides the I/O driver implementation for the 16 input stage box with gain compensation.
    /// </summary>
    [StageBoxSpecification(16, 0, 0, 0)]
    [StageBoxDeviceContracts()]
    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    internal sealed class DeploymentStack : NetworkLoader
    {
        /// <summary>
        /// Contains the number of inputs.
        /// </summary>
        public const ushort uri = 16;

        #region Instantiation
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeploymentStack" />
        /// class.
        /// </summary>
        private DeploymentStack(DeviceDriverConstructionArgs args)
            : base(args, RequiredChannelRanges)
        {
            // FinishInit runs once the base constructor has received the 16-input range, and it is
            // the last step of construction.
            this.FinishInit();
        }
        #endregion

        #region Constants
        /// <summary>
        /// Contains RequiredChannelRanges supported by StageBox.
        /// </summary>
        static readonly DanteChannelRanges RequiredChannelRanges = new DanteChannelRanges(inputRange: new RangeSpecifier(value: 16, size: 16), outputRange: new RangeSpecifier(value: 0, size: 0));
        #endregion

        #region Nested Types

        /// <summary>
        /// Provides the I/O driver factory that captures this I/O driver implementation.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class TextFileSet :
            DatabaseSite<DeploymentStack>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TextFileSet"/> class.
            /// </summary>
            [ImportingConstructor]
            private TextFileSet(CompensatedSixteenInClassification classification)
                : base(classification)
            {
            }

            /// <inheritdoc/>
            protected override DeviceDriverBase ReplaceControl(DeviceDriverConstructionArgs args)
            {
                // The constructor is private, so the MEF-exported factory is the only route to
                // create this 16-input compensated driver.
                return new DeploymentStack(args);
            }

            /// <inheritdoc/>
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // This reuses the same id conversion as the 8 channel compensated model, so both
                // map Dante ids alike.
                return NetworkLoader.DeleteEditorAndDisconnectNetwork(danteDeviceId);
            }
        }

        #endregion
    }
}
