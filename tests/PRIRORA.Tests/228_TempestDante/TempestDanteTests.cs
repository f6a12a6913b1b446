using System;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.TempestDante.Network;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.TempestDante.Validation;
using PRIRORA.SolraLor.Domains;
using Classification = PRIRORA.NetworkTypes.IODevice.Classification;
using PRIRORA.Tests.DanteDotNet;
using SolteRen;
using Xunit;
using ConfigurationMode = PRIRORA.TempestDante.NetworkConfig.ConfigurationMode;

namespace PRIRORA.Tests.TempestDante
{
    /// <summary>
    /// Indices for browsed Dante devices: a device browsed on the network gets the lowest free
    /// index, which listeners hear of only once the allocation is committed.
    /// </summary>
    [Collection("Console")]
    public class BrowsedDeviceIndexAllocatorTests
    {
        private static DeviceId Browse(string name)
        {
            DanteNetwork.AddDevice(name);
            global::SolteRen.Browsing.Device device = null;
            DanteTestBed.WaitFor(() => (device = PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice(name)) != null, name + " browsed");
            return device.DanteInstanceId.DanteDeviceId;
        }

        [Fact]
        public void ABrowsedDeviceKeepsItsIndexAndAFreedIndexIsGivenOutAgain()
        {
            var allocator = BrowsedDeviceIndexAllocator.Instance;
            int changes = 0;
            EventHandler onChanged = (sender, e) => changes++;
            using (DanteTestBed.Browse())
            {
                try
                {
                    DeviceId first = Browse("Tdn-Indexed-1");
                    DeviceId second = Browse("Tdn-Indexed-2");
                    allocator.AllocatedIndicesChanged += onChanged;

                    int index = allocator.AllocateIndexToDevice(first);
                    Assert.Equal(0, changes);
                    Assert.True(allocator.CommitAllocation(first));
                    Assert.Equal(1, changes);
                    Assert.Equal(index, allocator.AllocateIndexToDevice(first));
                    Assert.Equal(first, allocator.GetDeviceIdByIndex(index));

                    allocator.DeallocateIndexFromDevice(first);
                    Assert.Equal(2, changes);
                    Assert.Equal(-1, allocator.GetDeviceIndex(first));
                    Assert.Equal(index, allocator.AllocateIndexToDevice(second));
                    allocator.DeallocateIndexFromDevice(second);
                }
                finally
                {
                    allocator.AllocatedIndicesChanged -= onChanged;
                    DanteNetwork.RemoveDevice("Tdn-Indexed-1");
                    DanteNetwork.RemoveDevice("Tdn-Indexed-2");
                }
            }
        }

        [Fact]
        public void ACancelledAllocationFreesItsIndexWithoutTellingListeners()
        {
            var allocator = BrowsedDeviceIndexAllocator.Instance;
            int changes = 0;
            EventHandler onChanged = (sender, e) => changes++;
            using (DanteTestBed.Browse())
            {
                try
                {
                    DeviceId device = Browse("Tdn-Cancelled");
                    allocator.AllocatedIndicesChanged += onChanged;

                    int index = allocator.AllocateIndexToDevice(device);
                    Assert.Contains(index, allocator.AllocatedIndices);
                    Assert.True(allocator.CancelAllocation(device));

                    Assert.DoesNotContain(index, allocator.AllocatedIndices);
                    Assert.False(allocator.CommitAllocation(device));
                    Assert.Null(allocator.GetDeviceIdByIndex(index));
                    Assert.Equal(0, changes);
                }
                finally
                {
                    allocator.AllocatedIndicesChanged -= onChanged;
                    DanteNetwork.RemoveDevice("Tdn-Cancelled");
                }
            }
        }
    }

    /// <summary>
    /// The Dante protocol builds the connections that carry Dante signals.
    /// </summary>
    public class DanteCommunicationsProtocolTests
    {
        private static ConnectionID Id() =>
            new ConnectionID(new Terminal(new HostID(7), 0), new Terminal(new HostID(8), 1), SignalFlows.Transmit);

        [Fact]
        public void AConnectionCarriesEveryDanteSignalUnlessASubsetIsAsked()
        {
            var protocol = DanteCommunicationsProtocol.Instance;

            Connection all = protocol.BuildConnection(Id());
            Connection audio = protocol.BuildConnection(Id(), false, RedundancyRank.Backup, Signals.Audio);

            Assert.Equal("Dante", all.Classification.Title);
            Assert.Equal(protocol.SupportedSignals, all.SupportedSignals);
            Assert.True(all.IsVirtual);
            Assert.Equal(Signals.Audio, audio.SupportedSignals);
            Assert.False(audio.IsVirtual);
            Assert.Equal(RedundancyRank.Backup, audio.Redundancy);
        }

        [Fact]
        public void ASignalTheProtocolDoesNotCarryIsRefused()
        {
            Assert.Throws<ArgumentException>(() =>
                DanteCommunicationsProtocol.Instance.BuildConnection(Id(), true, RedundancyRank.Main, Signals.Audio | Signals.Metering));
        }
    }

    /// <summary>
    /// The NIC specification names the interfaces handed to the ConMon manager, primary first.
    /// </summary>
    public class NicsSpecificationTests
    {
        [Fact]
        public void TheManagerGetsThePrimaryThenTheSecondaryInterface()
        {
            var both = new NicsSpecification { PrimaryInterfaceName = "eth0", SecondaryInterfaceName = "eth1" };
            var secondaryOnly = new NicsSpecification { SecondaryInterfaceName = "eth1" };

            Assert.True(both.IsValid);
            Assert.Equal(new[] { "eth0", "eth1" }, both.InConMonManagerOrder);
            Assert.False(secondaryOnly.IsValid);
            Assert.Equal("Invalid NICs spec", secondaryOnly.ToString());
        }
    }

    /// <summary>
    /// The process's NIC specification comes from the one provider registered with it; a provider
    /// that is ready already is announced at registration.
    /// </summary>
    public class NicsSpecificationProviderTests
    {
        private sealed class ReadyProvider : IProvidesNicsSpecification
        {
            public readonly NicsSpecification Specification = new NicsSpecification { PrimaryInterfaceName = "eth0" };

            public System.Collections.Generic.IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder =>
                new[] { ConfigurationMode.ToSpecification, ConfigurationMode.CmmDefaults };

            public NicsSpecification GetSpecification(out bool isReady)
            {
                isReady = true;
                return Specification;
            }

            public event EventHandler SpecificationBecameReady;
        }

        [Fact]
        public void ARegisteredProviderGivesTheSpecificationAndIsAnnouncedReady()
        {
            var provider = new ReadyProvider();
            int ready = 0;
            NicsSpecificationProvider.Instance.SpecificationBecameReady += (sender, e) => ready++;

            NicsSpecificationProvider.Instance.RegisterProvider(provider);

            Assert.Equal(1, ready);
            Assert.True(NicsSpecificationProvider.Instance.IsSpecificationSupported());
            Assert.Equal(new[] { ConfigurationMode.ToSpecification, ConfigurationMode.CmmDefaults }, NicsSpecificationProvider.Instance.ConfigurationModesInPriorityOrder);
            bool isReady;
            Assert.Same(provider.Specification, NicsSpecificationProvider.Instance.GetSpecification(out isReady));
            Assert.True(isReady);
        }
    }

    /// <summary>
    /// The configured Dante ownership is read through the one provider registered with it; its
    /// values are announced at registration and its changes are passed on.
    /// </summary>
    public class ConfiguredOwnershipProviderTests
    {
        private sealed class Ownership : IProvidesConfiguredOwnership
        {
            public bool IsSharedOwnershipSupported => true;
            public string OwnershipName { get; set; }
            public bool IsOwnershipShared => true;
            public bool IsActiveOwner => false;
            public event EventHandler OwnershipNameChanged;
            public event EventHandler IsOwnershipSharedChanged;
            public event EventHandler IsActiveOwnerChanged;

            public void Rename(string name)
            {
                OwnershipName = name;
                OwnershipNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void TheRegisteredOwnershipIsAnnouncedAndItsRenamingPassedOn()
        {
            var ownership = new Ownership { OwnershipName = "Desk A" };
            var provider = ConfiguredOwnershipProvider.Instance;
            var names = new System.Collections.Generic.List<string>();
            int shared = 0, active = 0;
            provider.OwnershipNameChanged += (sender, e) => names.Add(provider.OwnershipName);
            provider.IsOwnershipSharedChanged += (sender, e) => shared++;
            provider.IsActiveOwnerChanged += (sender, e) => active++;

            provider.RegisterProvider(ownership);
            ownership.Rename("Desk B");

            Assert.Equal(new[] { "Desk A", "Desk B" }, names);
            Assert.Equal(1, shared);
            Assert.Equal(1, active);
            Assert.True(provider.IsSharedOwnershipSupported);
            Assert.True(provider.IsOwnershipShared);
            Assert.False(provider.IsActiveOwner);
        }
    }

    /// <summary>
    /// A range picks a run of elements: all of them, or a count from an offset.
    /// </summary>
    public class RangeSpecifierTests
    {
        [Fact]
        public void ARangeTakesItsCountFromItsOffset()
        {
            var elements = new[] { 1, 2, 3, 4, 5 };

            Assert.Equal(new[] { 2, 3 }, new RangeSpecifier(2, 1).SelectRange(elements));
            Assert.Equal(new[] { 4, 5 }, new RangeSpecifier(9, 3).SelectRange(elements));
            Assert.Equal(elements, RangeSpecifier.All.SelectRange(elements));
        }
    }

    /// <summary>
    /// The default adapter monitor publishes, per Dante network, whether the named adapter has IP
    /// enabled.
    /// </summary>
    public class DefaultNetworkAdapterMonitorTests
    {
        [Fact]
        public void AnAdapterNotFoundCountsAsIpEnabledOnlyOnWindows()
        {
            using (var monitor = new DefaultNetworkAdapterMonitor())
            {
                PerNetworkResources<bool> published = null;
                monitor.NetworkAdaptersIpEnabledChanged += (sender, e) => published = e;

                monitor.SetNetworkAdaptersToMonitor(PerNetworkResources<string>.BuildFrom(new[] { "tdn-no-such-adapter" }));

                bool onWindows = PRIRORA.UtilsLib.ProcessUtil.SoftwarePlatform == PRIRORA.UtilsLib.SoftwarePlatform.Windows
                                 || PRIRORA.UtilsLib.ProcessUtil.SoftwarePlatform == PRIRORA.UtilsLib.SoftwarePlatform.WindowsEmbedded;
                Assert.NotNull(published);
                Assert.Equal(new[] { onWindows }, published.ToArray());
                Assert.Same(published, monitor.NetworkAdaptersIpEnabled);
            }
        }
    }

    /// <summary>
    /// A Dante host is checked by the validator registered for its classification, else by the
    /// one registered for no classification.
    /// </summary>
    public class DanteHostValidatorTests
    {
        private sealed class Validator : IDanteDeviceHostValidator
        {
            private readonly bool verdict;
            public int Checked;

            public Validator(bool verdict) { this.verdict = verdict; }

            public bool TryValidateHost(Host host)
            {
                Checked++;
                return verdict;
            }
        }

        private static Host HostOf(string classification) =>
            new Host("Tdn-" + classification, new DeviceID("tdn-" + classification), new Classification(classification));

        [Fact]
        public void AHostIsCheckedByTheValidatorOfItsClassificationElseByTheDefault()
        {
            var validator = new DanteHostValidator();
            var stageBoxes = new Validator(false);
            var others = new Validator(true);
            validator.RegisterDanteDeviceHostValidator(new Classification("Tdn-StageBox"), stageBoxes);
            validator.RegisterDanteDeviceHostValidator(Classification.None, others);

            Assert.False(validator.TryValidateDomain(HostOf("Tdn-StageBox")));
            Assert.True(validator.TryValidateDomain(HostOf("Tdn-Amp")));
            Assert.Equal(1, stageBoxes.Checked);
            Assert.Equal(1, others.Checked);
        }

        [Fact]
        public void TheFirstValidatorOfAClassificationStaysAndNonHostsPass()
        {
            var validator = new DanteHostValidator();
            var first = new Validator(true);
            var second = new Validator(false);
            validator.RegisterDanteDeviceHostValidator(new Classification("Tdn-Twice"), first);
            validator.RegisterDanteDeviceHostValidator(new Classification("Tdn-Twice"), second);
            Host host = HostOf("Tdn-Twice");

            Assert.True(validator.TryValidateDomain(host));
            Assert.True(validator.TryValidateDomain(new SubHost(host, 1, "Tdn-Sub")));
            Assert.Equal(1, first.Checked);
            Assert.Equal(0, second.Checked);
        }
    }

    /// <summary>
    /// The Dante API calls a Tempest Dante environment starts with: the process's ConMon client,
    /// built from its settings, and browsing on the configured interfaces.
    /// </summary>
    [Collection("Console")]
    public class DanteApiStartTests
    {
        [Fact]
        public void TheProcessConMonClientIsBuiltOnceFromItsSettingsAndConnects()
        {
            DanteTestBed.Start();
            DanteAPI.ConMonClientConfig.RequestLimit = 40;

            DanteAPI.StartConMonClient();
            PRIRORA.DanteDotNet.ConMon.Client client = DanteAPI.ConMonClient;
            DanteTestBed.WaitFor(() => client.State == global::SolteRen.ConMon.ClientState.Connected, "the client connected");
            DanteAPI.StartConMonClient();

            Assert.True(DanteAPI.ConMonClientExists);
            Assert.Same(client, DanteAPI.ConMonClient);
            Assert.Equal(DanteAPI.ConMonClientConfig.Name, client.Name);
        }

        [Fact]
        public void BrowsingStartedOnTheConfiguredInterfacesFindsDevicesUntilStopped()
        {
            DanteTestBed.Start();
            Assert.True(DanteAPI.StartBrowsing());
            try
            {
                DanteNetwork.AddDevice("Tdn-Browsed");
                DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Tdn-Browsed") != null, "the device browsed");
            }
            finally
            {
                Assert.True(DanteAPI.StopBrowsing());
                DanteNetwork.RemoveDevice("Tdn-Browsed");
            }
            Assert.Null(PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Tdn-Browsed"));
        }
    }
}
