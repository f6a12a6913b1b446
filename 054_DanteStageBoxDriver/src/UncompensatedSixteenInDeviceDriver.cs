/*
 * Driver for the 16 In Dante Stage Box. Its nested DriverFactory holds the model's classification
 * and builds each driver through a private constructor. That constructor passes the construction
 * arguments and a static channel range set to StageBoxDeviceDriver, then calls FinishInit. The
 * attributes declare the classification title, contracts, and a specification of 16 inputs and no
 * outputs. Two static trace sources, one limited to information level, are returned by the Trace
 * and InfoTrace overrides.
 */
using System.Diagnostics;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     IO device driver for the 16 input Dante stage box.
    /// </summary>
    [DeviceClassification("16 In Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(16, 0, 4, 4)]
    sealed class UncompensatedSixteenInDeviceDriver
        : StageBoxDeviceDriver
    {
        internal sealed class DriverFactory
            : StageBoxDriverFactory<UncompensatedSixteenInDeviceDriver>
        {
            /// <summary>
            /// Internal, so only code in this assembly can create the factory.
            /// </summary>
            internal DriverFactory([NotNull] UncompensatedSixteenInClassification classification)
                : base(classification)
            {
            }


            [NotNull]
            protected override DeviceDriverBase CreateDriver([NotNull] DeviceDriverConstructionArgs args)
            {
                // The constructor is private, so drivers of this model are built only through this
                // factory.
                return new UncompensatedSixteenInDeviceDriver(args);
            }
        }


        /// <summary>
        /// Matches the input count in the StageBoxSpecification attribute; this model declares no
        /// output count.
        /// </summary>
        public const ushort InputChannelCount = 16;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");
        /// <summary>
        /// Separate source filtered at information level, returned by InfoTrace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);

        private UncompensatedSixteenInDeviceDriver([NotNull] DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);
            // Called last, once the base constructor has the arguments and channel ranges.
            FinishInit();
        }


        /// <summary>
        /// Static, so it is set up before the first instance is built and can be passed in the base
        /// constructor call; every driver of this model shares this one instance.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges =
            new DanteChannelRanges(new RangeSpecifier(16, 0), new RangeSpecifier(0, 0));


        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return infoTrace;
            }
        }
    }
}
