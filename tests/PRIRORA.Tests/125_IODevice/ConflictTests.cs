using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using Xunit;

namespace PRIRORA.Tests.IODevice
{
    public class ConflictTests
    {
        [Fact]
        public void SecondDriverAtAnIndexConflictsAndAcceptingItReplacesTheHostedOne()
        {
            var host = new TestHost();
            var first = new TestDriver(host, 0, "first");
            var second = new TestDriver(host, 0, "second");
            Assert.True(host.AttachDevice(first));

            Assert.True(host.AttachDevice(second));
            Assert.Same(first, host.GetDeviceAtIndex(0));
            Assert.Same(second, host.ConflictingDevices.GetDevice(0));

            using (var resolver = new ConflictResolver(host, 0))
                Assert.Equal(Conflict.Status.Resolved, resolver.ResolveConflict(Conflict.Action.Accept));

            Assert.Same(second, host.GetDeviceAtIndex(0));
            Assert.Null(host.ConflictingDevices.GetDevice(0));
        }

        [Fact]
        public void RejectingAConflictKeepsTheHostedDriver()
        {
            var host = new TestHost();
            var first = new TestDriver(host, 3, "first");
            host.AttachDevice(first);
            host.AttachDevice(new TestDriver(host, 3, "second"));

            using (var resolver = new ConflictResolver(host, 3))
            {
                Assert.Equal(Conflict.Status.Resolved, resolver.ResolveConflict(Conflict.Action.Reject));
                Assert.Equal(Conflict.Status.NoConflicts, resolver.ResolveConflict(Conflict.Action.Accept));
            }

            Assert.Same(first, host.GetDeviceAtIndex(3));
            Assert.Null(host.ConflictingDevices.GetDevice(3));
        }
    }
}
