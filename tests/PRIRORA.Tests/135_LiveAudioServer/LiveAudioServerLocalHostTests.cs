using System;
using System.ComponentModel.Composition.Hosting;
using LiveAudioServer;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    public class LiveAudioServerLocalHostTests
    {
        /// <summary>
        /// The exported local host takes its name from the exported host name provider (this machine's
        /// name), and every importer gets the same one host.
        /// </summary>
        [Fact]
        public void TheExportedLocalHostIsThisMachineAndIsShared()
        {
            var part = typeof(NameOptions).Assembly;
            var catalog = new TypeCatalog(part.GetType("LiveAudioServer.LocalHostProvider"), typeof(ConfigServiceActivityService));
            using (var container = new CompositionContainer(catalog))
            {
                var provider = container.GetExportedValue<IProvidesLocalHost>();
                try
                {
                    Assert.Equal(Environment.MachineName, provider.LocalHost.Name);
                    Assert.Same(provider, container.GetExportedValue<IProvidesLocalHost>());
                }
                finally
                {
                    provider.LocalHost.Dispose();
                }
            }
        }
    }
}
