using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.Tests.DanteDotNet;
using PRIRORA.UtilsLib;
using ServiceDiscovery;
using SolteRen;
using Xunit;
using ICommand = PRIRORA.DanteDotNet.Diagnostics.ICommand;

namespace PRIRORA.Tests.TempestDanteDiagnostics
{
    /// <summary>
    /// The Tempest commands as the DANTE level joins them: the part's exported command composed by
    /// MEF beside an environment that a program exports, and added to a level of the interpreter
    /// (here one of the test's own, so that the DANTE level of the Dante diagnostics tests is left
    /// as they build it).
    /// </summary>
    internal static class TempestDiagnosticsBed
    {
        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            DanteTestBed.Start();
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(PRIRORA.TempestDante.Diagnostics.ServiceDiscovery.ServiceDiscoveryCommandLevel).Assembly),
                new TypeCatalog(typeof(MeteringEnvironment)));
            var level = new CmdLevel("TDIAG", "The Tempest commands under test.");
            foreach (ICommand command in new CompositionContainer(catalog).GetExportedValues<ICommand>())
            {
                command.AddToLevel(level);
            }

            Singleton<Interp>.Instance.AddCmd(level);
            return true;
        });

        public static string Type(params string[] lines)
        {
            _ = composed.Value;
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);
        }

        [Export(typeof(TempestDanteEnvironment))]
        private sealed class MeteringEnvironment : TempestDanteEnvironment
        {
            public override bool MeteringIsEnabled => true;

            public override NodeFilterSpecification NodeFilters => new NodeFilterSpecification();

            protected override IHandlesNetworkActivity NetworkActivityHandler => null;
        }
    }

    [Collection("Console")]
    public class TempestDanteDiagnosticsTests
    {
        [Fact]
        public void EnvironmentsListsEachExportedEnvironmentWithItsServices()
        {
            var output = TempestDiagnosticsBed.Type("TDIAG.Tempest.ENVironments");

            Assert.DoesNotContain("No TempestDante environments.", output);
            Assert.Contains("METERING", output);
            Assert.Matches(@"\|\s*X\s*\|", output);
        }

        [Fact]
        public async Task ServiceDiscoveryInvokeBrowsesTheDanteServiceTypesAtOnce()
        {
            var browsed = new TaskCompletionSource<string[]>();
            Action<int[], string[], int> onBrowsed = (indices, types, flags) => browsed.TrySetResult(types);
            ServiceBrowser.Browsed += onBrowsed;
            try
            {
                TempestDiagnosticsBed.Type("TDIAG.Tempest.ServiceDiscovery.INVoke");

                Assert.Same(browsed.Task, await Task.WhenAny(browsed.Task, Task.Delay(30000)));
            }
            finally
            {
                ServiceBrowser.Browsed -= onBrowsed;
            }

            Assert.Equal(new[] { "_netaudio-arc._udp", "_netaudio-cmc._udp" }, await browsed.Task);
        }

        [Fact]
        public void BrowsingAllocationsListsEachAllocatedIndexWithItsDevice()
        {
            var allocator = BrowsedDeviceIndexAllocator.Instance;
            DeviceId device = null;
            using (DanteTestBed.Browse())
            {
                try
                {
                    DanteNetwork.AddDevice("Tdd-Allocated");
                    global::SolteRen.Browsing.Device browsed = null;
                    DanteTestBed.WaitFor(() => (browsed = PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Tdd-Allocated")) != null, "Tdd-Allocated browsed");
                    device = browsed.DanteInstanceId.DanteDeviceId;
                    int index = allocator.AllocateIndexToDevice(device);
                    Assert.True(allocator.CommitAllocation(device));

                    var output = TempestDiagnosticsBed.Type("TDIAG.Tempest.BrowsingAllocations");

                    Assert.Contains("Allocated indices (total 1):", output);
                    Assert.Matches(@"(?m)^" + index + @"\s*\|" + device + @"\s*\|Tdd-Allocated\s*\|", output);
                }
                finally
                {
                    if (device != null) allocator.DeallocateIndexFromDevice(device);
                    DanteNetwork.RemoveDevice("Tdd-Allocated");
                }
            }
        }

        [Fact]
        public void BrowsingAllocationsSaysWhenNoIndexIsAllocated()
        {
            var output = TempestDiagnosticsBed.Type("TDIAG.Tempest.BrowsingAllocations");

            Assert.Contains("No allocations have been made.", output);
        }
    }
}
