/*
 * Builds and represents the analogue input channels that have a mic gain and a mode switch. A
 * static method maps a range of indices to drivers through a private factory that holds the slot.
 * Each constructor wraps the MicGain parameter in a GainAdjustmentHandler and ties the handler to
 * the Mode switch parameter. It then creates a MicModeAutoReadOnlyHandler for the driver, creates
 * a local ownership enforcer for the IOwnable context, and refreshes the name.
 * ConfigureDeviceGainRangeModifiers forwards a system model parameter to the gain handler, and
 * Dispose releases the mode handler and then the enforcer before the base class.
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
    internal sealed class AnalogueInputWithMicChannelDriver
    : AudioInputChannel<AnalogueInputWithMicParameterId>
    , ITransmittedChannel
    , IOwnable
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");

        private readonly GainAdjustmentHandler gainController;
        /// <summary>
        /// Held only as IDisposable, because this class uses it for nothing except disposal, which
        /// is the first step in Dispose.
        /// </summary>
        private readonly IDisposable modeHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithMicParameterId> currentPath;

        /// <summary>
        ///     Creates all of the AnalogueInputWithMicChannelDrivers.
        /// </summary>
        public static AnalogueInputWithMicChannelDriver[]
        AnalogueInputWithMicChannelDrivers(Slot slot,
                                           ushort count,
                                           ushort position = 1)
        {
            AnalogueInputWithMicChannelDriverFactory f =
                new AnalogueInputWithMicChannelDriverFactory();
            f.slot = slot;
            // Position 1 with count 2 gives drivers 1 and 2. The slot is assigned before this line
            // because ToArray builds every driver immediately.
            return Enumerable.Range(position, count).Select(f.Build)
                                                    .ToArray();
        }

        private AnalogueInputWithMicChannelDriver(Slot slot, Int32 index)
        : base (new AudioChannelDomainsBuilder(slot, index, 1, NetworkTypes.RoutingAssignerArgs.IoStyle.Input))
        {
            // The base constructor has already run, so MicGainParameter can be looked up here. The
            // gain handler must exist before the next statement configures its channel modifiers.
            this.gainController =
                new GainAdjustmentHandler(this.MicGainParameter,
                                          MicGain.ConfigureMicGainRange);

            // Passes the Mode switch parameter with -30f and null as the third argument. This
            // happens in the constructor, before the mode handler and the ownership enforcer are
            // created.
            this.gainController.ConfigureChannelGainRangeModifiers(this.MicSwitchParameter,
                                                                   -30f, null);

            // Receives the whole driver and is created after the gain handler has been configured.
            // The driver owns it and disposes it.
            this.modeHandler =
                new MicModeAutoReadOnlyHandler<AnalogueInputWithMicParameterId>(this);

            this.currentPath =
                this.BuildLocalOwnershipEnforcer();

            this.RefreshName();
        }

        #region IOwnable Members

        IOwnershipContext IOwnable.OwnershipContext => this.currentPath.OwnershipContext;

        #endregion

        public override StringDeviceParameter NameParameter =>
            this.GetDeviceParameter<StringDeviceParameter>(
                AnalogueInputWithMicParameterId.Name);


        public override StringDeviceParameter LabelParameter =>
            this.GetDeviceParameter<StringDeviceParameter>(
                AnalogueInputWithMicParameterId.Label);


        internal GainDeviceParameter MicGainParameter =>
            this.GetDeviceParameter<GainDeviceParameter>(
                AnalogueInputWithMicParameterId.MicGain);


        /// <summary>
        /// This is private because the constructor is its only user, where it gives the Mode switch
        /// to the gain handler.
        /// </summary>
        private SwitchDeviceParameter MicSwitchParameter =>
            this.GetDeviceParameter<SwitchDeviceParameter>(
                AnalogueInputWithMicParameterId.Mode);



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
                if(disposing)
                {
                    // The mode handler is released before the enforcer. If either call throws, the
                    // finally block still runs base.Dispose.
                    this.modeHandler.Dispose();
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

        public override SeverityTraceSource Trace => AnalogueInputWithMicChannelDriver.trace;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInputWithMic.";

        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.AnalogueInputChannel;
            }
        }

        #endregion

        #region Nested type: AnalogueInputWithMicChannelDriverFactory

        private sealed class AnalogueInputWithMicChannelDriverFactory
        {
            public Slot slot;

            /// <summary>
            /// Each call makes one driver for the given index on the slot stored in the factory.
            /// </summary>
            internal AnalogueInputWithMicChannelDriver Build(Int32 index)
            {
                return new AnalogueInputWithMicChannelDriver(this.slot, index);
            }
        }

        #endregion
    }
}
