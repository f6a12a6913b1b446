/*
 * Message text for each severity, looked up by both notifiers when they report.
 */
using System.Collections.Generic;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class NotificationStrings : Dictionary<NotificationSeverity, string>
    {
    }
}
