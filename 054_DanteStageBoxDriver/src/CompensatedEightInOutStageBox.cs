/*
 * Defines the driver for an eight-channel compensated Stagebox and the MEF-exported factory that
 * creates it. The factory is built from its imported classification, and its SearchDevice override
 * constructs a driver from the supplied arguments. The driver's constructor hands the base class a
 * shared channel range set and then completes setup with FinishInit.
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
    [StageBoxDeviceContracts, DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    internal sealed class CompensatedEightInOutStageBox : IconScope
    {
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class Factory : StoreOptions<CompensatedEightInOutStageBox>
        {
            [ImportingConstructor]
            private Factory(CompensatedEightInOutClassification classification) : base(classification)
            {
            }

            protected override DeviceDriverBase SearchDevice(DeviceDriverConstructionArgs args)
            {
                return new CompensatedEightInOutStageBox(args);
            }
        }

        public const ushort ChannelCount = 8;

        /// <summary>
        /// Static, so every instance shares one range set: the first specifier gets 8 and 8, the
        /// second 0 and 0, and the StageBoxSpecification attribute reads the same constant.
        /// </summary>
        private static readonly DanteChannelRanges ChannelRanges = new DanteChannelRanges(new RangeSpecifier(ChannelCount, ChannelCount), new RangeSpecifier(0, 0));
        
        private CompensatedEightInOutStageBox(DeviceDriverConstructionArgs args)
            : base(args, ChannelRanges)
        {
            FinishInit();
        }
    }
}
