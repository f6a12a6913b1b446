using System;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.PriroraRugOsc.Core;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The Spacemap touch monitor (013's ToolboxProvider): a touch message from the Spacemap turns its
    /// touch on or off (on above the middle of the OSC switch range) and tells its listeners each time.
    /// </summary>
    public class AudioServerSpacemapTouchMonitorTests
    {
        [Fact]
        public void A_touch_message_sets_the_touch_and_tells_the_listeners()
        {
            Type type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.ToolboxProvider");
            var monitor = (ISendsAndReceivesOscMessages)Activator.CreateInstance(type, SpacemapOscProtocol.XyTouchParameterId);
            int told = 0;
            type.GetEvent("currentNames").AddEventHandler(monitor, new EventHandler((s, e) => told++));

            monitor.HandleOscMessage(new OscMessage("/spacemap/1/xy/touch", 100.0));
            Assert.True((bool)type.GetProperty("CurrentBoolValue").GetValue(monitor));

            monitor.HandleOscMessage(new OscMessage("/spacemap/1/xy/touch", 0.0));
            Assert.False((bool)type.GetProperty("CurrentBoolValue").GetValue(monitor));
            Assert.Equal(2, told);
        }
    }
}
