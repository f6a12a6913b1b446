using System.Linq;
using System.Reflection;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The sub host lookup on the local host: the console's sub hosts are made under the local host,
    /// registered with the network's domains, found by their ID and put in the host in name order.
    /// The test registers its own local host and takes it and its sub hosts away again.
    /// </summary>
    public class SubHostLookupTests
    {
        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        [Fact]
        public void SubHostsOfTheLocalHostAreRegisteredFoundByIdAndOrderedByName()
        {
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var formerProvider = manager.LocalHostProvider;
            var host = new Host(new HostID(0x3303), "Console");
            DomainsManager domains = CoreComponentsImporter.DomainsManager;
            domains.Register(host);
            manager.RegisterLocalHostProvider(new TestLocalHost { LocalHost = host });
            try
            {
                var lookup = new SubHostLookup();

                SubHost analogue = lookup.GetSubHost(SubHostID.Analogue);
                Assert.Contains(analogue, host.SubDomains);
                Assert.Equal((ushort)SubHostID.Analogue, analogue.Index);
                Assert.Same(analogue, domains.GetDomain(analogue.Address));

                string[] names = host.SubDomains.OfType<SubHost>().Select(subHost => subHost.Name).ToArray();
                Assert.Equal(SubHostIdExtensions.AllInCurrentProduct.Count(), names.Length);
                Assert.Equal(names.OrderBy(name => name).ToArray(), names);
            }
            finally
            {
                domains.Deregister(host.Address);
                typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, formerProvider);
            }
        }
    }
}
