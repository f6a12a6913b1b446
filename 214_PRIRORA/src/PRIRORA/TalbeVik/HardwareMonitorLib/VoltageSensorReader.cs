using System;
using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    #region VoltageSensor Class, via OHM
    // speaks to Voltage HW notifier - first in special class
    public class VoltageSensorReader : SensorReader
    {
        // protected to alllow subclasses to fiddle with states/messages
        protected NotificationStrings m_voltageMessages;
        /// <summary>
        /// Public multicast handler; OnStatusMessage forwards status notifier messages to it with
        /// this reader as sender.
        /// </summary>
        public EventHandler<MsgEventArgs> m_messageEventHandler;

        /// <summary>
        /// Fixed to SuperIO voltage sensors; the two thresholds set when a value counts as low for
        /// warning and for error.
        /// </summary>
        public VoltageSensorReader(string name, float warningThreshold, float errorThreshold) :
            base(HardwareType.SuperIO, SensorType.Voltage, name)
        {
            m_description = "Voltage";
            // The 3 messages used
            m_voltageMessages = new NotificationStrings
                                      {
                                          {NotificationSeverity.Normal, m_name + " voltage is good"},
                                          {NotificationSeverity.Warning, m_name + " voltage is low"},
                                          {NotificationSeverity.Error, m_name + " voltage is low"}
                                      };

            // NOTIFICATION THRESHOLD SET-UP: These are both SOFTWARE and HARDWARE notifications
            LowValueNotificationLevels voltageNotifications = new LowValueNotificationLevels(warningThreshold, errorThreshold);
            
            // SENDS GUI MESSAGE
            StatusMessageNotifier statusMessageNotifier = new StatusMessageNotifier(
                new List<NotificationFilter> {
                    new FrameNotificationFilter(FrameOperation.Mean),
                    new HysteresisNotificationFilter(.2f),
                    new QuietingNotificationFilter(180)},
                    m_voltageMessages);
            // Subscribes before any Update, so no status message is lost; only the log notifier
            // gets no handler here.
            statusMessageNotifier.m_messageEventHandler += OnStatusMessage;


            #region Log notifier
            // NOW for the Log notification - run a second notifier instance
            // onto this hardware watcher instance
            //// Whether log events are produces or not is controlled by QuietingNotificationFilter
            LogHardwareHealthNotifier logHardwareHealthNotifier = new LogHardwareHealthNotifier(
                new List<NotificationFilter> {
                    new FrameNotificationFilter(FrameOperation.Mean), 
                    new HysteresisNotificationFilter(.2f), 
                    new QuietingNotificationFilter(60)},
                    m_voltageMessages);
            #endregion

            // Now set up these two notification and call up the base class
            List<HardwareHealthNotifier> notifiers = new List<HardwareHealthNotifier> {
                statusMessageNotifier, logHardwareHealthNotifier
            };
            // Let base class know both the notification thresholds and notifier - base class has my sensor so it can add additional notifications
            SetNotification(voltageNotifications, notifiers);
        }


        // All these messages arrive here: GuiInterface
        private void OnStatusMessage(object sender, MsgEventArgs e)
        {
            EventHandler<MsgEventArgs> handler = m_messageEventHandler;
            // Copying to a local first keeps a handler removed on another thread from turning into
            // a null call.
            if (handler != null) handler(this, e);
        }
    }
    #endregion
}
