using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.UtilsLib;
using Xunit;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.Tests.SolraLorViewModels
{
    /// <summary>
    /// The network query service as the view models reach it, called in process.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class ViewModelsQueryService : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService, IAccessesService<INetQueryService>
    {
        public static readonly HostID LocalHostId = new HostID(1);

        private readonly object m_lock = new object();
        private readonly List<Host> m_hosts = new List<Host>();
        private readonly List<HostID> m_remoteDeviceHosts = new List<HostID>();
        private GlobalTag[] m_tags = new GlobalTag[0];

        public ViewModelsQueryService()
            : base("ViewModelsQueryService", new TraceSource("ViewModelsQueryService"))
        {
        }

        public void Add(Host host, bool isRemoteDevice = false)
        {
            lock (m_lock)
            {
                m_hosts.Add(host);
                if (isRemoteDevice)
                {
                    m_remoteDeviceHosts.Add(host.Address.HostID);
                }
            }
        }

        public void SetTags(params GlobalTag[] tags)
        {
            lock (m_lock) { m_tags = tags; }
        }

        public int NetQueryServiceVersion() => 1;

        public int QueriesDomainsVersion() => 1;

        public DomainSerializationContainer GetDomainByAddress(Address address)
        {
            lock (m_lock)
            {
                Domain domain = m_hosts.Select(host => host.Get(address)).FirstOrDefault(found => found != null);
                return domain == null ? null : new DomainSerializationContainer(domain);
            }
        }

        public HostID[] GetHostIdsInGroup(string groupName)
        {
            lock (m_lock) { return groupName == "Network IO" ? m_remoteDeviceHosts.ToArray() : new HostID[0]; }
        }

        public GroupingID GetHostGroupingId(HostID hostId) => default(GroupingID);

        public HostID GetLocalHostId() => LocalHostId;

        public SubHostIdProvider GetSubHostIdProvider(string name) =>
            name == "IoDevice" ? new SubHostIdProvider(name, new Dictionary<string, ushort> { { "Audio", 1 }, { "Rensavia", 5 } }) : null;

        public int QueriesTagsVersion() => 1;

        public GlobalTag[] GetGlobalTags()
        {
            lock (m_lock) { return m_tags.ToArray(); }
        }

        public int QueriesLabelAssociationsVersion() => 1;

        public LabelAssociation[] GetLabelAssociations() => new LabelAssociation[0];

        public int QueriesLogicalsVersion() => 1;

        public Address[] GetLogicals(string[] filterTagNames, bool invertFilter, IoStyle ioStyle) => new Address[0];

        bool IAccessesService<INetQueryService>.AccessService(Action<INetQueryService> action)
        {
            action(this);
            return true;
        }

        TResult IAccessesService<INetQueryService>.AccessService<TResult>(Func<INetQueryService, TResult> func) => func(this);
    }

    /// <summary>
    /// The view models' imports, stored once for the process as the program stores them: the
    /// query service, its callback and the caches over them.
    /// </summary>
    internal static class ViewModelsImports
    {
        private static readonly Lazy<ViewModelsImports.Components> components = new Lazy<Components>(Store);

        internal sealed class Components
        {
            public ViewModelsQueryService Service;
            public NetQueryServiceCallback Callback;
            public DomainsCache Domains;
        }

        public static Components Stored => components.Value;

        private static Components Store()
        {
            var service = new ViewModelsQueryService();
            var callback = new NetQueryServiceCallback();
            var tags = new GlobalTagsCache(service, callback);
            var domains = new DomainsCache(service, callback, tags);
            PRIRORA.SolraLor.ViewModels.Imports.Instance.StoreComponents(new Container()
                .Register<INetQueryService>(service)
                .Register<IAccessesService<INetQueryService>>(service)
                .Register(callback)
                .Register(tags)
                .Register(domains));
            return new Components { Service = service, Callback = callback, Domains = domains };
        }
    }

    public class SolraLorViewModelsTests
    {
        private static readonly HostID StageboxId = new HostID(0x2A);

        /// <summary>
        /// A stagebox: an "Audio" sub-host with an input slot (a stereo input and a mono one) and
        /// an output slot, a "Rensavia" sub-host with one stereo input, and a "Control" sub-host.
        /// </summary>
        private static Host BuildStagebox(HostID hostId)
        {
            var host = new Host(hostId, "Stagebox");
            var audio = new SubHost(host, 1, "Audio");
            var inputs = new Slot(audio, 1, "Inputs");
            var stereo = new Io(inputs, 1, IoStyle.Input, "1", Signals.Audio, 1);
            new Component(stereo, 1, "L", Signals.Audio, 1).IsConnected = true;
            new Component(stereo, 2, "R", Signals.Audio, 1).IsConnected = true;
            var mono = new Io(inputs, 2, IoStyle.Input, "3", Signals.Audio, 1);
            new Component(mono, 1, "M", Signals.Audio, 1);
            var outputs = new Slot(audio, 2, "Outputs");
            var output = new Io(outputs, 1, IoStyle.Output, "1", Signals.Audio, 1);
            new Component(output, 1, "M", Signals.Audio, 1).IsConnected = true;
            var rensavia = new SubHost(host, 5, "Rensavia");
            var rensaviaInputs = new Slot(rensavia, 1, "Inputs");
            var pair = new Io(rensaviaInputs, 2, IoStyle.Input, "3/4", Signals.Audio, 1);
            new Component(pair, 1, "L", Signals.Audio, 1);
            new Component(pair, 2, "R", Signals.Audio, 1);
            new SubHost(host, 2, "Control");
            return host;
        }

        [Fact]
        public void ARemoteDeviceShowsTheInputsAndOutputsOfItsExposedSubHostsAndCountsTheConnectedAudioChannels()
        {
            var device = new RemoteDeviceViewModel(BuildStagebox(new HostID(0x30)));

            Assert.Equal("Stagebox", device.DeviceDomain.Name);
            // "Audio" is exposed; "Rensavia" is not ("RENSAVIA" is) and "Control" is not.
            RemoteDeviceIoViewModel input = Assert.Single(device.Inputs);
            Assert.Equal("Audio", input.Name);
            Assert.Equal("Audio", Assert.Single(device.Outputs).Name);
            // The stereo input gives one routable domain per component, numbered as mono
            // channels; the mono input is one domain.
            Assert.Equal(new ushort?[] { 1, 2, null }, input.RoutableDomains.Select(domain => domain.ChannelNumber));
            Assert.IsType<Io>(input.RoutableDomains[2].Domain);
            Assert.Equal(2, device.Capabilities.NumInputs);
            Assert.Equal(1, device.Capabilities.NumOutputs);
        }

        [Fact]
        public void TheViewModelsReadTheNetworkThroughTheStoredImports()
        {
            ViewModelsImports.Components imports = ViewModelsImports.Stored;
            var stagebox = BuildStagebox(StageboxId);
            imports.Service.Add(stagebox, isRemoteDevice: true);

            // Remote devices: one per host of the "Network IO" group; a host going offline lets
            // offline devices be purged.
            using (var remoteDevices = new RemoteDevicesViewModel())
            {
                RemoteDeviceViewModel device = Assert.Single(remoteDevices.Devices);
                Assert.Same(device, remoteDevices.GetRemoteDevice(StageboxId));
                Assert.False(remoteDevices.CanPurge);

                ((INetQueryServiceCallback)imports.Callback).HandleDomainNetworkStatusChanged(new Address(StageboxId), NetworkStatus.Offline);

                Assert.False(device.DeviceDomain.IsOnline);
                Assert.True(remoteDevices.CanPurge);
                ((INetQueryServiceCallback)imports.Callback).HandleDomainNetworkStatusChanged(new Address(StageboxId), NetworkStatus.Online);
                Assert.False(remoteDevices.CanPurge);
            }

            // Tags: the master list follows the service's order, one view model per global tag.
            var red = new GlobalTag(1, "red", true);
            var blue = new GlobalTag(2, "blue", false);
            imports.Service.SetTags(red, blue);
            using (var tagging = new TaggingContextViewModel())
            using (var otherTagging = new TaggingContextViewModel())
            {
                Assert.Equal(new[] { "red", "blue" }, tagging.MasterTagListNames);
                Assert.Same(tagging.MasterTagList[0], otherTagging.MasterTagList[0]);
                Assert.True(tagging.MasterTagList[0].IsTopLevel);

                imports.Service.SetTags(blue, red);
                ((INetQueryServiceCallback)imports.Callback).HandleGlobalTagsReordered();

                Assert.Equal(new[] { "blue", "red" }, tagging.MasterTagListNames);
            }
        }

        [Fact]
        public void ALogicalComponentFollowsItsAliasToTheRemoteChannel()
        {
            ViewModelsImports.Components imports = ViewModelsImports.Stored;
            var remoteHostId = new HostID(0x2B);
            var remote = BuildStagebox(remoteHostId);
            imports.Service.Add(remote);
            var console = new Host(ViewModelsQueryService.LocalHostId, "Console");
            var logicals = new Slot(new SubHost(console, 9, "Logicals"), 1, "Logical 1");
            new Component(new Io(logicals, 1, IoStyle.Input, "1", Signals.Audio, 1), 1, "L", Signals.Audio, 1);
            imports.Service.Add(console);
            Address logicalAddress = new Address(ViewModelsQueryService.LocalHostId, 9, 1, IoStyle.Input, 1, 1);
            Domain logical = imports.Domains.GetDomain(logicalAddress);

            using (var component = new LogicalDeviceComponentViewModel(logical))
            {
                Assert.Equal((ushort?)2, component.LogicalComponent.ChannelNumber);
                Assert.Null(component.AliasedDomain);
                var changes = 0;
                component.AliasedDomainChanged += (sender, e) => changes++;

                // Aliased to the right channel of the RENSAVIA pair 3/4: mono channel 4.
                var rensaviaRight = new Address(remoteHostId, 5, 1, IoStyle.Input, 2, 2);
                ((INetQueryServiceCallback)imports.Callback).HandleDomainAliasingConfigurationChanged(new AliasingConfiguration(logicalAddress, rensaviaRight));

                Assert.Equal(1, changes);
                Assert.Equal(rensaviaRight, component.AliasedDomain.Domain.Address);
                Assert.Equal((ushort?)4, component.AliasedDomain.ChannelNumber);
                // The host is no remote device (no "Network IO" grouping): the aliased I/O stands for it.
                Assert.Equal(rensaviaRight.CreateNester(), component.RemoteDeviceHost.Domain.Address);
                Assert.True(component.IsCompatibleWithPhysicalComponentDomain(new DomainViewModel(remote.Get(new Address(remoteHostId, 1, 1, IoStyle.Input, 2, 1)))));

                // Aliased to an audio channel of the Audio sub-host: no RENSAVIA channel number.
                var audioLeft = new Address(remoteHostId, 1, 1, IoStyle.Input, 1, 1);
                ((INetQueryServiceCallback)imports.Callback).HandleDomainAliasingConfigurationChanged(new AliasingConfiguration(logicalAddress, audioLeft));

                Assert.Equal(audioLeft, component.AliasedDomain.Domain.Address);
                Assert.Null(component.AliasedDomain.ChannelNumber);
            }
        }

        [Fact]
        public void AGroupOfDomainsIsFoundByTheSignalsOfADomain()
        {
            var stagebox = BuildStagebox(new HostID(0x31));
            var audio = new DomainViewModel(stagebox.Get(new Address(new HostID(0x31), 1, 1, IoStyle.Input, 1)));
            var groups = new[]
            {
                new SignalGroupedDomainsViewModel(Signals.Gpio, new DomainViewModel[0]),
                new SignalGroupedDomainsViewModel(Signals.Audio, new[] { audio }),
            };

            Assert.Same(groups[1], groups.GetSignalGroupForDomain(audio));
            Assert.Null(groups.Take(1).GetSignalGroupForDomain(audio));
        }
    }
}
