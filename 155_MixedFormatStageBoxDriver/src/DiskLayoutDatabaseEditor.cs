/*
 * Builds analogue input channels that carry a line-gain parameter.
 * NavigateFunctionAndExtractControl creates one channel per consecutive number through the nested
 * ChannelFactory. Each private constructor ties a GainAdjustmentHandler to the LineGain parameter,
 * builds a local ownership enforcer and then refreshes the name. Ownership is exposed through the
 * explicit IOwnable member, claimed in the MatrixRouting domain, and released in Dispose before
 * the base class is disposed.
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
    internal sealed class DiskLayoutDatabaseEditor : AudioInputChannel<AnalogueInputWithLineGainParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly GainAdjustmentHandler lineGainHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId> ownershipEnforcer;
        private DiskLayoutDatabaseEditor(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Input))
        {
            // The LineGain parameter is read here, after the base constructor has built the
            // channel domains, and handed to the handler together with
            // LineGain.ConfigureLineGainRange.
            this.lineGainHandler = new GainAdjustmentHandler(DisposeGroupAndExtractControl, LineGain.ConfigureLineGainRange);
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            // Runs last, once both readonly fields are assigned.
            this.RefreshName();
        }
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");
        /// <summary>
        /// Enumerable.Range takes a start and a count, so timerHandle is the first channel number
        /// and firstLog the number of channels. For example, 1 and 8 give channels 1 to 8, 9 and 4
        /// give 9 to 12, and a count of 0 gives an empty array. Both values are ushort, so the
        /// range cannot overflow int.
        /// </summary>
        public static DiskLayoutDatabaseEditor[] NavigateFunctionAndExtractControl(Slot outputID, ushort firstLog, ushort timerHandle = 1)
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
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.Name); }
        }
        public override StringDeviceParameter LabelParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.Label); }
        }
        internal GainDeviceParameter DisposeGroupAndExtractControl
        {
            get { return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithLineGainParameterId.LineGain); }
        }
        public void BatchBuildFileAndExtractControl(IntDeviceParameter outputID)
        {
            this.lineGainHandler.ConfigureDeviceGainRangeModifiers(null, outputID);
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
            // The finally block makes base.Dispose run even if disposing the enforcer throws, and
            // the enforcer is disposed only when disposing is true.
            try
            {
                if (disposing)
                {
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
            /// <summary>
            /// Set once before Create is used, so every channel built in one call shares this slot;
            /// Create takes an int and so fits Select directly.
            /// </summary>
            public Slot slot;
            internal DiskLayoutDatabaseEditor Create(int channelNumber)
            {
                return new DiskLayoutDatabaseEditor(this.slot, channelNumber);
            }
        }
    }
}
