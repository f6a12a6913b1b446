/*
 * Keeps Dante channel drivers in step with routing channels, sets a device's local ownership state
 * automatically as local controllers attach and detach, and exposes console commands for Dante I/O
 * devices. AssignRoutingChannels pairs a selected range of routing channels with the provider's
 * mapped drivers, clears every other driver, then updates connection flags, name registration and
 * names. AutomaticLocalOwnership subscribes to controller attachment events once a reporting
 * provider exists, then asks each device's ownership parameter to change state unless an inhibitor
 * objects. BuildDeviceCommand creates an offline device driver from a name and classification, and
 * DeviceDiagnosticsCommands gathers every imported device command under one "IODevice" command
 * level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Platform.Composition;
using Component = PRIRORA.SolraLor.Domains.Component;
using DanteIO = PRIRORA.TempestDante.IODevice.DanteDeviceIO;

namespace PRIRORA.TempestDante.IODevice
{
    static class AudioChannelDriverRouting
    {
        /// <summary>
        /// Returns the drivers whose routing channel changed. This includes drivers that were
        /// cleared, even ones that already had no routing channel, and drivers that got a different
        /// channel instance. Drivers already holding the same channel are left out.
        /// </summary>
        public static List<DanteIO> AssignRoutingChannels<TRoutingChannel>(
            this IProvidesAudioChannelDrivers audioChannelDriversProvider,
            DeviceChannels<TRoutingChannel> routingChannels,
            RangeSpecifier danteChannelRangeSpecifier)
            where TRoutingChannel : SolteRen.Routing.Channel
        {
            PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // Materialised so the selected range is enumerated only once before pairing.
            TRoutingChannel[] selectedRoutingChannels =
                danteChannelRangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();

            // Zip pairs by position and stops at the shorter sequence. For example, 8 selected
            // routing channels and 4 mapped drivers give 4 assignments, and the last 4 routing
            // channels are ignored. ToDictionary throws if the same driver appears twice among the
            // mapped channels.
            Dictionary<DanteIO, TRoutingChannel> channelAssignments = selectedRoutingChannels
                .Zip(
                    audioChannelDriversProvider.RoutingMappedChannels,
                    (routingChannel, channelDriver) => new { routingChannel, channelDriver })
                .ToDictionary(pair => pair.channelDriver, pair => pair.routingChannel);

            List<DanteIO> list = new List<DanteIO>();

            // Every driver without a pairing is cleared and disconnected here, whatever its
            // previous state, so each one is added to the returned list.
            foreach (DanteIO danteChannel in audioChannelDriversProvider.AllChannels
                .Where(channel => !channelAssignments.ContainsKey(channel)))
            {
                danteChannel.RoutingChannel = null;
                // Only the driver's first net component has its connected flag changed; any
                // further components are left as they are.
                Component component = danteChannel.NetComponents.FirstOrDefault();

                if (component != null)
                    component.IsConnected = false;

                (danteChannel as INamed)?.UnregisterForNameChanges();

                list.Add(danteChannel);
            }

            // The reference check skips drivers already bound to this exact channel, so they are
            // not re-registered for name changes or reported as changed.
            foreach (KeyValuePair<DanteIO, TRoutingChannel> dictionaryEntry in channelAssignments.Where(entry => !ReferenceEquals(entry.Key.RoutingChannel, entry.Value)))
            {
                DanteIO danteChannel = dictionaryEntry.Key;
                danteChannel.RoutingChannel = dictionaryEntry.Value;
                Component component = danteChannel.NetComponents.FirstOrDefault();

                if (component != null)
                    component.IsConnected = true;

                (danteChannel as INamed)?.RegisterForNameChanges();

                list.Add(danteChannel);
            }

            // Names are refreshed for all drivers, not only the changed ones.
            foreach (INamed reference in audioChannelDriversProvider.AllChannels.OfType<INamed>())
            {
                reference.RefreshDefaultName();
                reference.RefreshName();
            }

            // Several changed drivers can share one network device, so the devices are grouped by
            // NetID and the first Io of each group is updated once.
            IEnumerable<Io> io = list
                .Select(channel => channel.NetIO)
                .GroupBy(netIo => netIo.NetID)
                .Select(group => group.First());
            foreach (Io networkDevice in io)
            {
                // A device is marked connected only when every subdomain is connected, and
                // disconnected only when none are. A mix of states leaves its flag unchanged. A
                // device with no subdomains satisfies the first test and is marked connected.
                if (networkDevice.SubDomains.All(domain => domain.IsConnected))
                {
                    networkDevice.IsConnected = true;
                }
                else if (networkDevice.SubDomains.All(domain => !domain.IsConnected))
                {
                    networkDevice.IsConnected = false;
                }
            }

            return list;
        }

        /// <summary>
        /// Removes the routing channel from every registered <see cref="DanteIO"/> that has one assigned to it.
        /// </summary>
        /// <param name="audioChannelDriversProvider">The <see cref="IProvidesAudioChannelDrivers"/> that holds the collection of <see cref="DanteIO"/>s</param>
        /// <returns>Collection of every registered <see cref="DanteIO"/> that had a routing channel.</returns>
        public static List<DanteIO> ClearRoutingChannels(this IProvidesAudioChannelDrivers audioChannelDriversProvider)
        {
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");
            
            // ToList takes the snapshot before clearing. A lazy query filtered on RoutingChannel
            // would yield nothing once the loop had nulled it. Unlike AssignRoutingChannels,
            // connection flags and name registration are not touched here.
            List<DanteIO> list = audioChannelDriversProvider.AllChannels.Where(channel => channel.RoutingChannel != null).ToList();
            
            foreach (DanteIO danteIo in list)
            {
                danteIo.RoutingChannel = null;
            }

            return list;
        }
    }

    /// <summary>
    /// Shared creation gives one instance for the composition container, so attachment events are
    /// subscribed to only once.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class AutomaticLocalOwnership : ServerBootstrapComponent
    {
        [ImportingConstructor]
        AutomaticLocalOwnership(
            [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitors,
            ILooksUpOwnershipContext ownershipContextLookup)
        {
            ownershipInhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitors);
            this.ownershipContextLookup = ownershipContextLookup;

            // The attachment provider may not exist yet when this is composed. In that case
            // subscribing waits for its registration event.
            if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
                ReportsLocalControllerAttachmentProvider.ProviderRegistered += OnProviderRegistered;
            else
                Subscribe(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }

        private readonly ILooksUpOwnershipContext ownershipContextLookup;
        private readonly HashSet<IInhibitsAutomaticLocalOwnership> ownershipInhibitors;
        private static readonly TraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Ownership.AutomaticLocalOwnership",SourceLevels.Information);

        private void OnProviderRegistered(object sender, EventArgs e)
        {
            PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);
            // Unhooked before subscribing so a later registration event cannot attach the handlers
            // a second time.
            ReportsLocalControllerAttachmentProvider.ProviderRegistered -= OnProviderRegistered;
            Subscribe(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }

        private void Subscribe(IReportsLocalControllerAttachment attachmentReports)
        {
            attachmentReports.AttachingFirstLocalController += OnAttachingFirstLocalController;
            attachmentReports.DetachingLastLocalController += OnDetachingLastLocalController;
        }

        /// <summary>
        /// Checks run in a fixed order: any inhibitor vetoes first, then a missing context or
        /// parameter ends silently. The change is requested only when the parameter's current value
        /// is one of applicableStates. For example, taking ownership of a device that reads
        /// Available requests NotAvailable, while one already reading NotAvailable is left alone.
        /// </summary>
        private void SetLocalOwnershipState(Address address, OwnershipState newState, params OwnershipState[] applicableStates)
        {
            IInhibitsAutomaticLocalOwnership inhibitsAutomaticLocalOwnership =
                ownershipInhibitors.FirstOrDefault(inhibitor => inhibitor.InhibitsAutomaticOwnership(address, newState));

            if (inhibitsAutomaticLocalOwnership != null)
            {
                // The guard avoids formatting the address when verbose tracing is off.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "Inhibited from setting ownership state of {0} to {1} by {2}.",
                        FormatAddress(address),
                        newState,
                        inhibitsAutomaticLocalOwnership);
                }
                return;
            }

            IOwnershipContext ownershipContext = ownershipContextLookup.GetOwnershipContext(address);
            if (ownershipContext == null)
                return;

            LocalOwnershipStateDeviceParameter ownershipStateParameter = ownershipContext.LocalOwnershipStateParameter;
            if (ownershipStateParameter == null)
                return;

            if (!applicableStates.Contains(ownershipStateParameter.FormattedValue))
                return;

            traceSource.TraceEvent(TraceEventType.Verbose,0,"Automatically setting local ownership" +
                " state of {0} to {1}.",FormatAddress(address),newState);

            // This only requests the change; the value is not checked again afterwards.
            ownershipStateParameter.RequestSet(newState);
        }

        private string FormatAddress(Address address)
        {
            return address.ToDecoratedString(DecoratedStringFlags.Hostname);
        }

        private void TakeLocalOwnership(Address address)
        {
            // With no project or server the null-conditional chain yields null, which
            // GetValueOrDefault treats as false.
            bool? nullable = Singleton<Project>.Instance?.Server?.HasLoadArgument("WithOwnershipOverride");
            bool flag = nullable.GetValueOrDefault();
            List<OwnershipState> list = new List<OwnershipState>() {
                OwnershipState.RemotelyPreferred,
                OwnershipState.Available
            };
            if (flag)
            {
                // RemotelyPreferredOverride can be replaced by local ownership only when the
                // server was loaded with the WithOwnershipOverride argument.
                list.Add(OwnershipState.RemotelyPreferredOverride);
            }

            SetLocalOwnershipState(address, OwnershipState.NotAvailable, list.ToArray());
        }

        private void ReleaseLocalOwnership(Address address)
        {
            // Release only moves NotAvailable back to Available, so devices in any other state are
            // untouched.
            SetLocalOwnershipState(address, OwnershipState.Available, OwnershipState.NotAvailable);
        }

        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            TakeLocalOwnership(e.Id);
        }

        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            ReleaseLocalOwnership(e.Id);
        }
    }

    [Export(typeof(IDeviceCommand))]
    sealed class BuildDeviceCommand : IDeviceCommand
    {
        [ImportingConstructor]
        public BuildDeviceCommand(OfflineDeviceDriversBuilder deviceDriversBuilder)
        {
            this.deviceDriversBuilder = deviceDriversBuilder;
        }

        const string CommandName = "BuildDevice";

        const string CommandDescription = "Builds a device driver with the provided name and classification, and registers it into the system.";

        private readonly OfflineDeviceDriversBuilder deviceDriversBuilder;

        private static readonly MandatoryArgument DeviceNameArgument = new MandatoryArgument("deviceName", "Name to be given to the device.");
        private static readonly MandatoryArgument ClassificationArgument = new MandatoryArgument("classification", "Classification of the device. Use SUPportedCLaSsifications command to see the" +
            " supported classifications.");

        public CmdBase BuildCmd()
        {
            return new Cmd(CommandName, CommandDescription, BuildDevice, DeviceNameArgument, ClassificationArgument);
        }

        private void BuildDevice(UserArgumentValues arguments)
        {
            // Both mandatory arguments must be retrievable; otherwise nothing is built and a
            // message is printed.
            if (arguments.GetValueForArgument(DeviceNameArgument.Name, out string deviceName) &&
                arguments.GetValueForArgument(ClassificationArgument.Name, out string classificationName))
            {
                Classification classification = new Classification(classificationName, false);
                if (GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.ContainsKey(classification))
                {
                    // The name check uses string.Equals, which is ordinal and case-sensitive, so a
                    // name that differs only in case is accepted.
                    if (NetManager.Instance.Hosts.AllHosts.Any(host => host.Name.Equals(deviceName)))
                    {
                        Console.WriteLine("Device name is already used.");
                        return;
                    }
                    DanteDeviceDriver danteDeviceDriver = deviceDriversBuilder.BuildDeviceDriverFromSettings(
                        new DeviceSettings() { Name = deviceName, Classification = classification }) ;
                    // A null result from the builder is reported on the console rather than
                    // thrown.
                    if (danteDeviceDriver == null)
                    {
                        Console.WriteLine("It was not possible to build a device driver with the provided arguments.");
                        return;
                    }
                    // A newly built offline driver is given a fixed 48 kHz sample rate.
                    danteDeviceDriver.ForceOfflineSampleRate(SampleRate.Rate48000);					
                }
                else
                    Console.WriteLine("Invalid classification. Use SUPportedCLaSsifications command to see the" +
                        " supported classifications.");
            }
            else
                Console.WriteLine("Invalid arguments provided.");
        }
    }

    /// <summary>
    /// Exported both as itself and as ICommand, with shared creation so both imports get the same
    /// command level.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommand))]
    sealed class DeviceDiagnosticsCommands : InitComponentImporter<IDeviceCommand>, ICommand
    {
        public DeviceDiagnosticsCommands()
        {
        }

        private readonly CmdLevel commandLevel = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

        /// <summary>
        /// The base call runs first. Each imported device command then adds its built command to
        /// the "IODevice" level, so a new IDeviceCommand export shows up here with no change to
        /// this class.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (IDeviceCommand component in Components)
            {
                commandLevel.AddCmd(component.BuildCmd());
            }
        }

        /// <summary>
        /// Adds the whole "IODevice" level as a sub-level of the given parent level, not its
        /// commands one by one.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(commandLevel);
        }

        public CmdLevel CommandLevel
        {
            get { return commandLevel; }
        }
    }
}
