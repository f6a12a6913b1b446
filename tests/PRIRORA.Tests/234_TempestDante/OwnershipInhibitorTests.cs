using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceOfflineSetupImplementation
{
    public sealed class TestRoutesTransfer : ITransfersRoutesUponReassignment
    {
        public HostID? RoutesTransferTarget { get; set; }

        public event EventHandler RoutesTransferTargetChanged { add { } remove { } }
    }

    public class OwnershipInhibitorTests
    {
        [Fact]
        public void DuringARouteTransferOnlyTheTargetHostsOwnershipIsHeldBack()
        {
            var inhibitorType = typeof(DeviceLinkingContract).Assembly.GetType("PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.PluginLoaderPartitionOptions", true);
            var transfer = new TestRoutesTransfer();
            using (var container = new CompositionContainer(new TypeCatalog(inhibitorType)))
            {
                container.ComposeExportedValue<ITransfersRoutesUponReassignment>(transfer);
                var inhibitor = container.GetExportedValue<IInhibitsAutomaticLocalOwnership>();
                var onTarget = new Address(new HostID(0x2341), 1, 2);

                Assert.False(inhibitor.InhibitsAutomaticOwnership(onTarget, default(OwnershipState)));

                transfer.RoutesTransferTarget = new HostID(0x2341);
                Assert.True(inhibitor.InhibitsAutomaticOwnership(onTarget, default(OwnershipState)));
                Assert.False(inhibitor.InhibitsAutomaticOwnership(new Address(new HostID(0x2342), 1, 2), default(OwnershipState)));
            }
        }
    }
}
