/*
 * Threshold rule used to give a value a severity, either outright or from a current state and a
 * hysteresis factor.
 */
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public abstract class NotificationLevels
    {
        public abstract NotificationSeverity Severity(float value);

        public abstract NotificationSeverity SeverityHysteresis(float value, NotificationSeverity state, float hysteresisFactor);
    }
}
