/*
 * Turns a reading that survives its filter chain into a status message and raises it through
 * m_messageEventHandler. The severity selects the message class (plain, warning or error) and the
 * configured text. Every message uses the long duration.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class StatusMessageNotifier : HardwareHealthNotifier
    {
        private readonly NotificationStrings messages;

        public EventHandler<MsgEventArgs> m_messageEventHandler;

        public StatusMessageNotifier(List<NotificationFilter> filters, NotificationStrings messages)
            : base(filters)
        {
            this.messages = messages;
        }

        private void writeStatus(MsgEventArgs e)
        {
            var handler = m_messageEventHandler;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Any severity other than the three listed raises nothing. The messages indexer throws if
        /// a listed severity has no text.
        /// </summary>
        protected override void Notify(SensorReading sensorReading)
        {
            NotificationSeverity severity = sensorReading.Severity;
            switch (severity)
            {
                case NotificationSeverity.Normal:
                    writeStatus(new MsgEventArgs(this.messages[severity], StatusMessageDuration.Long));
                    break;
                case NotificationSeverity.Warning:
                    writeStatus(new WarningMsgEventArgs(this.messages[severity], StatusMessageDuration.Long));
                    break;
                case NotificationSeverity.Error:
                    writeStatus(new ErrorMsgEventArgs(this.messages[severity], StatusMessageDuration.Long));
                    break;
                default:
                    break;
            }
        }
    }
}
