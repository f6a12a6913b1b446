/*
 * Declares the uncompensated 16-input stage box driver as a sealed AnalogueStageBoxDriverBase with
 * fixed channel ranges and its own trace sources. Its private constructor hands those ranges to
 * the base and then calls FinishInit. The nested Factory, created from an
 * UncompensatedSixteenInClassification, is therefore the only way to build one. It keeps the base
 * factory's device ID conversion.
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
    [StageBoxSpecification(16, 0, 4, 4)]
    [PRIRORA.NetworkTypes.IODevice.DeviceClassification("16 In Dante Stage Box", false)]
    internal sealed class UncompensatedSixteenInDeviceDriver : AnalogueStageBoxDriverBase
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);
        public const ushort InputChannelCount = 16;
        /// <summary>
        /// Sixteen inputs and no outputs. The input's second value is 0 here, whereas the
        /// compensated 16-input driver passes 16.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(InputChannelCount, 0), new RangeSpecifier(0, 0));

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// Base setup must finish before FinishInit, so the ranges go through the base constructor.
        /// </summary>
        private UncompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }

        /// <summary>
        /// <see cref="StageBoxDeviceDriverFactory{T}"/> creating
        /// <see cref="UncompensatedSixteenInDeviceDriver"/>s.
        /// </summary>
        internal sealed class Factory :
            StageBoxDeviceDriverFactory<UncompensatedSixteenInDeviceDriver>
        {
            internal Factory(UncompensatedSixteenInClassification classification)
                : base(classification)
            {
            }

            /// <summary>
            /// The factory base invokes this to build each instance of the driver.
            /// </summary>
            protected override PRIRORA.IODevice.DeviceDriverBase CreateStageBoxDevice(DeviceDriverConstructionArgs args)
            {
                return new UncompensatedSixteenInDeviceDriver(args);
            }
        }
    }
}
