/*
 * Declares the device driver for an eight-channel compensated stage box, together with the
 * MEF-exported factory that creates it. The composition container builds AddinService through its
 * importing constructor. LoadActivity then constructs an OptionsOptions from the construction args
 * it is given. The driver passes its fixed channel ranges to the base class, calls FinishInit, and
 * exposes two static trace sources that all instances share.
 */
using System.ComponentModel.Composition;
using SolteRen;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.DanteStageBox.Annotations;
using System.Diagnostics;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Driver[NetworkIO Model: 8 analogue inputs]
    /// </summary>
    [StageBoxDeviceContracts]
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false),
    StageBoxSpecification(8, 0, 0, 0)]
    internal sealed class
        OptionsOptions :
            OutlineTable
    {
        /// <summary>
        /// Defines the factory for the compensated eight input device driver.
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class
            AddinService :
                ReferenceProvider
                    <OptionsOptions>
        {
            /// <summary>
            /// MEF supplies the classification argument when it composes this export, which is why
            /// a private constructor is enough here.
            /// </summary>
            [ImportingConstructor]
            private AddinService(CompensatedEightInOutClassification driverContext)
                : base(driverContext)
            {
            }

            protected override DeviceDriverBase
                LoadActivity(
                    DeviceDriverConstructionArgs loader)
            {
                // Each call creates a new, separate driver instance.
                return new OptionsOptions(loader);
            }

            public override
                string
                ConvertDanteDeviceIdToDriverDeviceId(
                    DeviceId danteDeviceId)
            {
                // Passes the Dante device id straight to EditAndClonePane and returns its result
                // unchanged.
                return EditAndClonePane(danteDeviceId);
            }
        }

        #region Fields

        static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        /// <summary>
        /// The new modifier hides the inherited InfoTraceSource. This source logs at Information
        /// level and is what the InfoTrace override returns.
        /// </summary>
        static new readonly SeverityTraceSource InfoTraceSource =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)",
                SourceLevels.Information);

        public const ushort fontMapAndcontainerInstance = 8;

        /// <summary>
        /// In the first range both bounds are the constant 8, and the second range is 0 to 0.
        /// </summary>
        static readonly
            DanteChannelRanges
                CompensatedEightInOutRange =
                new DanteChannelRanges
                    (
                    new RangeSpecifier(fontMapAndcontainerInstance,
                        fontMapAndcontainerInstance),
                    new RangeSpecifier(0, 0));
        #endregion

        #region Implementation

        private OptionsOptions(
            DeviceDriverConstructionArgs
                eventArgs)
            : base(eventArgs, CompensatedEightInOutRange)
        {
            PriroraAssert.Assert(eventArgs != null);

            // Called only after the base constructor has received the channel ranges and the
            // construction args.
            FinishInit();
        }

        #endregion

        #region Overrides of DriverBase

        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }

        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return InfoTraceSource;
            }
        }

        #endregion
    }
}
