using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class LogicalsTests
    {
        private static LogicalDevice DeviceOf(params Domain[] domains)
        {
            var set = new OrderedAddressSet(domains.Select((domain, index) => new { domain, index })
                .ToDictionary(pair => (ushort)pair.index, pair => pair.domain));
            return new LogicalDevice("Logical", new[] { set }, default(HostID));
        }

        [Fact]
        public void LogicalDeviceIsASlotWhoseComponentsAliasItsDomains()
        {
            var domains = new DomainsManager();
            var tree = new StageTree();
            domains.Register(tree.Host);
            var second = new Component(tree.Source, 2, "2", Signals.Audio, 1);
            domains.Register(second);
            var logicals = new LogicalDevicesRegistry(domains, () => tree.Host.Address.HostID);
            var told = new List<Address>();
            logicals.LogicalDeviceRegistered += (s, e) => told.Add(e.Item);

            Slot slot = logicals.RegisterLogicalDevice(DeviceOf(second, tree.SourceChannel));

            Io io = (Io)slot.SubDomains.Single();
            Assert.Equal(IoStyle.Source, io.Address.IOStyle);
            Assert.Equal(new[] { second.Address, tree.SourceChannel.Address }, io.SubDomains.Select(component => component.Aliasing));
            Assert.Same(slot, domains.GetDomain(slot.Address));
            Assert.Equal(new[] { slot.Address }, told);
            Assert.Equal(new[] { slot }, logicals.AllLogicalDeviceDomains);

            var component = (Component)io.SubDomains.First();
            Assert.True(logicals.ReconfigureLogicalComponentAlias(component, tree.SourceChannel));
            Assert.Equal(tree.SourceChannel.Address, component.Aliasing);
            Assert.False(logicals.ReconfigureLogicalComponentAlias(tree.SourceChannel, second));

            Assert.True(logicals.DeregisterLogicalDevice(slot.Address));
            Assert.Null(domains.GetDomain(slot.Address));
            Assert.False(logicals.DeregisterLogicalDevice(slot.Address));
        }

        [Fact]
        public void LogicalDeviceNeedsRegisteredDomainsOfOneStyle()
        {
            var domains = new DomainsManager();
            var tree = new StageTree();
            domains.Register(tree.Host);
            var logicals = new LogicalDevicesRegistry(domains, () => tree.Host.Address.HostID);

            Assert.Null(logicals.RegisterLogicalDevice(DeviceOf(tree.Source, tree.Destination)));
            Assert.Null(logicals.RegisterLogicalDevice(DeviceOf(new StageTree().Madi)));
            Assert.Empty(logicals.AllLogicalDeviceDomains);
        }
    }
}
