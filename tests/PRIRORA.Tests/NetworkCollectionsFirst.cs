using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCollectionOrderer("PRIRORA.Tests.NetworkCollectionsFirst", "PRIRORA.Tests")]

namespace PRIRORA.Tests
{
    /// <summary>
    /// The suite's collections run one after another in one process, and the network tests share
    /// the process's network database: the authentication login (which expects this machine's own
    /// services at 127.0.0.1) runs first, then the remote services (which add an audio server peer
    /// at 127.0.0.1), then the import/export tests (before any type scan of the loaded parts, which
    /// leaves their CSV view model, holding a WPF type, unloadable under Mono), then the tests whose
    /// view models an earlier start's type scan and path building leave unloadable under Mono (the
    /// FFT analyser's controls), then the rest in xunit's own order.
    /// </summary>
    public sealed class NetworkCollectionsFirst : ITestCollectionOrderer
    {
        private static readonly string[] First = { "Authentication network", "Remote services", "ConfigImportExport", "Before type scans" };

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            var ordered = new DefaultTestCollectionOrderer().OrderTestCollections(testCollections).ToList();
            return First.SelectMany(name => ordered.Where(c => c.DisplayName == name))
                .Concat(ordered.Where(c => !First.Contains(c.DisplayName)));
        }
    }
}
