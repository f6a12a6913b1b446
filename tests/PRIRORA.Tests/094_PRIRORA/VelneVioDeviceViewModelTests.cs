using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.VelneVio.ViewModels;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.VelneVio.ViewModels
{
    /// <summary>
    /// The three network audio interfaces, as the remote IO device monitor hands one to its classification
    /// handler: the device of that type is listed and its connection status LED assigned to the devices'
    /// function at its regular (its index plus one).
    /// </summary>
    [Collection("Console")]
    public class VelneVioDeviceViewModelTests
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

        [Theory]
        [InlineData("ANI22", typeof(ANI22_ClassificationHandler), typeof(ANI22_ViewModel), 70)]
        [InlineData("ANI4IN", typeof(ANI4IN_ClassificationHandler), typeof(ANI4IN_ViewModel), 71)]
        [InlineData("ANI4OUT", typeof(ANI4OUT_ClassificationHandler), typeof(ANI4OUT_ViewModel), 72)]
        public void AHandledDeviceIsListedWithItsConnectionStatusOnItsFunction(string classification, Type handlerType, Type viewModelType, int index)
        {
            lock (typeof(TheAssigner))
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            var handler = (DanteDeviceClassificationsHandler)Activator.CreateInstance(handlerType);
            var status = new ServerFunction(new FunctionId("VelneVio.Device.ConnectionStatus", AssignerRegularity.PerRemoteIODevice, index + 1, 0), LedValueEventArgs.Off);

            Assert.True(handler.HandleClassificationAtIndex(new Classification(classification), index));
            var device = Assert.Single(DanteDevicesRegistryViewModel.Instance.GetDeviceViewModelsCopy(), listed => listed.Index == index);
            Assert.IsType(viewModelType, device);
            status.SendToDisplays(LedValueEventArgs.On);

            Assert.True(((VelneVio_ViewModel)device).ConnectionStatus.BoolLedState);
            handler.ClearDeviceAtIndex(index);
            Assert.DoesNotContain(DanteDevicesRegistryViewModel.Instance.GetDeviceViewModelsCopy(), listed => listed.Index == index);
        }
    }
}
