/*
 * Driver for the 8 I/O Dante Stage Box. Its nested DriverFactory is created with the model's
 * classification and builds each driver through a private constructor. That constructor passes the
 * construction arguments and a static channel range set to StageBoxDeviceDriver, then calls
 * FinishInit. The attributes declare the classification title, contracts and specification. Two
 * static trace sources, one limited to information level, are exposed through the Trace and
 * InfoTrace overrides.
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
    ///     IO device driver for the 8 input, 8 output Dante stage box.
    /// </summary>
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 8, 4, 4)]
    sealed class UncompensatedEightInOutDeviceDriver
        : StageBoxDeviceDriver
    {
        internal sealed class DriverFactory
            : StageBoxDriverFactory<UncompensatedEightInOutDeviceDriver>
        {
            public DriverFactory([NotNull] UncompensatedEightInOutClassification classification)
                : base(classification)
            {
            }


            [NotNull]
            protected override DeviceDriverBase CreateDriver([NotNull] DeviceDriverConstructionArgs args)
            {
                // The driver's constructor is private, so this nested factory is the only way to
                // build one.
                return new UncompensatedEightInOutDeviceDriver(args);
            }
        }


        /// <summary>
        /// Same input and output counts as the first two values of the StageBoxSpecification
        /// attribute.
        /// </summary>
        public const ushort InputChannelCount = 8;
        public const ushort OutputChannelCount = 8;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");
        /// <summary>
        /// Separate source filtered at information level, returned by InfoTrace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);

        private UncompensatedEightInOutDeviceDriver([NotNull] DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);
            // Runs as the last step, after the base has received the arguments and channel ranges.
            FinishInit();
        }


        /// <summary>
        /// Static, so it is initialized before the first instance constructor runs and is not null
        /// when the base constructor call reads it; every driver of this model shares it.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges =
            new DanteChannelRanges(new RangeSpecifier(8, 0), new RangeSpecifier(8, 0));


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
