using System;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante;
using Xunit;

namespace PRIRORA.Tests.DanteRouting
{
    public class StreamingResourceAllocatorTests
    {
        private static StreamingResourceSpecification Specification(Signals signal)
        {
            return (StreamingResourceSpecification)Activator.CreateInstance(typeof(StreamingResourceSpecification),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { null, signal, null }, null);
        }

        [Fact]
        public void TheRegistryComposedWithThePartGivesDanteOriginAudioStreamsSlotZeroAndDeclinesControl()
        {
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(IDanteRoutingInitComponent).Assembly),
                new TypeCatalog(typeof(StreamingResourceAllocatorRegistry)));
            var registry = new CompositionContainer(catalog).GetExportedValue<StreamingResourceAllocatorRegistry>();

            var allocator = registry.GetResourceAllocator(DanteCommunicationsProtocol.Instance);
            Assert.NotNull(allocator);

            var audio = Specification(Signals.Audio);
            Assert.True(allocator.AllocateForOriginStream(audio, default(Address)));
            Assert.Equal((short)0, audio.Slot);

            var control = Specification(Signals.Control);
            Assert.False(allocator.AllocateForOriginStream(control, default(Address)));
            Assert.False(control.SlotHasBeenAllocated);

            Assert.Throws<ArgumentOutOfRangeException>(() => allocator.AllocateForOriginStream(Specification(Signals.Timecode), default(Address)));
        }
    }
}
