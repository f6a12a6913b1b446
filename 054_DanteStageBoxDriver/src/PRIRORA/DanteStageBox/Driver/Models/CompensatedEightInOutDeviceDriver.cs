using System.ComponentModel.Composition;

using PRIRORA.SolteRen;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver.Models
{
    /// <summary>
    /// A device driver for an 8 out, 8 in Dante stage box with analogue gain control
    /// connected to a Dante network via a Dante stereo engine.
    /// This device driver is for an identical architecture as <see cref="EightInOutDeviceDriver"/>, just with software
    /// gain control.
    /// </summary>
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 0, 0, 0)]
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    internal sealed class CompensatedEightInOutDeviceDriver : StageBoxDeviceDriver
    {
        #region Construction

        /// <summary>
        /// Number of Inputs on Body.
        /// </summary>
        public const ushort NumberOfInputs = 8;

        /// <summary>
        /// Private constructor, forcing consumption of the class factory
        /// method <see cref="Factory" />.
        /// </summary>
        /// <param name="danteStageBoxConstructionArgs"> The construction args. </param>
        CompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs danteStageBoxConstructionArgs)
            : base(danteStageBoxConstructionArgs, ChannelCountRanges)
        {
            // Checked after the base constructor has already received the arguments, so this
            // records the precondition without stopping base from using a null value.
            PriroraAssert.Assert(danteStageBoxConstructionArgs != null);

            // FinishInit is called at the end of the constructor, once the base constructor has
            // run with the channel ranges.
            FinishInit();
        }

        #endregion Construction

        #region Logging and Disposal

        /// <summary>
        /// Trace source for this driver.
        /// </summary>
        static readonly SeverityTraceSource TraceSource
            = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        /// <summary>
        /// Outputs informational messages for this driver.
        /// </summary>
        static readonly SeverityTraceSource InfoTraceSource
            = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Trace source for this driver.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }

        /// <summary>
        /// Informational trace source for this driver. 
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return InfoTraceSource;
            }
        }

        #endregion Logging and Disposal



        /// <summary>
        /// Number of Channels of each flow.
        /// </summary>
        static readonly DanteChannelRanges ChannelCountRanges = new DanteChannelRanges(
            new RangeSpecifier(NumberOfInputs, NumberOfInputs), new RangeSpecifier(0, 0));

        #region Factory

        /// <summary>
        /// Class factory for creating an instance of <see cref="CompensatedEightInOutDeviceDriver" />
        /// from a <see cref="DeviceDriverConstructionArgs" /> object.
        /// </summary>
        internal sealed class Factory
            : StageBoxDeviceDriverFactory<CompensatedEightInOutDeviceDriver>
        {
            /// <summary>
            /// Built from the compensated classification so this factory is matched only to devices
            /// of that class.
            /// </summary>
            internal Factory(CompensatedEightInOutClassification danteStageBoxClassification)
                : base(danteStageBoxClassification)
            {
            }

            /// <summary>Creates the class.</summary>
            /// <param name="constructionArgs">The construction args.</param>
            /// <returns>The new device driver.</returns>
            protected override DeviceDriverBase CreateObject(DeviceDriverConstructionArgs constructionArgs)
            {
                // The factory is the only outside path to the private constructor.
                return new CompensatedEightInOutDeviceDriver(constructionArgs);
            }

            /// <summary>Translates a number of Dante device IDs into equivalent driver device IDs.</summary>
            /// <param name="danteDeviceId">The Dante device ID.</param>
            /// <returns>The driver device ID that most closely matches the Dante device ID.</returns>
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
                => ConvertDanteDeviceId(danteDeviceId);

        }
        #endregion Factory
    }
}
