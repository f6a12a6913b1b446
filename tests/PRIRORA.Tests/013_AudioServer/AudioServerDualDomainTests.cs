using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting.RouteInhibition;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's start step "LdeDualDomainAllocationChecker" (AudioServerApp builds the
    /// scrambled NodeProvider): an end under the local host's LDE virtual tie lines sub host is
    /// allocated for dual-domain routing unless it is on the virtual tie lines (operator) layer.
    /// The test puts a host of its own in as the local host, and takes the checker, the host and
    /// the local host it replaced back out again.
    /// </summary>
    public class AudioServerDualDomainTests
    {
        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        private static bool IsAllocatedForDualDomain(Address address)
        {
            return (bool)typeof(DualDomainAllocationChecker)
                .GetMethod("IsAllocatedForDualDomain", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { address });
        }

        private static Component End(SubHost subHost)
        {
            var outputs = new Io(new Slot(subHost, 1, "1"), 1, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            return new Component(outputs, 1, "Out", Signals.Audio, 1);
        }

        [Fact]
        public void AnEndUnderTheLdeVirtualTieLinesSubHostIsDualDomainUnlessOnTheOperatorLayer()
        {
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var providerField = typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance);
            var checkersField = typeof(DualDomainAllocationChecker).GetField("_addressCheckers", BindingFlags.NonPublic | BindingFlags.Static);
            var registered = providerField.GetValue(manager);
            var host = new Host(new HostID(0x1303), "LdeHost");
            var ldeEnd = End(new SubHost(host, (ushort)SubHostIdExtensions.LdeVirtualTieLinesSubHostID, "Lde"));
            var localEnd = End(new SubHost(host, 1, "Local"));
            NetManager.Instance.Domains.Register(host);
            object checker = null;
            try
            {
                manager.RegisterLocalHostProvider(new TestLocalHost { LocalHost = host });
                var type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.NodeProvider");
                checker = Activator.CreateInstance(type, true);

                Assert.True(IsAllocatedForDualDomain(ldeEnd.Address));
                Assert.False(IsAllocatedForDualDomain(localEnd.Address));
                ldeEnd.Layers |= Layers.VirtualTieLines;
                Assert.False(IsAllocatedForDualDomain(ldeEnd.Address));
            }
            finally
            {
                var checkers = (HashSet<DualDomainAllocationChecker>)checkersField.GetValue(null);
                lock (checkers) checkers.Remove((DualDomainAllocationChecker)checker);
                providerField.SetValue(manager, registered);
                NetManager.Instance.Domains.Deregister(host.Address);
            }
        }
    }
}
