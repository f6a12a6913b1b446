/*
 * Listens for a device's routables being registered against channel drivers. For each such device
 * it assigns the audio sources and then the dests to slots at a Dante terminal built from the host
 * ID of the device's network address, then raises DeviceTerminalSlotAssignmentsChanged with that
 * address. As a shared MEF part exported under two contracts, one instance serves both the builder
 * role and the change-announcement consumers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Severity;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(IAnnouncesDeviceTerminalSlotAssignmentChanges))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    public sealed class AudioChannelToTerminalSlotAssigner : DeviceComponentBuilder, IAnnouncesDeviceTerminalSlotAssignmentChanges
    {
        /// <summary>
        /// Subscribing here means slot assignment starts as soon as MEF builds this part, so every
        /// later registration event for any device is handled by this instance.
        /// </summary>
        [ImportingConstructor]
        public AudioChannelToTerminalSlotAssigner(IRegistersRoutablesAgainstChannelDrivers routablesToChannelDriversRegister)
        {
            PriroraAssert.Assert(routablesToChannelDriversRegister != null);

            routablesToChannelDriversRegister.RegisteredRoutablesAgainstDevice += OnRegisteredRoutablesAgainstDevice;
        }

        static readonly SeverityTraceSource Trace = new SeverityTraceSource("AudioChannelToTerminalSlotAssigner", SourceLevels.Information);

        /// <summary>
        /// Sources are assigned before dests, and the change event is raised only after both, so
        /// listeners see the device's complete assignment. Each read of e.Sources or e.Dests yields
        /// a new array copy.
        /// </summary>
        void OnRegisteredRoutablesAgainstDevice(object sender, DeviceAudioSourcesAndDestsEventArgs e)
        {
            var device = e.DanteDevice;
            var address = device.NetHost.Address;

            // The terminal is derived only from the host ID of the device's address, not from the
            // device name.
            var terminal = address.HostID.BuildDanteTerminal();
            Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("Registering {0} sources at the Terminal for {1}", e.Sources.Length, device.Name));
            AssignSources(terminal, e.Sources);
            Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("Registering {0} dests at the Terminal for {1}", e.Dests.Length, device.Name));
            AssignDests(terminal, e.Dests);

            OnDeviceTerminalSlotAssignmentsChanged(new RegistrationEventArgs<Address>(address));
        }

        /// <summary>
        /// Assign audio sources to slots.
        /// </summary>
        void AssignSources(Terminal terminal, IEnumerable<IDanteAudioSource> sources)
        {
            // Requires the collection and each of its elements to be non-null before anything is
            // registered.
            PriroraAssert.Assert(sources != null  &&  PriroraAssert.ForAll(sources, x => x != null));

            DanteAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, sources, 0u);
        }

        /// <summary>
        /// Assign audio dests to slots.
        /// </summary>
        void AssignDests(Terminal terminal, IEnumerable<IDanteAudioDest> dests)
        {
            PriroraAssert.Assert(dests != null  &&  PriroraAssert.ForAll(dests, x => x != null));

            DanteAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, dests, 0u);
        }


        /// <summary>
        /// Raised once for each handled registration event, carrying the network address of the
        /// device whose slots were assigned.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Address>> DeviceTerminalSlotAssignmentsChanged;


        void OnDeviceTerminalSlotAssignmentsChanged(RegistrationEventArgs<Address> args)
        {
            // With no subscribers the null-conditional invoke does nothing.
            DeviceTerminalSlotAssignmentsChanged?.Invoke(this, args);
        }
    }
}
