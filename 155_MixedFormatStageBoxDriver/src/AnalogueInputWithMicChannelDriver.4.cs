using System;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Driver for an analogue input with mic gain, a low-gain mic mode switch, and a handler that
    /// changes read-only state according to mic mode.
    /// </summary>
    internal sealed class AnalogueInputWithMicChannelDriver : AudioInputChannel<AnalogueInputWithMicParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly GainAdjustmentHandler gainAdjustmentHandler;
        private readonly IDisposable micModeAutoReadOnlyHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithMicParameterId> ownershipEnforcer;

        private AnalogueInputWithMicChannelDriver(Slot slot, int number): 
            base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Inputs))
        {
            // Gain handler is created before the range modifier is added to it; reversing these
            // two lines would call into a null field.
            this.gainAdjustmentHandler = new GainAdjustmentHandler(this.GainParameter, MicGain.ConfigureMicGainRange);
            // While MicModeLoGain is on, the channel gain range is shifted by -30 (for example, a
            // range that starts at 0 would start at -30). No device-level parameter is given at
            // this point.
            this.gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(this.MicModeLoGainParameter, -30f, null);
            // The mic-mode read-only handler keeps a resource for the whole life of the channel,
            // and it is disposed in Dispose.
            this.micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputWithMicParameterId>(this);
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            this.RefreshName();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");

        /// <summary>
        /// Registers the analogue audio inputs with the specified slot.
        /// </summary>
        /// <param name="slot">The Dante slot.</param>
        /// <param name="count">The count of the registered inputs.</param>
        /// <param name="firstNumber">Optional channel number of the first registered channel. By default the first registered channel is 1.</param>
        /// <returns>An array of registered Dante audio inputs.</returns>
        public static AnalogueInputWithMicChannelDriver[] Register(Slot slot, ushort count, ushort firstNumber = 1)
        {
            // Numbers are consecutive from firstNumber, with count channels; a zero count gives an
            // empty array.
            return Enumerable.Range(firstNumber, count).Select(number => new AnalogueInputWithMicChannelDriver(slot, number)).ToArray();
        }

        #region IOwnable Members

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        #endregion

        #region IDanteChannel Implementation

        public override StringDeviceParameter NameParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.Name); }
        }

        public override StringDeviceParameter LabelParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.Label); }
        }

        #endregion

        internal GainDeviceParameter GainParameter
        {
            get { return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithMicParameterId.Gain); }
        }

        private SwitchDeviceParameter MicModeLoGainParameter
        {
            get { return this.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputWithMicParameterId.MicModeLoGain); }
        }

        /// <summary>
        /// Enables/disabled gain range modifiers.
        /// </summary>
        /// <param name="parameter">The parameter that controls whether the range modifiers are enabled or disabled.</param>
        public void ConfigureGainRangeModifiers(IntDeviceParameter parameter)
        {
            // Adds the device-wide modifier parameter alongside the channel-level modifier set up
            // in the constructor.
            this.gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, parameter);
        }

        #region SeverityTracingBase method

        /// <summary>
        /// Gets the trace source for use when logging severity events.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        #endregion

        /// <summary>
        /// Gets the ownership domain id.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.InputOutputChannels; }
        }

        /// <summary>
        /// The mic-mode handler is disposed before ownership is released, and the finally block
        /// always runs base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    this.micModeAutoReadOnlyHandler.Dispose();
                    ((HardwareObject)this.ownershipEnforcer).Dispose(); // free ownership
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
