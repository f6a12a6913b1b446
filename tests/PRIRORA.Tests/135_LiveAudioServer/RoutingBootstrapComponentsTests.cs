using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using LiveAudioServer;
using PRIRORA.DualDomainRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using Xunit;
using PRIRORA.Tests.RoutingEngine;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The server's bootstrap components on the routing: the operator warned on the status bar when the
    /// dual-domain routes are dropped, and automatic local ownership held off while a routing snapshot loads.
    /// </summary>
    [Collection("Routing engine")]
    public class RoutingBootstrapComponentsTests
    {
        [Fact]
        public void DroppingTheDualDomainRoutesIsAWarningOnTheStatusBar()
        {
            var shown = PRIRORA.Tests.StatusBarLib.StatusBarTests.s_statusBar.Value.Item2;
            var deviceOut = PRIRORA.Tests.DualDomainRouting.DualDomainPart.AddDevice(0x1868, "DualDomainBox6", 10);
            var warner = typeof(NameOptions).Assembly.GetType("LiveAudioServer.DroppedRoutesWarner", true);
            var container = new CompositionContainer(new TypeCatalog(warner), PRIRORA.Tests.DualDomainRouting.DualDomainPart.Container);
            Assert.Single(container.GetExportedValues<PRIRORA.UtilsLib.Composition.IServerBootstrapComponent>());
            var dropper = PRIRORA.Tests.DualDomainRouting.DualDomainPart.Container.GetExportedValue<DualDomainRoutesDropper>();
            dropper.DropAllDualDomainRoutes("test");
            Assert.Equal(new[] { Result.Ok }, Make(HereIn1, deviceOut));
            int before = shown.Messages.Length;

            dropper.DropAllDualDomainRoutes("sample rate change");

            Assert.Contains("Dropping 1 dual-domain routes: sample rate change.", shown.Texts.Skip(before));
            Assert.Null(Find(HereIn1, deviceOut));
        }

        [Fact]
        public void AutomaticLocalOwnershipIsHeldOffOnlyWhileASnapshotLoads()
        {
            var inhibitorType = typeof(NameOptions).Assembly.GetType("LiveAudioServer.SnapshotLoadingOwnershipInhibitor", true);
            var loader = SnapshotLoaders.GetSnapshotLoader(SnapshotLoadMode.Standard);
            var container = new CompositionContainer(new TypeCatalog(inhibitorType));
            container.ComposeExportedValue(loader);
            var inhibitor = container.GetExportedValue<IInhibitsAutomaticLocalOwnership>();
            var address = new Address(NetManager.Instance.LocalId);
            bool? whileLoading = null;
            void OnLoading(object sender, System.EventArgs e)
            {
                if (loader.IsLoadingSnapshot)
                    whileLoading = inhibitor.InhibitsAutomaticOwnership(address, default(OwnershipState));
            }

            Assert.False(inhibitor.InhibitsAutomaticOwnership(address, default(OwnershipState)));
            loader.IsLoadingSnapshotChanged += OnLoading;
            try
            {
                RoutingFixture.Snapshotter.LoadSnapshot(RoutingFixture.Snapshotter.CurrentSnapshot, SnapshotLoadMode.Standard, route => { });
            }
            finally
            {
                loader.IsLoadingSnapshotChanged -= OnLoading;
            }

            Assert.True(whileLoading);
            Assert.False(inhibitor.InhibitsAutomaticOwnership(address, default(OwnershipState)));
        }
    }
}
