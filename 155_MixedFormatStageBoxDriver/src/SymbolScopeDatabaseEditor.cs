/*
 * Builds plain analogue input channels with no gain handling. NavigateFunctionAndExtractControl
 * creates one channel per consecutive number through ChannelFactory. Each private constructor
 * builds a local ownership enforcer and then refreshes the name. Ownership is exposed through the
 * explicit IOwnable member, claimed in the MatrixRouting domain, and the enforcer is disposed
 * before the base class.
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
    internal sealed class SymbolScopeDatabaseEditor : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;
        private SymbolScopeDatabaseEditor(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Input))
        {
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            this.RefreshName();
        }
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");
        /// <summary>
        /// timerHandle is the first channel number and firstLog the count, so 5 and 3 give channels
        /// 5, 6 and 7. No assertions run here, so a null slot reaches each constructor.
        /// </summary>
        public static SymbolScopeDatabaseEditor[] NavigateFunctionAndExtractControl(Slot outputID, ushort firstLog, ushort timerHandle = 1)
        {
            ChannelFactory factory = new ChannelFactory();
            factory.slot = outputID;
            return Enumerable.Range(timerHandle, firstLog).Select(factory.Create).ToArray();
        }
        /// <summary>
        /// Explicit, so the context is reachable only through an IOwnable reference; it comes from
        /// the enforcer built in the constructor.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }
        public override StringDeviceParameter NameParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name); }
        }
        public override StringDeviceParameter LabelParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label); }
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
            // try/finally keeps base.Dispose running even when the enforcer's Dispose throws.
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
            public Slot slot;
            /// <summary>
            /// Select passes each int from the range straight in as the channel number.
            /// </summary>
            internal SymbolScopeDatabaseEditor Create(int channelNumber)
            {
                return new SymbolScopeDatabaseEditor(this.slot, channelNumber);
            }
        }
    }
}
