using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The numbered sync source registry as the server's composition builds it: every exported
    /// sync source availability publisher is found again under its sync source.
    /// </summary>
    public class ConsoleIOSyncSourceTests
    {
        public sealed class Availability : IProvidesResourceAvailability<int>
        {
            public event EventHandler ResourceAvailabilityChanged { add { } remove { } }

            public IEnumerable<int> AvailableResources { get { return new[] { 1, 2 }; } }

            public Dictionary<int, IProvidesResourceAvailability<int>> AvailableSecondaryResources
            {
                get { return new Dictionary<int, IProvidesResourceAvailability<int>>(); }
            }
        }

        [Export(typeof(IProvidesSyncSourceAvailability))]
        public sealed class WordPublisher : IProvidesSyncSourceAvailability
        {
            public static readonly Availability Published = new Availability();

            public SyncSource SyncSource { get { return SyncSource.Word; } }

            public IProvidesResourceAvailability<int> ResourceAvailability { get { return Published; } }
        }

        [Fact]
        public void ThePublisherOfEachSyncSourceIsFoundUnderIt()
        {
            var catalog = new TypeCatalog(typeof(NumberedSyncSourceRegistry), typeof(WordPublisher));
            using (var container = new CompositionContainer(catalog))
            {
                container.GetExportedValues<IServerBootstrapComponent>().ToList();

                NumberedSyncSourceRegistry registry = NumberedSyncSourceRegistry.Instance;
                Assert.Same(WordPublisher.Published, registry.GetNumberedSyncSourceAvailabilityPublisher(SyncSource.Word));
                Assert.Null(registry.GetNumberedSyncSourceAvailabilityPublisher(SyncSource.Internal));
            }
        }
    }
}
