/*
 * Declares the compensated 16-input stage box driver as a sealed CompensatedDeviceDriverBase with
 * static channel ranges and per-type trace sources. Its constructor is private, so instances come
 * only from the nested Factory, which the StageBoxDeviceDriverFactory base calls through
 * CreateStageBoxDevice. The Factory also supplies device ID conversion by delegating to
 * ResolveProcessAndReplaceDomain, which neither uncompensated driver factory overrides.
 */
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.DanteStageBox.Annotations;
using SolteRen;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante;

using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;


namespace PRIRORA.DanteStageBox.Driver
{
    [StageBoxDeviceContracts]
    [StageBoxSpecification(16, 0, 0, 0)]
    [PRIRORA.NetworkTypes.IODevice.DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    internal sealed class CompensatedSixteenInDeviceDriver : CompensatedDeviceDriverBase
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");
        /// <summary>
        /// A separate source fixed at Information level, so informational output can be switched
        /// apart from the main trace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);
        public const ushort InputChannelCount = 16;
        /// <summary>
        /// Shared by every instance. Unlike the uncompensated 16-input driver, the input range here
        /// passes the channel count as its second value as well as its first.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(InputChannelCount, InputChannelCount), new RangeSpecifier(0, 0));

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// The base constructor receives the channel ranges first, then FinishInit completes setup
        /// once the base is built.
        /// </summary>
        private CompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }

        /// <summary>
        /// <see cref="StageBoxDeviceDriverFactory{T}"/> creating
        /// <see cref="CompensatedSixteenInDeviceDriver"/>s.
        /// </summary>
        internal sealed class Factory :
            StageBoxDeviceDriverFactory<CompensatedSixteenInDeviceDriver>
        {
            internal Factory(CompensatedSixteenInClassification classification)
                : base(classification)
            {
            }

            protected override PRIRORA.IODevice.DeviceDriverBase CreateStageBoxDevice(DeviceDriverConstructionArgs args)
            {
                return new CompensatedSixteenInDeviceDriver(args);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                return ResolveProcessAndReplaceDomain(danteDeviceId);
            }
        }
    }
}
