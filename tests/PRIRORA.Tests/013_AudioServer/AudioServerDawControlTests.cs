using System.Reflection;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The "DAW Control" step's port DAW assignment (scrambled ToolbarSet, the DAW control
    /// configuration block StubScope's per-port function): a port's value names a DAW only within
    /// the DAWs' range; the "no DAW" value below it, or a value past the last DAW, names none, and
    /// the block then gives the port no DAW type.
    /// </summary>
    public class AudioServerDawControlTests
    {
        static AudioServerDawControlTests()
        {
            // The DAWs' range is read from the ranges file in the config folder, which needs a platform.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void APortsValueNamesADawOnlyWithinTheDaws()
        {
            var type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.ToolbarSet");
            var isDaw = type.GetMethod("UnregisterGroup", BindingFlags.Static | BindingFlags.Public);
            int first = AssignerRegularity.PerControlledDaw.Min(), last = AssignerRegularity.PerControlledDaw.Max();

            Assert.False((bool)isDaw.Invoke(null, new object[] { first - 1 }));
            Assert.True((bool)isDaw.Invoke(null, new object[] { first }));
            Assert.True((bool)isDaw.Invoke(null, new object[] { last }));
            Assert.False((bool)isDaw.Invoke(null, new object[] { last + 1 }));
        }
    }
}
