using System.Diagnostics;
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
    /// The specification gives 8 inputs and zeros for the remaining counts; the channel ranges
    /// below must match it.
    /// </summary>
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 0, 0, 0)]
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    internal sealed class CompensatedEightInOutDeviceDriver : CompensatedDeviceDriverBase
    {
        #region Constants 

        /// <summary>
        /// Count of analogue channels for this device.
        /// </summary>
        public const ushort AnalogueChannelCount = 8;

        #endregion // ~ Constants

        #region Class Data

        /// <summary>
        /// The driver trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        /// <summary>
        /// Informational trace source for DanteStageBox Analogue Gain Compensated 8 I/O Driver.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource(
            "DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Analogue channel ranges for this device.
        /// </summary>
        private static readonly DanteChannelRanges ChannelRanges = new DanteChannelRanges(
            new RangeSpecifier(AnalogueChannelCount, AnalogueChannelCount),
            new RangeSpecifier(0, 0));

        #endregion // ~ Class Data

        #region Construction and Destruction

        /// <summary>
        /// Construct this device driver instance.
        /// </summary>
        /// <param name="constructionArgs"> Construction arguments for this device </param>
        private CompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs constructionArgs)
            : base(constructionArgs, ChannelRanges)
        {
            // Checked after the base call, so a null argument could already have been used by the
            // base constructor before this check runs.
            PriroraAssert.Assert(constructionArgs != null);

            // Initialisation is completed only at the end of the most derived constructor, once
            // the base classes and static channel ranges are in place.
            FinishInit();
        }

        #endregion // ~ Construction and Destruction

        #region Public Properties and Indexors

        /// <summary>
        /// Gets the driver "trace" source.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <summary>
        /// Informational trace source for DanteStageBox Analogue Gain Compensated 8 I/O Driver.
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        #endregion // ~ Public Methods

        #region Factory

        internal sealed class Factory : DeviceDriverFactory<CompensatedEightInOutDeviceDriver>
        {
            /// <summary>
            /// The factory is tied to the classification of this model, and it is the only code
            /// that can call the private driver constructor.
            /// </summary>
            internal Factory(CompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            protected override DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs constructionArgs)
            {
                return new CompensatedEightInOutDeviceDriver(constructionArgs);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(
                SolteRen.DeviceId danteDeviceId)
            {
                return ToDriverDeviceId(danteDeviceId);
            }
        }
        #endregion
    }
}
