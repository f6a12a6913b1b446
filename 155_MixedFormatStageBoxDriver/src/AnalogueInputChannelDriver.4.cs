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
    /// Driver for one plain analogue input channel; only the Register factory creates it, so every
    /// instance is built through the same constructor sequence.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// Each channel gets its own domains builder for a single mono channel (width 1) on the
        /// inputs side of the slot.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int number): 
            base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Inputs))
        {
            // The ownership enforcer is built after the base constructor has set up the channel's
            // parameters, and before RefreshName, so it exists by the time the name is pushed.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            this.RefreshName();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Registers the analogue audio inputs with the specified slot.
        /// </summary>
        /// <param name="slot">The Dante slot.</param>
        /// <param name="count">The count of the registered inputs.</param>
        /// <param name="firstNumber">Optional channel number of the first registered channel. By default the first registered channel is 1.</param>
        /// <returns>An array of registered Dante audio inputs.</returns>
        public static AnalogueInputChannelDriver[] Register(Slot slot, ushort count, ushort firstNumber = 1)
        {
            // Numbers are consecutive from firstNumber: firstNumber 5 with count 3 gives channels
            // 5, 6 and 7. A count of zero returns an empty array.
            return Enumerable.Range(firstNumber, count).Select(number => new AnalogueInputChannelDriver(slot, number)).ToArray();
        }

        #region IOwnable Members

        /// <summary>
        /// Ownership context comes from the enforcer, so it is only available after construction
        /// has completed.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        #endregion

        #region IDanteChannel Implementation

        public override StringDeviceParameter NameParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name); }
        }

        public override StringDeviceParameter LabelParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label); }
        }

        #endregion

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
        /// The enforcer is disposed only on an explicit dispose; the finally block makes sure the
        /// base is always disposed, even if that call throws.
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
