using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RenveliaWirelessStagebox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.RenveliaWirelessStagebox.ViewModels
{
    /// <summary>
    /// The wireless receivers' device base, as the remote IO device monitor hands a receiver to its
    /// classification handler: the device is listed and its connection status LED assigned to the device's
    /// function at its regular (its index plus one). The four receivers themselves hold real-valued mic gains
    /// (245's RealValueViewModel, WPF), which do not load here, so a receiver without channels stands for them.
    /// </summary>
    [Collection("Console")]
    public class ReceiverDeviceViewModelTests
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

        [DeviceClassification("ReceiverDeviceViewModelTests.Receiver", false)]
        [ScopeNamePrefix("NetIoTestReceiver.")]
        [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
        private sealed class TestReceiver : RenveliaWirelessStagebox_ViewModel
        {
        }

        private sealed class TestReceiverHandler : DanteDeviceClassificationsHandler
        {
            protected override DanteDeviceViewModel BuildDanteDeviceViewModel() => new TestReceiver();
        }

        [Fact]
        public void AHandledReceiverIsListedWithItsConnectionStatusOnItsFunction()
        {
            lock (typeof(TheAssigner))
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            var handler = new TestReceiverHandler();
            var status = new ServerFunction(new FunctionId("RenveliaWirelessStagebox.Device.ConnectionStatus", AssignerRegularity.PerRemoteIODevice, 61, 0), LedValueEventArgs.Off);

            Assert.True(handler.HandleClassificationAtIndex(new Classification("ReceiverDeviceViewModelTests.Receiver"), 60));
            var device = Assert.IsType<TestReceiver>(Assert.Single(DanteDevicesRegistryViewModel.Instance.GetDeviceViewModelsCopy(), listed => listed.Index == 60));
            status.SendToDisplays(LedValueEventArgs.On);

            Assert.True(device.ConnectionStatus.BoolLedState);
            handler.ClearDeviceAtIndex(60);
            Assert.DoesNotContain(DanteDevicesRegistryViewModel.Instance.GetDeviceViewModelsCopy(), listed => listed.Index == 60);
        }
    }
}
