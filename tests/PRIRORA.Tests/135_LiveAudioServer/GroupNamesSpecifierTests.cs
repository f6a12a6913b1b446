using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using LiveAudioServer;
using PRIRORA.BulkIO;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    public class GroupNamesSpecifierTests
    {
        /// <summary>
        /// The exported group names (which the routing query service imports): the local host's group, the default
        /// group of detected devices and the configured network I/O group, in that order.
        /// </summary>
        [Fact]
        public void GroupNamesAreTheLocalHostsTheDefaultAndTheConfiguredNetworkIoGroups()
        {
            var part = typeof(NameOptions).Assembly;
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var field = typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.Instance | BindingFlags.NonPublic);
            var previous = manager.LocalHostProvider;
            var catalog = new TypeCatalog(part.GetType("LiveAudioServer.LocalHostProvider"), typeof(ConfigServiceActivityService),
                part.GetType("LiveAudioServer.GroupNamesSpecifier"));
            using (var container = new CompositionContainer(catalog))
            {
                var provider = container.GetExportedValue<IProvidesLocalHost>();
                try
                {
                    manager.RegisterLocalHostProvider(provider);
                    IEnumerable<string> names = container.GetExportedValue<ISpecifiesGroupNames>().GroupNames;

                    Assert.Equal(new[] { provider.LocalHost.GroupingID.GroupName, DeviceManager.DefaultGroupingId.GroupName, "Configured Network IO" },
                        names.ToArray());
                }
                finally
                {
                    field.SetValue(manager, previous);
                    provider.LocalHost.Dispose();
                }
            }
        }
    }
}
