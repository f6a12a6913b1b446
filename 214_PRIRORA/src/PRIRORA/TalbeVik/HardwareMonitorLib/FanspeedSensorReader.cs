/*
 * Watches the SuperIO fan sensors and raises alerts when fan speed drops too low. The constructor
 * builds low-value levels and two notifier chains that share the same message text. The status
 * chain's events are re-raised through m_messageEventHandler with this reader as sender. The log
 * chain repeats an unchanged non-normal state more often. Neither chain has a hysteresis filter,
 * so the severity comes straight from each frame's mean.
 */
using System;
using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class FanspeedSensorReader : SensorReader
    {
        protected NotificationStrings m_fanspeedMessages;
        /// <summary>
        /// With the defaults, a frame mean under 1 gives Error and a mean under 300 gives Warning,
        /// so 150 RPM is Warning and exactly 300 is Normal.
        /// </summary>
        public FanspeedSensorReader(string name, float warningThreshold = 300, float errorThreshold = 1)
            :base(HardwareType.SuperIO, SensorType.Fan, name)
        {
            m_description = "Fanspeed";
            // If m_name is null, string concatenation leaves only the fixed text, such as "
            // Fanspeed is low".
            m_fanspeedMessages = new NotificationStrings{
                { NotificationSeverity.Normal, m_name + " Fanspeed is normal" },
                { NotificationSeverity.Warning, m_name + " Fanspeed is low" },
                { NotificationSeverity.Error, m_name + " Fan has stopped" }
            };

            var levels = new LowValueNotificationLevels(warningThreshold, errorThreshold);
            // Each chain gets its own filter instances because the frame and quieting filters keep
            // state between readings. This quieting filter uses its 180-second default.
            var promptly = new StatusMessageNotifier(new List<NotificationFilter>
                {
                    new FrameNotificationFilter(FrameOperation.Mean),
                    new QuietingNotificationFilter()
                },
                m_fanspeedMessages);
            promptly.m_messageEventHandler += (s, e) => ClearComponent(s, e);
            var logger = new LogHardwareHealthNotifier(new List<NotificationFilter>
                {
                    new FrameNotificationFilter(FrameOperation.Mean),
                    new QuietingNotificationFilter(60)
                },
                m_fanspeedMessages);
            var notifiers = new List<HardwareHealthNotifier> { promptly,logger };

            SetNotification(levels, notifiers);
        }

        public EventHandler<MsgEventArgs> m_messageEventHandler;

        private void ClearComponent(object sender, MsgEventArgs e)
        {
            // The delegate is copied first, so a handler removed after the null check is not
            // invoked through a null field.
            var handler = m_messageEventHandler;
            if (handler != null) handler(this, e);
        }
    }
}
