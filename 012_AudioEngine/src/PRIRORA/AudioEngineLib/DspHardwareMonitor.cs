/*
 * Turns CPU temperature readings from one DSP connection into severity notifications. The
 * constructor builds Normal, Warning and Error texts that carry the DSP's display name. It then
 * builds two notifiers with the same mean-over-frame and 0.2 hysteresis filters but different
 * quieting values, 180 and 60. One forwards messages to the status bar; the other is a log
 * notifier. Last, it creates a DspHardwareMonitorMessageHandler for the connection and subscribes
 * to its temperature event. Each incoming set of readings is graded with one shared levels object,
 * and every reading goes to both notifiers.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.HardwareMonitorLib;
using PRIRORA.StatusBarLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.AudioEngineLib
{
	public class DspHardwareMonitor
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DspHardwareMonitor");

        private List<HardwareHealthNotifier> mCpuStatusNotifiers;
        /// <summary>
        /// This one object grades every reading, and it is attached to each SensorReading sent to
        /// the notifiers.
        /// </summary>
        private NotificationLevels mSystemStatusLevels = new LowValueNotificationLevels(20f, 10f);
        
        public DspHardwareMonitor(Connection connection)
        {
            string dspName = connection.DisplayName;
            NotificationStrings dashNotificationStrings = new NotificationStrings()
            {
                {NotificationSeverity.Normal, dspName + " temperature is normal"},
                {NotificationSeverity.Warning, dspName + " temperature is high"},
                {NotificationSeverity.Error, dspName + " temperature is very high"}
            };
            StatusMessageNotifier statusMsg = new StatusMessageNotifier(
                new List<NotificationFilter> {
                    new FrameNotificationFilter(FrameOperation.Mean),
                    new HysteresisNotificationFilter(0.2f),
                    new QuietingNotificationFilter(180),
                }, dashNotificationStrings);
            // Status-notifier messages reach the status bar only through this subscription.
            statusMsg.m_messageEventHandler += OnStatusMessage;

            LogHardwareHealthNotifier logMessage = new LogHardwareHealthNotifier(
                new List<NotificationFilter> {
                    new FrameNotificationFilter(FrameOperation.Mean),
                    new HysteresisNotificationFilter(0.2f),
                    new QuietingNotificationFilter(60),
                }, dashNotificationStrings);
            
            // Both notifiers receive the same text table.
            mCpuStatusNotifiers = new List<HardwareHealthNotifier> { statusMsg, logMessage };

            DspHardwareMonitorMessageHandler dspHardwareMonitorMsgHandler = new DspHardwareMonitorMessageHandler(connection);
            dspHardwareMonitorMsgHandler.DspCpuTempsRecvd += OnDspCpuTempsRecvd;
        }

        private void OnStatusMessage(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        private void OnDspCpuTempsRecvd(object sender, EventArgs e)
        {
            // The event is declared with IntFloatDictionaryValueEventArgs, but this handler
            // accepts any EventArgs. Another type, or null, is logged as an error and dropped.
            if (!(e is IntFloatDictionaryValueEventArgs floatDictArgs))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "OnDspCpuTempsRecvd: Parameter cast is null");
                return;
            }             
            // Counts readings so that the first argument to Update is true only for the last
            // dictionary entry. With 3 sensors, each notifier gets false, false, true.
            int index = 0;
            foreach (KeyValuePair<int, float> temp in floatDictArgs.IntFloatDictionaryValue)
            {
                foreach (HardwareHealthNotifier CpuStatusNotifier in mCpuStatusNotifiers)
                {
                    // Worked out again for each notifier, but it gives the same severity for the
                    // same value.
                    NotificationSeverity status = mSystemStatusLevels.Severity(temp.Value);
                    SensorReading info = new SensorReading(OpenHardwareMonitor.Hardware.SensorType.Temperature, mSystemStatusLevels, temp.Value, status);
                    CpuStatusNotifier.Update(index == floatDictArgs.IntFloatDictionaryValue.Count-1, info);
                }
                index++;
            }            
        }        
    }
}
