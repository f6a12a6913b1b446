/*
 * Builds and represents the analogue input channel drivers for one slot. The static
 * AnalogueInputChannelDrivers method passes each index in a numbered range to a private factory,
 * and the factory calls the private constructor with the shared slot. Each driver gives its slot
 * and index to the base input channel through an AudioChannelDomainsBuilder. It then creates a
 * local ownership enforcer, which backs the IOwnable context and is disposed with the driver. Name
 * and Label are looked up by parameter id, and the driver reports a fixed trace source, parameter
 * name prefix and ownership domain.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo.Ownership;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>
                                                     , ITransmittedChannel
                                                     , IOwnable
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "MixedFormatStageBox.Driver.AnalogueInputChannelDriver");

        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> currentPath;


        /// <summary>
        ///     Creates all the AnalogueInputChannelDrivers.
        /// </summary>
        public static AnalogueInputChannelDriver[] AnalogueInputChannelDrivers(Slot slot, ushort count,
                                                                                      ushort position = 1)
        {
            AnalogueInputChannelDriverFactory f = new AnalogueInputChannelDriverFactory();
            f.slot = slot;
            // Range starts at position and yields count consecutive indices, so position 1 with
            // count 4 gives drivers 1, 2, 3 and 4, and count 0 gives an empty array. ToArray runs
            // Build straight away, so the factory's slot must be set before this line.
            return Enumerable.Range(position, count).Select(f.Build)
                                                    .ToArray();
        }

        private AnalogueInputChannelDriver(Slot slot, Int32 index)
        : base(new AudioChannelDomainsBuilder(slot, index, 1, NetworkTypes.RoutingAssignerArgs.IoStyle.Input))
        {
            // The base constructor has already run at this point, so the enforcer is built on a
            // set-up channel; this driver owns it and releases it in Dispose.
            this.currentPath = this.BuildLocalOwnershipEnforcer();

            this.RefreshName();
        }

        #region IOwnable Members

        /// <summary>
        /// This is an explicit implementation, so the context is reached only through IOwnable, and
        /// each read takes it from the enforcer.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this.currentPath.OwnershipContext;

        #endregion

        public override StringDeviceParameter NameParameter =>
            this.GetDeviceParameter<StringDeviceParameter>(
                AnalogueInputParameterId.Name);


        public override StringDeviceParameter LabelParameter =>
            this.GetDeviceParameter<StringDeviceParameter>(
                AnalogueInputParameterId.Label);


        #region AudioFormatChannelDriver method overloads

        /// <summary>
        ///     Release resources associated with connections made to the Channel.
        /// </summary>
        /// <param name="disposing">True if the method call was originated by developer code.</param>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                // The enforcer is released only when disposing is true, and the finally block
                // makes sure base.Dispose still runs if that release throws.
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

        public override SeverityTraceSource Trace => AnalogueInputChannelDriver.trace;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInput.";

        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.AnalogueInputChannel;
            }
        }

        #endregion



        #region Nested type: AnalogueInputChannelDriverFactory

        /// <summary>
        /// Holds the slot so that Build can be passed to Select as a method group, since Select
        /// supplies only the index.
        /// </summary>
        private sealed class AnalogueInputChannelDriverFactory
        {
            public Slot slot;

            internal AnalogueInputChannelDriver Build(Int32 index)
            {
                return new AnalogueInputChannelDriver(this.slot, index);
            }
        }

        #endregion
    }
}
