/*
 * Maps a value to a severity where higher is worse, either with fixed thresholds or with a
 * hysteresis band that depends on the current state. The band is a fraction of the gap between the
 * two thresholds. Moving up requires exceeding a threshold by the band, and moving down requires
 * falling below it by the band.
 */
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class HighValueNotificationLevels : NotificationLevels
    {
        private readonly float warningThreshold;
        private readonly float errorThreshold;

        public HighValueNotificationLevels(float warningThreshold, float errorThreshold)
        {
            this.warningThreshold = warningThreshold;
            this.errorThreshold = errorThreshold;
        }

        /// <summary>
        /// Comparisons are strict. With 85 and 93, a value of 93 is Warning, 93.1 is Error and 85
        /// is Normal.
        /// </summary>
        public override NotificationSeverity Severity(float value)
        {
            if (value > this.errorThreshold)
            {
                return NotificationSeverity.Error;
            }
            else if (value > this.warningThreshold)
            {
                return NotificationSeverity.Warning;
            }
            else
            {
                return NotificationSeverity.Normal;
            }
        }

        public override NotificationSeverity SeverityHysteresis(float value, NotificationSeverity state, float hysteresisFactor)
        {
            NotificationSeverity severity = state;
            // The band is the threshold gap times the factor; for example, (93 - 85) × 0.2 gives
            // 1.6.
            float hysteresis = (this.errorThreshold - this.warningThreshold) * hysteresisFactor;
            switch (state)
            {
                case NotificationSeverity.Error:
                    // Both checks run in sequence, so a large drop goes from Error straight to
                    // Normal.
                    if (value < (this.errorThreshold - hysteresis))
                    {
                        severity = NotificationSeverity.Warning;
                    }
                    if (value < (this.warningThreshold - hysteresis))
                    {
                        severity = NotificationSeverity.Normal;
                    }
                    break;
                case NotificationSeverity.Warning:
                    // Else-if is used here because Warning can move only one way per value.
                    if (value > this.errorThreshold + hysteresis)
                    {
                        severity = NotificationSeverity.Error;
                    }
                    else if (value < (this.warningThreshold - hysteresis))
                    {
                        severity = NotificationSeverity.Normal;
                    }
                    break;
                case NotificationSeverity.Normal:
                    // As in the Error branch, both checks run, so a big jump goes from Normal
                    // straight to Error. A state outside the three is returned unchanged.
                    if (value > (this.warningThreshold + hysteresis))
                    {
                        severity = NotificationSeverity.Warning;
                    }
                    if (value > (this.errorThreshold + hysteresis))
                    {
                        severity = NotificationSeverity.Error;
                    }
                    break;
            }

            return severity;
        }
    }
    
}
