using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.UtilsLib.Composition;
using Xunit;

namespace PRIRORA.Tests.IODevice
{
    public class SnapshottableTypesRegistrarTests
    {
        public enum RegistrarProbeParameterId { First }

        [Export(typeof(SnapshottableTypesProvider))]
        [SnapshottableTypes(typeof(RegistrarProbeParameterId))]
        public sealed class RegistrarProbeTypesProvider : SnapshottableTypesProvider
        {
        }

        [Fact]
        public void ServerBootstrapRegistersTheExportedProvidersTypesAsSnapshotKnownTypes()
        {
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(Snapshot).Assembly),
                new TypeCatalog(typeof(RegistrarProbeTypesProvider)));
            using (var container = new CompositionContainer(catalog))
            {
                container.Run<IServerBootstrapComponent>(null);
            }

            Assert.Contains(typeof(RegistrarProbeParameterId), Snapshot.GetKnownTypes().ToArray());
        }
    }
}
