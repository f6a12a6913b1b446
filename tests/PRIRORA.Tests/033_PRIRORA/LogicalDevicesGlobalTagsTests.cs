using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The logical devices' global tags as the server's composition makes them: a domain under the
    /// local host's Logicals sub-host that gains a global tag raises the reporter's event; a plain
    /// tag does not. The test registers its own local host and puts the former provider back.
    /// </summary>
    public class LogicalDevicesGlobalTagsTests
    {
        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        [Fact]
        public void AGlobalTagOnALogicalDeviceRaisesTheReporterEvent()
        {
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var formerProvider = manager.LocalHostProvider;
            var formerReporter = LogicalDevicesGlobalTags.ChangesReporter;
            var host = new Host(new HostID(0x3382), "Console");
            var slot = new Slot(new SubHost(host, LogicalDevicesRegistry.LogicalsSubHostIndex, "Logicals"), 1, "Logical");
            DomainsManager domains = CoreComponentsImporter.DomainsManager;
            domains.Register(host);
            manager.RegisterLocalHostProvider(new TestLocalHost { LocalHost = host });
            try
            {
                using (var container = new CompositionContainer(new TypeCatalog(typeof(LogicalDevicesGlobalTags))))
                {
                    container.GetExportedValues<IServerBootstrapComponent>().ToList();
                }

                int raised = 0;
                LogicalDevicesGlobalTags.ChangesReporter.AnyGlobalTagsChanged += (sender, e) => raised++;

                slot.SetOrAddTags(new Tag("Plain"));
                Assert.Equal(0, raised);

                GlobalTag tag = CoreComponentsImporter.GlobalTagsRegistry.RegisterTag("S10crStage", false);
                slot.SetOrAddTags(tag);
                Assert.Equal(1, raised);
                CoreComponentsImporter.GlobalTagsRegistry.DeregisterTag(tag.Name);
            }
            finally
            {
                domains.Deregister(host.Address);
                typeof(LogicalDevicesGlobalTags).GetProperty("ChangesReporter").SetValue(null, formerReporter);
                typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, formerProvider);
            }
        }
    }
}
