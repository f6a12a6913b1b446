using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.XLightBridge.ViewModels;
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

        /// <summary>
        /// A device handed to its classification's handler (here an XL Bridge) is built, its annotated controls (its
        /// own and its PSUs') built in the device's scope and assigned to the device's functions at its regular: the
        /// online LED to "DeviceIsOnline", each PSU's status LED to "Tempest.Psu.Status" at the PSU's number. Then it
        /// is listed; cleared, it leaves the list.
        /// </summary>
        [Fact]
        public void AHandledDeviceIsListedWithItsControlsOnItsFunctionsUntilCleared()
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            var registry = DanteDevicesRegistryViewModel.Instance;
            var online = new ServerFunction(new FunctionId("DeviceIsOnline", AssignerRegularity.PerRemoteIODevice, 8, 0), LedValueEventArgs.Off);
            var secondPsu = new ServerFunction(new FunctionId("Tempest.Psu.Status", AssignerRegularity.PerRemoteIODevice, 8, 2), LedValueEventArgs.Off);

            Assert.True(new XLightBridgeClassificationHandler().HandleClassificationAtIndex(new Classification("XL Bridge"), 7));
            var device = Assert.IsType<XLightBridgeViewModel>(Assert.Single(registry.GetDeviceViewModelsCopy(), listed => listed.Index == 7));
            online.SendToDisplays(LedValueEventArgs.On);
            secondPsu.SendToDisplays(LedValueEventArgs.On);

            Assert.True(device.IsOnline.BoolLedState);
            Assert.Equal(new[] { false, true }, device.Psus.Select(psu => psu.Status.BoolLedState));
            new XLightBridgeClassificationHandler().ClearDeviceAtIndex(7);
            Assert.DoesNotContain(registry.GetDeviceViewModelsCopy(), listed => listed.Index == 7);
        }
    }
}
