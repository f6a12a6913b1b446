using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// Display names of domains (physical, logical and inherited labels) and the route names built
    /// from them, on domains registered with the node's network manager.
    /// </summary>
    public class DomainDisplayNameTests
    {
        private static Io AddIo(Host host, string slotName, ushort ioIndex, IoStyle ioStyle, params string[] components)
        {
            var subHost = new SubHost(host, 1, "Stage");
            var slot = new Slot(subHost, 1, slotName);
            var io = new Io(slot, ioIndex, ioStyle, ioIndex.ToString(), Signals.Audio, 1);
            for (int i = 0; i < components.Length; i++)
            {
                new Component(io, (ushort)(i + 1), components[i], Signals.Audio, 1);
            }
            return io;
        }

        [Fact]
        public void A_route_is_named_from_source_to_destination_without_the_local_host_name()
        {
            var remote = new Host(new HostID(0x7E51), "CIORemoteRack");
            Io source = AddIo(remote, "Analogue Input", 3, IoStyle.Source);
            var local = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            var localSubHost = new SubHost(local, 0x7E52, "Desk");
            var mix = new Io(new Slot(localSubHost, 1, "Mix"), 2, IoStyle.Destination, "2", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(remote, localSubHost);
            try
            {
                string name = new RouteNameGenerator().GenerateRouteName(source.Address, mix.Address);

                Assert.Equal("CIORemoteRack Stage Analogue Input 3 to Desk Mix 2", name);
            }
            finally
            {
                NetManager.Instance.Domains.Deregister(remote.Address, localSubHost.Address).ToArray();
            }
        }

        [Fact]
        public void A_route_to_an_unknown_destination_falls_back_to_its_address()
        {
            var remote = new Host(new HostID(0x7E53), "CIOKnownRack");
            Io source = AddIo(remote, "Line", 1, IoStyle.Source);
            var unknown = new Address(new HostID(0x7E54), 1, 1, IoStyle.Destination, 1);
            NetManager.Instance.Domains.Register(remote);
            try
            {
                string name = new RouteNameGenerator().GenerateRouteName(source.Address, unknown);

                Assert.Equal("CIOKnownRack Stage Line 1 to " + unknown + ", unknown destination address", name);
            }
            finally
            {
                NetManager.Instance.Domains.Deregister(remote.Address).ToArray();
            }
        }

        [Fact]
        public void The_only_component_of_an_io_is_named_by_its_io_and_an_abbreviated_name_shortens_its_words()
        {
            var remote = new Host(new HostID(0x7E55), "CIOAbbrevRack");
            Io single = AddIo(remote, "Analogue Input", 4, IoStyle.Source, "Left");
            NetManager.Instance.Domains.Register(remote);
            try
            {
                DomainDisplayName name = DomainDisplayNameGenerator.BuildPhysicalDomainName(single.SubDomains[0].Address, true);

                Assert.Equal(DomainField.IO, name.DomainName.QualifiedTo);
                Assert.Equal("CIOAbbrevRack Stage An In 4", name.DisplayDomainName());
            }
            finally
            {
                NetManager.Instance.Domains.Deregister(remote.Address).ToArray();
            }
        }

        [Fact]
        public void A_logical_device_names_the_io_it_stands_for_and_passes_on_its_label()
        {
            var remote = new Host(new HostID(0x7E56), "CIOLogicalRack");
            Io physical = AddIo(remote, "Line", 5, IoStyle.Source);
            NetManager.Instance.Domains.Register(remote);
            LogicalDevicesRegistry registry = NetManager.Instance.LogicalDevicesRegistry;
            Slot device = registry.RegisterLogicalDevice(new LogicalDevice("Vocal Mic",
                new[] { new OrderedAddressSet(new Dictionary<ushort, Domain> { { 1, physical } }) }, remote.Address.HostID));
            const ushort labelId = 0x7E56;
            Assert.True(LabellingManager.Instance.TryRegisterLabel(LabellingSystemId.PhysicalIO, new Label(labelId, "Lead vocal")));
            Assert.True(LabellingManager.Instance.TryRegisterLabelAssociation(LabellingSystemId.PhysicalIO, new LabelAssociation(device.Address, labelId)));
            try
            {
                Assert.Equal("Vocal Mic 1", DomainDisplayNameGenerator.BuildLogicalDomainName(physical.Address).DisplayDomainName());
                Assert.Equal("Lead vocal", DomainDisplayNameGenerator.BuildInheritedLabelName(physical.Address));
                Assert.Null(DomainDisplayNameGenerator.BuildLogicalDomainName(remote.SubDomains[0].Address));
            }
            finally
            {
                LabellingManager.Instance.TryDeregisterLabelAssociation(LabellingSystemId.PhysicalIO, device.Address);
                LabellingSystem system;
                LabellingManager.Instance.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.PhysicalIO, out system);
                ((Dictionary<ushort, Label>)typeof(LabellingSystem).GetField("m_labels", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(system)).Remove(labelId);
                registry.DeregisterLogicalDevice(device.Address);
                NetManager.Instance.Domains.Deregister(remote.Address).ToArray();
            }
        }

        [Fact]
        public void A_name_shows_its_fields_between_single_spaces_skipping_the_hidden_ones()
        {
            var name = new DomainDisplayName(new DomainName("Rack.Stage.Line.7"),
                new DomainDisplayNameMetaData(new HashSet<DomainField> { DomainField.SubHost }, false, SubHostID.Analogue));
            var allHidden = new DomainDisplayName(new DomainName("Rack.Stage"),
                new DomainDisplayNameMetaData(new HashSet<DomainField> { DomainField.HostName, DomainField.SubHost }, false, SubHostID.Analogue));

            Assert.Equal("Rack Line 7", name.DisplayDomainName());
            Assert.Equal(string.Empty, allHidden.DisplayDomainName());
        }
    }
}
