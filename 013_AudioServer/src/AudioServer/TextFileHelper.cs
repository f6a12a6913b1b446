/*
 * Sets up one channel for a d&b Soundscape OSC device. It builds range converters for spread and
 * En-Space send, an enable switch, a mapping-area selector, X and Y position routers and a delay
 * function. Any change of mapping area re-routes both position routers. When the instance manager
 * reports a new Soundscape device, handlers for this channel are moved from the previous device to
 * the new one. The enable switch decides whether assigner functions and the mapping area are
 * marked valid or invalid. Instances are created only through QuoteDockingPane, which attaches one
 * to a processing block.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.AudioServer.OscControl.DbSoundscape;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Assigner.DbSoundscape;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Runtime.CompilerServices;

namespace AudioServer
{
    internal class TextFileHelper : OscChannelConfigurer
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DbSoundscapeChannelConfigurer", System.Diagnostics.SourceLevels.Warning);

        private readonly NodeList soundscapeEnable;
        private readonly MemoryDesigner mappingArea;
        private readonly DbSoundscapeObjectPositionRouter xPositionRouter;

        private readonly DbSoundscapeObjectPositionRouter yPositionRouter;

        private readonly OutlineProvider delayFunction;

        private readonly SoundObjectNameFunction paneOptions;

        /// <summary>
        /// Spread uses a linear range from 0.0 to 1.0, shown as a percentage by the converter built
        /// in the constructor.
        /// </summary>
        private const double SpreadMinimum = 0.0;
        private const double SpreadMaximum = 1.0;
        /// <summary>
        /// En-Space send spans 144 dB on a linear scale shown as gain, so 0 dB sits at 120/144,
        /// about 0.83 of the range.
        /// </summary>
        private const double EnspaceSendMinimumDb = -120.0;
        private const double EnspaceSendMaximumDb = 24.0;

        /// <summary>
        /// Private, so the only way in is QuoteDockingPane, which first checks that the channel's
        /// regularity supports Soundscape.
        /// </summary>
        private TextFileHelper(DockingPaneDesigner processingBlock)
            : base(processingBlock)
        {
            paneOptions = new SoundObjectNameFunction(ProcessingBlock);
            int spreadId = PartitionProvider.SortVector(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.Spread);
            new RealFunctionRangeConverter("DbSoundscapeObjectSpreadRangeConverter", "RealOscFunction", ProcessingBlock.Regularity, ProcessingBlock.Regular, spreadId, SpreadMinimum, SpreadMaximum, DisplayAs.DisplayAsPercent, ScaleType.Linear, 1.0);
            int enspaceSendId = PartitionProvider.SortVector(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.EnspaceSend);
            new RealFunctionRangeConverter("DbSoundscapeObjectEnspaceSendRangeConverter", "RealOscFunction", ProcessingBlock.Regularity, ProcessingBlock.Regular, enspaceSendId, EnspaceSendMinimumDb, EnspaceSendMaximumDb, DisplayAs.DisplayAsGain, ScaleType.Linear, 1.0);
            // The enable switch and the mapping area are each stored on the processing block with
            // a light-blue LED colour.
            soundscapeEnable = new NodeList("DbSoundscapeObjectEnable", ProcessingBlock.Regularity, ProcessingBlock.Regular, new[] { "SsEn", "Soundscape enabled" }, ProcessingBlock);
            ProcessingBlock.StoreFunction(soundscapeEnable, LedColourType.LightBlue);
            mappingArea = new MemoryDesigner("DbSoundscapeMappingArea", ProcessingBlock.Regularity, ProcessingBlock.Regular, new[] { "MpgA", "Mapping Area" }, ProcessingBlock);
            ProcessingBlock.StoreFunction(mappingArea, LedColourType.LightBlue);
            xPositionRouter = new DbSoundscapeObjectPositionRouter("DbSoundscapeObjectXPositionRouter", ProcessingBlock.Regularity, ProcessingBlock.Regular, DbSoundscapeAxis.X);
            yPositionRouter = new DbSoundscapeObjectPositionRouter("DbSoundscapeObjectYPositionRouter", ProcessingBlock.Regularity, ProcessingBlock.Regular, DbSoundscapeAxis.Y);
            delayFunction = new OutlineProvider("DbSoundscapeDelayFunction", ProcessingBlock);
            // Subscribing to mode changes keeps both routers in step with later mapping-area
            // edits.
            mappingArea.MappingAreaModeModified += ProcessValues;
            Singleton<DbSoundscapeInstanceManager>.Instance.DbSoundscapeDeviceAdded += DbSoundscapeInstanceManagerOnDbSoundscapeDeviceAdded;
            // The initial call routes X and Y for the current mapping area before any change event
            // has fired.
            ProcessValues(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both routers get the same area, so X and Y always resolve against one mapping area.
        /// </summary>
        private void ProcessValues(object sender, EventArgs e)
        {
            DbSoundscapeMappingArea area = mappingArea.CurrentEnumValue.EnumValue;
            xPositionRouter.UpdateControlFunctionRouting(area);
            yPositionRouter.UpdateControlFunctionRouting(area);
        }

        /// <summary>
        /// Moves handler registration to the newly reported device for this block's OSC channel.
        /// </summary>
        private void DbSoundscapeInstanceManagerOnDbSoundscapeDeviceAdded(object sender, EventArgs e)
        {
            // A channel number of 0 means the block has no valid OSC channel, and registration is
            // then skipped.
            ProcessingBlock.PublishAction(out int oscChannelNumber);
            // Deregisters from the old device only when one was set and the channel is valid.
            if (Device != null && oscChannelNumber != default(int))
            {
                DeregisterHandlers(Device, oscChannelNumber, "DbSoundscapeDeviceRegistered");
            }

            // Device is updated even when the channel is 0, so a later RegisterHandlers call has a
            // target.
            Device = Singleton<DbSoundscapeInstanceManager>.Instance.DbSoundscapeDevice;
            if (oscChannelNumber != default(int))
            {
                // The caller name is passed explicitly, so the trace shows this label and not the
                // method name.
                RegisterHandlers(oscChannelNumber, "DbSoundscapeDeviceRegistered");
            }
        }

        /// <summary>
        /// Returns early with a verbose trace when there is no device yet or the channel number is
        /// 0.
        /// </summary>
        protected override void DeregisterHandlers(TranslatingOscDevice oscDevice, int oscChannelNumber,
            [CallerMemberName] string callerName = "")
        {
            if (oscDevice == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, default(int),
                    "Not de-registering handlers: d&b Soundscape device hasn't been registered yet.");
                return;
            }

            if (oscChannelNumber == default(int))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, default(int),
                    "Not de-registering handlers: not a valid OSC channel.");
                return;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, default(int),
                $"De-registering handlers for {callerName}, channel {oscChannelNumber}");
        }

        /// <summary>
        /// Uses the same guards as DeregisterHandlers, but checks the current Device field.
        /// </summary>
        protected override void RegisterHandlers(int oscChannelNumber,
            [CallerMemberName] string callerName = "")
        {
            if (Device == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, default(int),
                    "Not registering handlers: d&b Soundscape device hasn't been registered yet.");
                return;
            }

            if (oscChannelNumber == default(int))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, default(int),
                    "Not registering handlers: not a valid OSC channel.");
                return;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, default(int),
                $"Registering handlers for {callerName}, channel {oscChannelNumber}");
        }

        protected override void ResendValues()
        {
        }

        /// <summary>
        /// When no parameter is given or Soundscape is disabled, the function is marked valid on
        /// both input and output. When Soundscape is enabled and a parameter is given, both are
        /// marked invalid.
        /// </summary>
        internal override void ExtractSolution(AssignerFunction function, DeviceParameterId parameterId)
        {
            if (parameterId == null || !soundscapeEnable.CurrentBoolValue.BoolValue)
            {
                function.SetInputValidity(InputValidity.InputValid, true);
                function.SetOutputValidity(OutputValidity.OutputValid, true);
                return;
            }

            function.SetInputValidity(InputValidity.InputInvalid, true);
            function.SetOutputValidity(OutputValidity.OutputInvalid, true);
        }

        /// <summary>
        /// Adds a configurer to the block only when DisposeGroup returns WindowLayout.reasonCount
        /// for this regularity and Soundscape is allowed for that path regularity.
        /// </summary>
        internal static void QuoteDockingPane(DockingPaneDesigner processingBlock)
        {
            AssignerRegularity regularity = processingBlock.Regularity;
            WindowLayout currentType = PartitionProvider.DisposeGroup(OscDeviceType.DbSoundscape, regularity);
            if (currentType == WindowLayout.reasonCount &&
                Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance
                    .DeviceTypeIsValidForPathRegularity(OscDeviceType.DbSoundscape, regularity))
            {
                processingBlock.FindSolution(OscDeviceType.DbSoundscape, new TextFileHelper(processingBlock));
            }
        }

        /// <summary>
        /// The mapping area is marked valid while Soundscape is disabled and invalid while it is
        /// enabled. The optional validity arguments are not read.
        /// </summary>
        internal override void ViewControl(InputValidity? inputValidity = null, OutputValidity? outputValidity = null)
        {
            if (!soundscapeEnable.CurrentBoolValue.BoolValue)
            {
                GenericFunctionValidityApplier.SetValidity(mappingArea, InputValidity.InputValid, OutputValidity.OutputValid);
                return;
            }

            GenericFunctionValidityApplier.SetValidity(mappingArea, InputValidity.InputInvalid, OutputValidity.OutputInvalid);
        }
    }
}
