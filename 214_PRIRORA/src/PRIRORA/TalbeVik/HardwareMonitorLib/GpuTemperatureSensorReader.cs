/*
 * Watches GpuAti temperature on a log-only chain; there is no status chain, so this reader never
 * raises an event itself. Each frame is reduced to its highest sample and passed through
 * hysteresis. The frame is then quieted to a 60-second repeat for unchanged non-normal states.
 * Taking the maximum means one hot sample in a frame is enough to raise the level.
 */
using System;
using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class GpuTemperatureSensorReader : SensorReader
    {
        protected NotificationStrings m_cpuTempMessages;
        public GpuTemperatureSensorReader(float warningThreshold, float errorThreshold)
            :base(HardwareType.GpuAti, SensorType.Temperature, null)
        {
            this.m_description = "GPU Temperature";
            this.m_cpuTempMessages = new NotificationStrings{
                { NotificationSeverity.Normal, "GPU temperature is normal" },
                { NotificationSeverity.Warning, "GPU temperature is high" },
                { NotificationSeverity.Error, "GPU temperature is very high" }
            };

            // With 90 and 120 and a 0.2 factor, the band is 6. Rising from Normal needs a value
            // over 96 for Warning and over 126 for Error. Falling from Error needs a value under
            // 114 for Warning and under 84 for Normal.
            var levels = new HighValueNotificationLevels(warningThreshold, errorThreshold);
            // Max frame example: samples 70, 95 and 80 produce a frame value of 95.
            var logger = new LogHardwareHealthNotifier(new List<NotificationFilter>
                {
                    new FrameNotificationFilter(FrameOperation.Max),
                    new HysteresisNotificationFilter(),
                    new QuietingNotificationFilter(60)
                },
                this.m_cpuTempMessages);
            var notifiers = new List<HardwareHealthNotifier> { logger };

            this.SetNotification(levels, notifiers);
        }

        public EventHandler<MsgEventArgs> m_messageEventHandler;

        private void ClearComponent(object sender, MsgEventArgs e)
        {
            var handler = m_messageEventHandler;
            if (handler != null) handler(this, e);
        }
    }
}
