/*
 * Declares the uncompensated 8-input, 8-output stage box driver as a sealed
 * AnalogueStageBoxDriverBase with static channel ranges and its own trace sources. Its private
 * constructor passes those ranges to the base and then calls FinishInit, so only the nested
 * Factory can create it. The Factory's constructor is public, unlike the other stage box factories
 * shown, and it does not override device ID conversion.
 */
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante;

using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;


namespace PRIRORA.DanteStageBox.Driver
{
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 8, 4, 4)]
    [PRIRORA.NetworkTypes.IODevice.DeviceClassification("8 I/O Dante Stage Box", false)]
    internal sealed class UncompensatedEightInOutDeviceDriver : AnalogueStageBoxDriverBase
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);
        public const ushort InputChannelCount = 8, OutputChannelCount = 8;
        /// <summary>
        /// Eight inputs and eight outputs, each range given a second value of 0. The array is
        /// static, so all instances share it.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(InputChannelCount, 0),
            new RangeSpecifier(OutputChannelCount, 0));

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// FinishInit runs only after the base constructor has taken the channel ranges.
        /// </summary>
        private UncompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }

        /// <summary>
        /// <see cref="StageBoxDeviceDriverFactory{T}"/> creating
        /// <see cref="UncompensatedEightInOutDeviceDriver"/>s.
        /// </summary>
        internal sealed class Factory :
            StageBoxDeviceDriverFactory<UncompensatedEightInOutDeviceDriver>
        {
            public Factory(UncompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            /// <summary>
            /// The factory base calls this to build each device, which is why the driver's
            /// constructor can stay private.
            /// </summary>
            protected override PRIRORA.IODevice.DeviceDriverBase CreateStageBoxDevice(DeviceDriverConstructionArgs args)
            {
                return new UncompensatedEightInOutDeviceDriver(args);
            }
        }
    }
}
