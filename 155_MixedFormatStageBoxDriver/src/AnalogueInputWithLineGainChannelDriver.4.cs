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
    /// Driver for an analogue input with a line gain parameter; the gain range is handled by a
    /// GainAdjustmentHandler owned by this instance.
    /// </summary>
    internal sealed class AnalogueInputWithLineGainChannelDriver : AudioInputChannel<AnalogueInputWithLineGainParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly GainAdjustmentHandler gainAdjustmentHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId> ownershipEnforcer;

        /// <summary>
        /// This is a single-width channel on the inputs side, like the plain analogue input.
        /// </summary>
        private AnalogueInputWithLineGainChannelDriver(Slot slot, int number): 
            base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Inputs))
        {
            // The gain handler needs the LineGain parameter, which the base constructor has
            // already created, so it must come after base construction and before the ownership
            // enforcer and name refresh.
            this.gainAdjustmentHandler = new GainAdjustmentHandler(this.LineGainParameter, LineGain.ConfigureLineGainRange);
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            this.RefreshName();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");

        /// <summary>
        /// Registers the analogue audio inputs with the specified slot.
        /// </summary>
        /// <param name="slot">The Dante slot.</param>
        /// <param name="count">The count of the registered inputs.</param>
        /// <param name="firstNumber">Optional channel number of the first registered channel. By default the first registered channel is 1.</param>
        /// <returns>An array of registered Dante audio inputs.</returns>
        public static AnalogueInputWithLineGainChannelDriver[] Register(Slot slot, ushort count, ushort firstNumber = 1)
        {
            // Channel numbers run from firstNumber upward, one per count: firstNumber 1 with count
            // 8 gives 1 to 8. A zero count gives an empty array.
            return Enumerable.Range(firstNumber, count).Select(number => new AnalogueInputWithLineGainChannelDriver(slot, number)).ToArray();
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
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.Name); }
        }

        public override StringDeviceParameter LabelParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.Label); }
        }

        #endregion

        /// <summary>
        /// Line gain parameter looked up by id each time it is read; the gain handler keeps the
        /// instance it received at construction.
        /// </summary>
        internal GainDeviceParameter LineGainParameter
        {
            get { return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithLineGainParameterId.LineGain); }
        }

        /// <summary>
        /// Enables/disabled gain range modifiers.
        /// </summary>
        /// <param name="parameter">The parameter that controls whether the range modifiers are enabled or disabled.</param>
        public void ConfigureGainRangeModifiers(IntDeviceParameter parameter)
        {
            // Only the device-level modifier is passed here; the first argument is null, so no
            // other parameter is supplied through this call.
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
        /// Only the ownership enforcer is released here; the finally block keeps base disposal from
        /// being skipped if that call throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    ((HardwareObject)this.ownershipEnforcer).Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
