using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.GenericControl;
using PRIRORA.Tests.DanteDotNet;
using PRIRORA.UtilsLib.Platform.Composition;
using ServiceDiscovery;
using Xunit;

namespace PRIRORA.Tests.TempestDanteGenericControl
{
    /// <summary>
    /// The "Refresh Dante" function as the program gets it: the part's early bootstrap component
    /// composed by MEF registers it with the assigner, and a button assigned to it by name presses it.
    /// </summary>
    [Collection("Console")]
    public class RefreshDanteTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        // The function can be registered with the process's one assigner once, so the part is
        // composed once for every test that presses it (087's view model too).
        internal static readonly Lazy<Assigner> composed = new Lazy<Assigner>(() =>
        {
            DanteTestBed.Start();
            Assigner assigner;
            lock (typeof(Assigner))
                assigner = Assigner.TheAssigner ?? new TestAssigner();
            var container = new CompositionContainer(new AssemblyCatalog(typeof(Composer).Assembly));
            container.ComposeParts(new InitComponentImporter<IServerEarlyBootstrapComponent>());
            return assigner;
        });

        /// <summary>Waits for the next browse the press starts.</summary>
        internal static async Task<Tuple<int[], string[]>> Browse(Action press)
        {
            var browsed = new TaskCompletionSource<Tuple<int[], string[]>>();
            Action<int[], string[], int> onBrowsed = (indices, types, flags) => browsed.TrySetResult(Tuple.Create(indices, types));
            ServiceBrowser.Browsed += onBrowsed;
            try
            {
                press();
                Assert.Same(browsed.Task, await Task.WhenAny(browsed.Task, Task.Delay(30000)));
                return browsed.Task.Result;
            }
            finally
            {
                ServiceBrowser.Browsed -= onBrowsed;
            }
        }

        [Fact]
        public async Task PressingRefreshDanteBrowsesForDanteServicesOnTheDanteInterfaces()
        {
            var assigner = composed.Value;
            var button = new EventAssignerControl("RefreshDanteTests.Button", AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignByName(button, "RefreshDanteDevices", AssignerRegularity.PerConsole, 0, 0);
            var browsed = await Browse(() => button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0)));

            Assert.True(button.FunctionAssigned);
            Assert.Contains("_netaudio-arc._udp", browsed.Item2);
            Assert.Equal(DanteAPI.NetworkInterfaceManager.NetworkInterfaceIndices, browsed.Item1);
        }

        [Fact]
        public async Task TheDriverComposerStepRegistersItsRefreshBesideTheBootstrapOne()
        {
            var assigner = composed.Value;
            // The server's start runs both: the driver step's function is the rack object's, no duplicate.
            DriverComposer.ComposeDriver();
            var button = new EventAssignerControl("RefreshDanteTests.RackButton", AssignerRegularity.PerRackObject, 0, 0);
            assigner.AssignByName(button, "RefreshDanteDevices", AssignerRegularity.PerRackObject, 0, 0);
            var browsed = await Browse(() => button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0)));

            Assert.True(button.FunctionAssigned);
            Assert.Contains("_netaudio-arc._udp", browsed.Item2);
        }
    }
}
