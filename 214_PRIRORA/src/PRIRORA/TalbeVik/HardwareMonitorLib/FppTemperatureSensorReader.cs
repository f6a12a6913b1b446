/*
 * Watches CPU temperature and alerts on high values, wired the same way as the fan reader but with
 * a hysteresis filter in both chains. The status chain forwards its messages through
 * m_messageEventHandler with this reader as sender. The log chain writes every severity change and
 * repeats a non-normal state every 60 seconds. Because hysteresis runs after frame averaging, a
 * mean hovering near a threshold does not flip the reported state back and forth.
 */
using System;
using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class FppTemperatureSensorReader : SensorReader
    {
        protected NotificationStrings m_cpuTempMessages;
        public FppTemperatureSensorReader(float warningThreshold, float errorThreshold)
            :base(HardwareType.CPU, SensorType.Temperature, null)
        {
            m_description = "FPP CPU Temperature";
            this.m_cpuTempMessages = new NotificationStrings{
                { NotificationSeverity.Normal, "FPP temperature is normal" },
                { NotificationSeverity.Warning, "FPP temperature is high" },
                { NotificationSeverity.Error, "FPP temperature is very high" }
            };

            // With 85 and 93 and the default 0.2 factor, the band is 1.6. Rising from Normal needs
            // a value over 86.6 for Warning and over 94.6 for Error. Falling from Error needs a
            // value under 91.4 for Warning and under 83.4 for Normal.
            var levels = new HighValueNotificationLevels(warningThreshold, errorThreshold);
            var promptly = new StatusMessageNotifier(new List<NotificationFilter>
                {
                    new FrameNotificationFilter(FrameOperation.Mean),
                    new HysteresisNotificationFilter(),
                    new QuietingNotificationFilter()
                },
                this.m_cpuTempMessages);
            // Routing through ClearComponent makes listeners see this reader, not the notifier, as
            // the sender.
            promptly.m_messageEventHandler += (s, e) => ClearComponent(s, e);
            var logger = new LogHardwareHealthNotifier(new List<NotificationFilter>
                {
                    new FrameNotificationFilter(FrameOperation.Mean),
                    new HysteresisNotificationFilter(),
                    new QuietingNotificationFilter(60)
                },
                this.m_cpuTempMessages);
            var notifiers = new List<HardwareHealthNotifier> { promptly,logger };
            SetNotification(levels, notifiers);
        }
        public EventHandler<MsgEventArgs> m_messageEventHandler;
        private void ClearComponent(object sender, MsgEventArgs e)
        {
            var handler = m_messageEventHandler;
            if (handler != null) handler(this, e);
        }
    }
}
