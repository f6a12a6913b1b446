using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class LockStateHandlerTests
    {
        public enum LockedParameters
        {
            [Locker] Lock,
            [Lockable] Gain,
            Name,
        }

        [Fact]
        public void TheLockablesFollowTheLockersConfirmedValueAndTheOthersStayWritable()
        {
            var lockSwitch = new SwitchDeviceParameter(ParameterHost.Context("Lock.Switch"));
            var gain = new IntDeviceParameter(ParameterHost.Context("Lock.Gain"), new[] { 0, 1, 2 }, 0);
            var name = new IntDeviceParameter(ParameterHost.Context("Lock.Name"), new[] { 0, 1 }, 0);
            DeviceParameter Get(LockedParameters id) => id == LockedParameters.Lock ? lockSwitch : id == LockedParameters.Gain ? (DeviceParameter)gain : name;

            using (new LockStateHandler<LockedParameters>(Get))
            {
                lockSwitch.ProcessNativeValue(true, false);
                Assert.True(gain.IsReadOnly);
                Assert.False(name.IsReadOnly);

                lockSwitch.ProcessNativeValue(false, false);
                Assert.False(gain.IsReadOnly);
            }
        }
    }
}
