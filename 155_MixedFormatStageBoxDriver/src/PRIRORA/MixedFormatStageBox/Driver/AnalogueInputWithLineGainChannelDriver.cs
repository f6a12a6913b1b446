/*
 * Builds and represents the analogue input channels that carry a line gain parameter. A static
 * method turns a range of indices into drivers through a private factory that holds the slot. Each
 * driver gives its slot and index to the base input channel and wraps its LineGain parameter in a
 * GainAdjustmentHandler set up with LineGain.ConfigureLineGainRange. It then creates a local
 * ownership enforcer that serves the IOwnable context. ConfigureDeviceGainRangeModifiers forwards
 * a system model parameter to the gain handler, and Dispose releases the enforcer before the base
 * class.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo.Ownership;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueInputWithLineGainChannelDriver
    : AudioInputChannel<AnalogueInputWithLineGainParameterId>
    , ITransmittedChannel
    , IOwnable
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");

        private readonly GainAdjustmentHandler gainController;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId> currentPath;


        /// <summary>
        ///     Creates all of the AnalogueInputWithLineGainChannelDrivers.
        /// </summary>
        public static AnalogueInputWithLineGainChannelDriver[]
        AnalogueInputWithLineGainChannelDrivers(Slot slot,
                                                ushort count,
                                                ushort position = 1)
        {
            AnalogueInputWithLineGainChannelDriverFactory f =
                new AnalogueInputWithLineGainChannelDriverFactory();
            f.slot = slot;
            // Indices start at position, so position 3 with count 2 gives drivers 3 and 4. The
            // factory's slot is set first because ToArray calls Build for every index at once.
            return Enumerable.Range(position, count).Select(f.Build)
                                                    .ToArray();
        }

        private AnalogueInputWithLineGainChannelDriver(Slot slot, Int32 index)
        : base(new AudioChannelDomainsBuilder(slot, index, 1, NetworkTypes.RoutingAssignerArgs.IoStyle.Input))
        {
            // C# runs the base constructor before this body, so the LineGain lookup here works on
            // a channel that is already built. The gain handler is created before the ownership
            // enforcer.
            this.gainController =
                new GainAdjustmentHandler(this.LineGainParameter,
                                          LineGain.ConfigureLineGainRange);

            this.currentPath =
                this.BuildLocalOwnershipEnforcer();

            this.RefreshName();
        }

        #region IOwnable Members

        IOwnershipContext IOwnable.OwnershipContext => this.currentPath.OwnershipContext;

        #endregion

        public override StringDeviceParameter NameParameter =>
            this.GetDeviceParameter<StringDeviceParameter>(
                AnalogueInputWithLineGainParameterId.Name);


        public override StringDeviceParameter LabelParameter =>
            this.GetDeviceParameter<StringDeviceParameter>(
                AnalogueInputWithLineGainParameterId.Label);


        /// <summary>
        /// Looked up by id on every access rather than cached; the constructor reads it once to
        /// create the gain handler.
        /// </summary>
        internal GainDeviceParameter LineGainParameter =>
            this.GetDeviceParameter<GainDeviceParameter>(
                AnalogueInputWithLineGainParameterId.LineGain);


        public void
        ConfigureDeviceGainRangeModifiers(IntDeviceParameter systemModel)
        {
            // Only the system model comes from the caller; this class always passes null as the
            // first argument.
            this.gainController.ConfigureDeviceGainRangeModifiers(null, systemModel);
        }


        #region AudioFormatChannelDriver method overloads

        /// <summary>
        ///     Release resources associated with connections made to the Channel.
        /// </summary>
        /// <param name="disposing">True if the method call was originated by developer code.</param>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                // The enforcer is released only when disposing is true, and the finally block runs
                // base.Dispose even if that release throws.
                if(disposing)
                {
                    this.currentPath.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region AudioChannelDriver overloads

        public override SeverityTraceSource Trace => AnalogueInputWithLineGainChannelDriver.trace;

        /// <summary>
        /// The prefix differs from the plain analogue input driver's, but OwnershipDomainId below
        /// returns the same AnalogueInputChannel domain.
        /// </summary>
        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInputWithLine.";

        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.AnalogueInputChannel;
            }
        }

        #endregion

        #region Nested type: AnalogueInputWithLineGainChannelDriverFactory

        private sealed class AnalogueInputWithLineGainChannelDriverFactory
        {
            public Slot slot;

            /// <summary>
            /// Each call makes one driver for the given index on the slot stored in the factory.
            /// </summary>
            internal AnalogueInputWithLineGainChannelDriver Build(Int32 index)
            {
                return
                    new AnalogueInputWithLineGainChannelDriver(this.slot, index);
            }
        }

        #endregion
    }
}
