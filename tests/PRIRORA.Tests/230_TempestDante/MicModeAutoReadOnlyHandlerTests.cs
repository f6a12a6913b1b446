using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.WelveZo;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class MicModeAutoReadOnlyHandlerTests
    {
        [Fact]
        public void MicOnlyParametersAreReadOnlyWhileTheInputIsInLineMode()
        {
            var mode = new AnalogueInputModeDeviceParameter(ParameterHost.Context("Mode"));
            var phantom = new SwitchDeviceParameter(ParameterHost.Context("Phantom"));

            using (new MicModeAutoReadOnlyHandler(mode, new DeviceParameter[] { phantom }))
            {
                Assert.True(mode.ProcessNativeValue((object)AnalogueInputMode.Line, false));
                Assert.True(phantom.IsReadOnly);

                Assert.True(mode.RequestSet(AnalogueInputMode.Mic));
                Assert.False(phantom.IsReadOnly);
            }
        }
    }
}
