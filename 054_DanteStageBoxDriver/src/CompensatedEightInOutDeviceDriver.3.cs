/*
 * Defines the compensated eight-channel stage box driver. Attributes tie the type to the
 * channel-pack constant. A nested factory builds instances through the private constructor and
 * maps Dante device ids. Each driver passes one shared static set of channel ranges to its base
 * class before finishing initialisation.
 */
using System.Diagnostics;
using PRIRORA.DanteStageBox;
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
    [StageBoxDeviceContracts]
    [StageBoxSpecification(
        CompensatedEightInOutDeviceDriver.firmwareAudioChannelPackCompensated, 0, 0, 0)]
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    internal sealed class CompensatedEightInOutDeviceDriver : AssistantFactory
    {
        /// <summary>
        /// The same constant feeds the specification attribute and both bounds of the first channel
        /// range, so changing it changes both together.
        /// </summary>
        public const ushort firmwareAudioChannelPackCompensated = 8;

        private static readonly SeverityTraceSource TraceInfo =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        /// <summary>
        /// Kept separate from TraceInfo and created at the Information level, so the two sources
        /// can be filtered independently.
        /// </summary>
        private static readonly SeverityTraceSource Info =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)",
                SourceLevels.Information);

        internal sealed class CompensatedEightInOutDeviceDriverFactory : ContextOptionsGroupAttribute<CompensatedEightInOutDeviceDriver>
        {
            internal CompensatedEightInOutDeviceDriverFactory(CompensatedEightInOutClassification classification) : base(classification)
            {

            }

            /// <summary>
            /// The nested class can reach the driver's private constructor, so this override is the
            /// only creation path in the code shown.
            /// </summary>
            protected override DeviceDriverBase ClearServer(DeviceDriverConstructionArgs args)
            {
                return new CompensatedEightInOutDeviceDriver(args);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(SolteRen.DeviceId danteDeviceId)
            {
                // Delegates to the static helper on the base class, so the id mapping is the same
                // as for any other driver that uses that helper.
                return AssistantFactory.FreeDirectoryAndClearServer(danteDeviceId);
            }
        }

        /// <summary>
        /// Static and shared by every instance; the first range runs from 8 to 8 and the second
        /// from 0 to 0.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges
            = new DanteChannelRanges(
                new RangeSpecifier(firmwareAudioChannelPackCompensated, firmwareAudioChannelPackCompensated),
                new RangeSpecifier(0, 0));

        private CompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs args) : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            // Runs after the base constructor has received the ranges, so initialisation sees the
            // configured channels.
            FinishInit();
        }


        /// <summary>
        /// Returns the trace to use for debugging.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return TraceInfo; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return Info; }
        }
    }
}
