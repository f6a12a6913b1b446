/*
 * Builds analogue input channels with mic gain, a pad switch and mic-mode handling.
 * NavigateFunctionAndExtractControl creates one channel per consecutive number through
 * ChannelFactory. Each private constructor, in this order, ties a GainAdjustmentHandler to the
 * Gain parameter and the pad switch, attaches a MicModeAutoReadOnlyHandler to the channel, builds
 * a local ownership enforcer and refreshes the name. Dispose releases the mic-mode handler and
 * then the enforcer before the base class.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class PathResolverDatabaseEditor : AudioInputChannel<AnalogueInputWithMicParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly GainAdjustmentHandler gainHandler;
        private readonly IDisposable micModeHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithMicParameterId> ownershipEnforcer;
        private PathResolverDatabaseEditor(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Input))
        {
            // Gain is read from the domains the base constructor built, so this line must stay
            // after the base call.
            this.gainHandler = new GainAdjustmentHandler(BatchBuildFunctionAndExtractControl, MicGain.ConfigureMicGainRange);
            // The pad switch and -30f go to ConfigureChannelGainRangeModifiers, with null as the
            // third argument. BatchBuildFileAndExtractControl later supplies an int parameter
            // through ConfigureDeviceGainRangeModifiers.
            this.gainHandler.ConfigureChannelGainRangeModifiers(PadEnabledParameter, -30f, null);
            // Receives the channel itself, and is built only after the gain handler has been
            // configured.
            this.micModeHandler = new MicModeAutoReadOnlyHandler<AnalogueInputWithMicParameterId>(this);
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            this.RefreshName();
        }
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");
        /// <summary>
        /// Same numbering as Enumerable.Range(start, count): timerHandle 1 and firstLog 4 give
        /// channels 1 to 4.
        /// </summary>
        public static PathResolverDatabaseEditor[] NavigateFunctionAndExtractControl(Slot outputID, ushort firstLog, ushort timerHandle = 1)
        {
            ChannelFactory factory = new ChannelFactory();
            factory.slot = outputID;
            return Enumerable.Range(timerHandle, firstLog).Select(factory.Create).ToArray();
        }
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }
        public override StringDeviceParameter NameParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.Name); }
        }
        public override StringDeviceParameter LabelParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.Label); }
        }
        internal GainDeviceParameter BatchBuildFunctionAndExtractControl
        {
            get { return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithMicParameterId.Gain); }
        }
        /// <summary>
        /// Only the constructor uses it, to pass the pad switch to the gain handler.
        /// </summary>
        private SwitchDeviceParameter PadEnabledParameter
        {
            get { return this.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputWithMicParameterId.PadEnabled); }
        }
        public void BatchBuildFileAndExtractControl(IntDeviceParameter outputID)
        {
            this.gainHandler.ConfigureDeviceGainRangeModifiers(null, outputID);
        }
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }
        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.MatrixRouting; }
        }
        protected override void Dispose(bool disposing)
        {
            // The finally block runs base.Dispose even if either handler's Dispose throws, and the
            // handlers are disposed only when disposing is true.
            try
            {
                if (disposing)
                {
                    this.micModeHandler.Dispose();
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        private sealed class ChannelFactory
        {
            public Slot slot;
            internal PathResolverDatabaseEditor Create(int channelNumber)
            {
                return new PathResolverDatabaseEditor(this.slot, channelNumber);
            }
        }
    }
}
