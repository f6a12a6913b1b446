using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using Xunit;

namespace PRIRORA.Tests.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// The console's remote IO devices: the server's functions at the remote IO device regularity
    /// (the indices in use, the classification at each index) stand here as simple functions on the
    /// one process-wide assigner. A second handler for a classification fails an assertion, which
    /// writes to the console, so this runs with the console tests.
    /// </summary>
    [Collection("Console")]
    public class IODeviceViewModelsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ServerFunction : AssignerFunction
        {
            public ServerFunction(FunctionId id, ValueEventArgs initialValue) : base(id, DisplayAs.DisplayAsIODeviceClassifications, initialValue) { }

            protected override void Input(ValueEventArgs e) { }
        }

        [DeviceClassification("IODeviceViewModelsTests.DanteDevice")]
        private sealed class DanteDeviceHandler : ClassificationsHandler
        {
            public readonly List<string> Calls = new List<string>();

            public override bool HandleClassificationAtIndex(Classification classification, int index)
            {
                Calls.Add("handle " + classification + " " + index);
                return true;
            }

            public override void ClearDeviceAtIndex(int index)
            {
                Calls.Add("clear " + index);
            }
        }

        /// <summary>
        /// The monitor watches the remote IO devices' indices and classifications where the
        /// functions run (here, off the audio server: on it) and hands a reported device to the
        /// handler of its classification, and clears it when its index goes out of use.
        /// </summary>
        [Fact]
        public void ARemoteDeviceTheServerReportsIsHandedToItsHandlerAndClearedWhenGone()
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            var handler = new DanteDeviceHandler();
            ClassificationHandlerContainer.Instance.RegisterClassificationsHandlers(handler);
            var indices = new ServerFunction(new FunctionId("PerRemoteIODevice", AssignerRegularity.PerRemoteIODevice, 0, 0), new IntListValueEventArgs(new List<int>()));
            var classification = new ServerFunction(new FunctionId("DeviceClassification", AssignerRegularity.PerRemoteIODevice, 5, 0), ClassificationsValueEventArgs.None);
            classification.SendToDisplays(new ClassificationsValueEventArgs(new[] { new Classification("IODeviceViewModelsTests.DanteDevice") }));

            new RemoteDeviceClassificationMonitor();
            indices.SendToDisplays(new IntListValueEventArgs(new List<int> { 5 }));
            indices.SendToDisplays(new IntListValueEventArgs(new List<int>()));

            Assert.Equal(AssignerFunctionLocation.AudioServer, AssignerFunctionsHelper.FunctionsLocation);
            Assert.Equal(new[] { "handle IODeviceViewModelsTests.DanteDevice 5", "clear 5" }, handler.Calls);
        }
    }
}
