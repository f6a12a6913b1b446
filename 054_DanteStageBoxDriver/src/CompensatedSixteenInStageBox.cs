/*
 * Defines the driver for a sixteen-channel compensated Stagebox together with its MEF-exported
 * factory. The factory receives its classification by import and, when SearchDevice is called,
 * constructs the driver. The constructor passes the base class a static channel range set and
 * finishes with FinishInit.
 */
using System.ComponentModel.Composition;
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
    [StageBoxSpecification(ChannelCount, 0, 0, 0)]
    [StageBoxDeviceContracts, DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    internal sealed class CompensatedSixteenInStageBox : IconScope
    {
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class Factory : StoreOptions<CompensatedSixteenInStageBox>
        {
            [ImportingConstructor]
            private Factory(CompensatedSixteenInClassification classification) : base(classification)
            {
            }

            protected override DeviceDriverBase SearchDevice(DeviceDriverConstructionArgs args)
            {
                return new CompensatedSixteenInStageBox(args);
            }
        }

        public const ushort ChannelCount = 16;

        /// <summary>
        /// Built once per type from ChannelCount, 16 and 16 for the first specifier and 0 and 0 for
        /// the second; changing ChannelCount also changes the StageBoxSpecification attribute,
        /// which uses the same constant.
        /// </summary>
        private static readonly DanteChannelRanges ChannelRanges = new DanteChannelRanges(new RangeSpecifier(ChannelCount, ChannelCount), new RangeSpecifier(0, 0));

        private CompensatedSixteenInStageBox(DeviceDriverConstructionArgs args)
            : base(args, ChannelRanges)
        {
            FinishInit();
        }
    }
}
