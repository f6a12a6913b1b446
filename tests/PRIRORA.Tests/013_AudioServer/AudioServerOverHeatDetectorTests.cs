using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Tests.TempestDanteIODevice;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The server's bootstrap export `DanteDeviceOverHeatDetector`: a device's temperature sensor that
    /// reaches its overheat threshold puts one warning on the status bar for the device.
    /// </summary>
    public class AudioServerOverHeatDetectorTests
    {
        private static List<MsgEventArgs> StatusBarQueue()
        {
            var queue = (Queue<MsgEventArgs>)typeof(StatusBar).GetField("messageQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(StatusBar.Instance);
            lock (queue) return queue.ToList();
        }

        [Fact]
        public void An_overheating_sensor_puts_one_warning_for_its_device_on_the_status_bar()
        {
            // The status bar keeps its queue only until its first resend (another test may have made one).
            FieldInfo queueMessages = typeof(StatusBar).GetField("queueMessages", BindingFlags.NonPublic | BindingFlags.Instance);
            object wasQueueing = queueMessages.GetValue(StatusBar.Instance);
            queueMessages.SetValue(StatusBar.Instance, true);
            try
            {
                Overheat();
            }
            finally
            {
                queueMessages.SetValue(StatusBar.Instance, wasQueueing);
            }
        }

        private static void Overheat()
        {
            Activator.CreateInstance(typeof(DanteDeviceOverHeatDetector), true);
            var device = new TestUnitDriver(DanteDevicesHost.Instance, 11);
            var slot = new Slot(new SubHost(new Host(new HostID(0x3C), "Hot"), 1, "Audio"), 2, "Card");
            var sensor = new TemperatureSensorDriver(slot, 1);
            sensor.BuildParameters(null);
            TemperatureSensorMonitor.Instance.RegisterTemperatureSensorDriver(sensor, device);
            string warning = device.Name + " is overheating.";
            int before = StatusBarQueue().Count(m => m.Message == warning);

            sensor.ValueInCelciusParameter.ProcessNativeValue(80);
            int afterFirst = StatusBarQueue().Count(m => m.Message == warning && m is WarningMsgEventArgs);
            // A further report while the sensor is still hot adds no warning.
            sensor.ValueInCelciusParameter.ProcessNativeValue(81);

            Assert.True(afterFirst > before);
            Assert.Equal(afterFirst, StatusBarQueue().Count(m => m.Message == warning));
        }
    }
}
