/*
 * Watches fan speed sensors on the SuperIO chip and raises low-speed notifications. The
 * constructor builds low-value levels and two notifiers and hands both to the base class through
 * SetNotification. Each notifier averages a frame of readings and then drops repeats, one within
 * 180 seconds and the other within 60. Only the status-message notifier's events are forwarded,
 * re-sent with this reader as sender through m_messageEventHandler.
 */
using PRIRORA.NetworkTypes;
using OpenHardwareMonitor.Hardware;
using System;
using System.Collections.Generic;

namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
    public class FanspeedSensorReader : SensorReader
    {
        protected NotificationStrings m_fanspeedMessages;

        public EventHandler<MsgEventArgs> m_messageEventHandler;

        public FanspeedSensorReader(string name, float warningThreshold = 300f, float errorThreshold = 1f) :
            base(HardwareType.SuperIO, SensorType.Fan, name)
        {
            m_description = "Fanspeed";
            m_fanspeedMessages = new NotificationStrings
            {
                { NotificationSeverity.Normal, m_name + " Fanspeed is normal" },
                { NotificationSeverity.Warning, m_name + " Fanspeed is low" },
                { NotificationSeverity.Error, m_name + " Fan has stopped" }
            };
            // With the defaults, a frame mean of 250 gives Warning (below 300) and 0.5 gives Error
            // (below 1); both bounds are strict.
            var levels = new LowValueNotificationLevels(warningThreshold, errorThreshold);
            var statusMessageNotifier = new StatusMessageNotifier( new List<NotificationFilter>() {
                new FrameNotificationFilter(FrameOperation.Mean),
                new QuietingNotificationFilter(180)
                    },
                    m_fanspeedMessages);

            statusMessageNotifier.m_messageEventHandler += OnStatusMessageNotification;

            var bsodHardwareNotifier = new LogHardwareHealthNotifier(new List<NotificationFilter>() {
                    new FrameNotificationFilter(FrameOperation.Mean),
                    new QuietingNotificationFilter(60) },
                    m_fanspeedMessages);

            var notifiers = new List<HardwareHealthNotifier>() { statusMessageNotifier, bsodHardwareNotifier };
            SetNotification(levels, notifiers);
        }

        private void OnStatusMessageNotification(object sender, MsgEventArgs e)
        {
            m_messageEventHandler?.Invoke(this, e);
        }
    }
}
