/*
 * Defines three stage box driver models that share one shape: a compensated sixteen-input model,
 * an uncompensated eight-in/eight-out model and an uncompensated sixteen-input model. Each
 * constructor is private and passes static channel ranges to the base before calling FinishInit,
 * so drivers are created only through the nested Factory, whose ClearServer override returns a new
 * instance. Each model keeps its own static trace sources. Only the compensated model derives from
 * AssistantFactory and converts Dante device ids, by delegating to FreeDirectoryAndClearServer.
 */
using System.Diagnostics;
using SolteRen;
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
    ///     A Driver for a Dante stage box that has 16 audio inputs and is compensated.
    /// </summary>
    [StageBoxSpecification(NumInputPorts, 0, 0, 0)]
    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    [StageBoxDeviceContracts]
    internal sealed class CompensatedSixteenInDeviceDriver : AssistantFactory
    {
        /// <summary>
        /// NumInputPorts feeds both the StageBoxSpecification attribute and the channel ranges, so
        /// changing it changes both.
        /// </summary>
        public const ushort NumInputPorts = 16;

        /// <summary>
        /// Being private, the constructor can be reached only from the nested Factory; the base
        /// constructor receives args and the channel ranges before FinishInit runs.
        /// </summary>
        private CompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, Audio)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }

        /// <summary>
        /// Being static, the ranges are initialized before any constructor runs and can be passed
        /// to the base constructor; the first range pairs 16 with 16, where the uncompensated
        /// sixteen-input model pairs 16 with 0.
        /// </summary>
        private static readonly DanteChannelRanges Audio = new DanteChannelRanges(
            new RangeSpecifier(NumInputPorts, NumInputPorts), new RangeSpecifier(0, 0));

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");

        /// <summary>
        /// This source is built with SourceLevels.Information, so it passes Information events and
        /// the more severe ones.
        /// </summary>
        private static readonly SeverityTraceSource InfoTraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// All instances of this model share the one static source returned here.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return InfoTraceSource; }
        }

        /// <summary>
        /// The generic argument ties this factory to the compensated model, and the classification
        /// it is given is passed unchanged to the base.
        /// </summary>
        internal sealed class
            Factory :
                ContextOptionsGroupAttribute<CompensatedSixteenInDeviceDriver>
        {
            internal
                Factory
                    (CompensatedSixteenInClassification
                        classification)
                : base(classification)
            {
            }

            /// <summary>
            /// Each call builds a new driver from the given construction arguments.
            /// </summary>
            protected override DeviceDriverBase
                ClearServer(DeviceDriverConstructionArgs args)
            {
                return
                    new
                        CompensatedSixteenInDeviceDriver
                        (args);
            }

            /// <summary>
            /// Only this model's Factory overrides the id conversion; the result is whatever
            /// FreeDirectoryAndClearServer returns for the Dante id.
            /// </summary>
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                return FreeDirectoryAndClearServer(danteDeviceId);
            }
        }
    }

    /// <summary>
    ///     A Driver for a Dante stage box that has 8 inputs and 8 outputs
    /// </summary>
    [StageBoxSpecification(8, 8, 4, 4)]
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    internal sealed class UncompensatedEightInOutDeviceDriver : PluginProvider
    {
        /// <summary>
        /// Both counts feed the channel ranges, but the StageBoxSpecification attribute repeats 8
        /// and 8 as literals, so the two must be changed together.
        /// </summary>
        public const ushort NumInputGenerators = 8;
        public const ushort NumOutputGenerators = 8;

        private UncompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, Audio)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }

        /// <summary>
        /// Each range takes one count with 0 as its second value, unlike the compensated model's 16
        /// and 16.
        /// </summary>
        private static readonly DanteChannelRanges Audio = new DanteChannelRanges(
            new RangeSpecifier(NumInputGenerators, 0), new RangeSpecifier(NumOutputGenerators, 0));

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");

        private static readonly SeverityTraceSource InfoTraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// This returns the per-model static source, so logging from any eight-in/out instance goes
        /// to one source.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return InfoTraceSource; }
        }

        internal sealed class
            Factory
            :
                ContextOptionsGroupAttribute<UncompensatedEightInOutDeviceDriver>
        {
            /// <summary>
            /// Unlike the other two Factory constructors this one is public, though the nested
            /// class is still internal.
            /// </summary>
            public
                Factory
                    (UncompensatedEightInOutClassification
                        classification)
                : base(classification)
            {
            }

            protected override DeviceDriverBase
                ClearServer(DeviceDriverConstructionArgs args)
            {
                return
                    new
                        UncompensatedEightInOutDeviceDriver
                        (args);
            }
        }
    }

    /// <summary>
    ///     A Driver for a Dante stage box that has 16 inputs
    /// </summary>
    [StageBoxSpecification(NumInputPorts, 0, 4, 4)]
    [DeviceClassification("16 In Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    internal sealed class UncompensatedSixteenInDeviceDriver : PluginProvider
    {
        /// <summary>
        /// This constant is used by both the StageBoxSpecification attribute and the first channel
        /// range.
        /// </summary>
        public const ushort NumInputPorts = 16;

        private UncompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, Audio)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }

        /// <summary>
        /// The second range is (0, 0), where the eight-in/out model puts its output count.
        /// </summary>
        private static readonly DanteChannelRanges Audio = new DanteChannelRanges(
            new RangeSpecifier(NumInputPorts, 0), new RangeSpecifier(0, 0));

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");

        private static readonly SeverityTraceSource InfoTraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)",
                SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return InfoTraceSource; }
        }

        internal sealed class
            Factory :
                ContextOptionsGroupAttribute<UncompensatedSixteenInDeviceDriver>
        {
            internal
                Factory
                    (UncompensatedSixteenInClassification
                        classification)
                : base(classification)
            {
            }

            /// <summary>
            /// Each call returns a new sixteen-input driver, and this Factory adds no id conversion
            /// override.
            /// </summary>
            protected override DeviceDriverBase
                ClearServer(DeviceDriverConstructionArgs args)
            {
                return
                    new
                        UncompensatedSixteenInDeviceDriver
                        (args);
            }
        }
    }
}
