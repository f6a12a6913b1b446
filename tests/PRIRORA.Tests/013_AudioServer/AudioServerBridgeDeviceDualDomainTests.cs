using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting.RouteInhibition;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's start step "BridgeDeviceDualDomainAllocationChecker" (AudioServerApp builds
    /// the scrambled MenuHelper): an end under the local host's virtual tie lines sub host, on a
    /// remote MADI slot, is allocated for dual-domain routing only while its bridge device's
    /// configured port mode is a bridge mode. The test puts a host of its own in as the local host,
    /// and takes the checker, the host and the local host it replaced back out again.
    /// </summary>
    public class AudioServerBridgeDeviceDualDomainTests
    {
        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static bool IsAllocatedForDualDomain(Address address)
        {
            return (bool)typeof(DualDomainAllocationChecker)
                .GetMethod("IsAllocatedForDualDomain", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { address });
        }

        private static Component End(SubHost subHost, ushort slot)
        {
            var outputs = new Io(new Slot(subHost, slot, slot.ToString()), 1, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            return new Component(outputs, 1, "Out", Signals.Audio, 1);
        }

        [Fact]
        public void ARemoteMadiEndUnderTheVirtualTieLinesSubHostIsDualDomainOnlyInABridgePortMode()
        {
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var providerField = typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance);
            var checkersField = typeof(DualDomainAllocationChecker).GetField("_addressCheckers", BindingFlags.NonPublic | BindingFlags.Static);
            var registered = providerField.GetValue(manager);
            var host = new Host(new HostID(0x1304), "BridgeHost");
            var bridgeEnd = End(new SubHost(host, (ushort)SubHostIdExtensions.HcVirtualTieLinesSubHostID, "Hc"), 17);
            var localEnd = End(new SubHost(host, 1, "Local"), 17);
            NetManager.Instance.Domains.Register(host);
            object checker = null;
            try
            {
                TheAssigner();
                manager.RegisterLocalHostProvider(new TestLocalHost { LocalHost = host });
                var type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.MenuHelper");
                checker = Activator.CreateInstance(type, true);
                var controls = (IDictionary)type.GetField("portModeControls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(checker);
                var firstDevice = (CachedEventAssignerControl)controls[AssignerRegularityHelper.Min(AssignerRegularity.PerBlacklightCard)];

                firstDevice.Display(EnumValueEventArgs<BlacklightPortMode>.GetEnumValueEventArgs(BlacklightPortMode.XLightBridge));
                Assert.True(IsAllocatedForDualDomain(bridgeEnd.Address));
                Assert.False(IsAllocatedForDualDomain(localEnd.Address));
                bridgeEnd.Layers |= Layers.VirtualTieLines;
                Assert.False(IsAllocatedForDualDomain(bridgeEnd.Address));
                bridgeEnd.Layers &= ~Layers.VirtualTieLines;

                firstDevice.Display(EnumValueEventArgs<BlacklightPortMode>.GetEnumValueEventArgs(BlacklightPortMode.Concentrator));
                Assert.False(IsAllocatedForDualDomain(bridgeEnd.Address));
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
