/*
 * Maps a value to a severity where lower is worse, mirroring the high-value levels. Severity uses
 * fixed thresholds. SeverityHysteresis keeps the current state unless the value passes a threshold
 * by a band, the threshold gap times a factor.
 */
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class LowValueNotificationLevels : NotificationLevels
    {
        private readonly float warningThreshold;
        private readonly float errorThreshold;

        public LowValueNotificationLevels(float warningThreshold, float errorThreshold)
        {
            this.warningThreshold = warningThreshold;
            this.errorThreshold = errorThreshold;
        }

        public override NotificationSeverity Severity(float value)
        {
            // Comparisons are strict. With 300 and 100, a value of 99 is Error, 299 is Warning and
            // exactly 300 is Normal.
            if (value < this.errorThreshold)
            {
                return NotificationSeverity.Error;
            }
            else if (value < this.warningThreshold)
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
            // With 300 and 100 and a factor of 0.2, the band is 40.
            float hysteresis = (this.warningThreshold - this.errorThreshold) * hysteresisFactor;
            switch (state)
            {
                case NotificationSeverity.Error:
                    // From Error, a value over 140 moves to Warning. Because the second check also
                    // runs, a value over 340 moves straight to Normal.
                    if (value > (this.errorThreshold + hysteresis))
                    {
                        severity = NotificationSeverity.Warning;
                    }
                    if (value > (this.warningThreshold + hysteresis))
                    {
                        severity = NotificationSeverity.Normal;
                    }
                    break;
                case NotificationSeverity.Warning:
                    // From Warning, a value under 60 moves to Error and a value over 340 moves to
                    // Normal; anything between keeps Warning.
                    if (value < (this.errorThreshold - hysteresis))
                    {
                        severity = NotificationSeverity.Error;
                    }
                    else if (value > (this.warningThreshold + hysteresis))
                    {
                        severity = NotificationSeverity.Normal;
                    }
                    break;
                case NotificationSeverity.Normal:
                    // From Normal, a value under 260 moves to Warning, and a value under 60 moves
                    // straight to Error. A state outside the three is returned unchanged.
                    if (value < (this.warningThreshold - hysteresis))
                    {
                        severity = NotificationSeverity.Warning;
                    }
                    if (value < (this.errorThreshold - hysteresis))
                    {
                        severity = NotificationSeverity.Error;
                    }
                    break;
            }

            return severity;
        }
    }
    
}
