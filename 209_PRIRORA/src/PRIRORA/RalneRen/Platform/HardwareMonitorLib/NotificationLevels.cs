/*
 * Maps a sensor value to a severity, for readings that are bad either when high or when low.
 * Severity compares the value against the two thresholds with strict bounds. SeverityHysteresis
 * starts from the previous severity and moves only once the value crosses a threshold by a margin
 * of hysteresisFactor times the gap between the thresholds, so a value hovering near a threshold
 * doesn't flip the result on every reading. A state outside the three handled severities is
 * returned unchanged.
 */
namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
    public abstract class NotificationLevels
    {
        public abstract NotificationSeverity Severity(float value);

        public abstract NotificationSeverity SeverityHysteresis(
            float value, NotificationSeverity state, float hysteresisFactor);
    }

    public class HighValueNotificationLevels : NotificationLevels
    {
        private readonly float m_warningThreshold;
        private readonly float m_errorThreshold;

        public HighValueNotificationLevels(float warningThreshold, float errorThreshold)
        {
            m_warningThreshold = warningThreshold;
            m_errorThreshold = errorThreshold;
        }

        public override NotificationSeverity Severity(float value)
        {
            // The comparisons are strict: with 93 and 96, a value of 96 is Warning and 96.5 is
            // Error.
            if (value > m_errorThreshold)
            {
                return NotificationSeverity.Error;
            }
            else if (value > m_warningThreshold)
            {
                return NotificationSeverity.Warning;
            }
            return NotificationSeverity.Normal;
        }

        public override NotificationSeverity SeverityHysteresis(float value, NotificationSeverity state, float hysteresisFactor)
        {
            var ret = state;

            // Example with 93, 96 and factor 0.2: the spacing is 0.6, so Normal becomes Warning
            // above 93.6 and Error above 96.6, while Error falls to Warning below 95.4 and to
            // Normal below 92.4.
            float hysteresisSpacing = (m_errorThreshold - m_warningThreshold) * hysteresisFactor;
            switch (state)
            {
                // The two checks are separate ifs, so a large drop goes from Error straight to
                // Normal, and the Normal case can likewise jump straight to Error.
                case NotificationSeverity.Error:
                    if (value < m_errorThreshold - hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Warning;
                    }
                    if (value < m_warningThreshold - hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Normal;
                    }
                    break;

                case NotificationSeverity.Warning:
                    if (value > m_errorThreshold + hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Error;
                    }
                    else if (value < m_warningThreshold - hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Normal;
                    }
                    break;

                case NotificationSeverity.Normal:
                    if (value > m_warningThreshold + hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Warning;
                    }
                    if (value > m_errorThreshold + hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Error;
                    }
                    break;
            }
            return ret;
        }
    }

    public class LowValueNotificationLevels : NotificationLevels
    {
        private readonly float m_warningThreshold;
        private readonly float m_errorThreshold;

        public LowValueNotificationLevels(float warningThreshold, float errorThreshold)
        {
            m_warningThreshold = warningThreshold;
            m_errorThreshold = errorThreshold;
        }

        public override NotificationSeverity Severity(float value)
        {
            // The comparisons are strict: with 3.1 and 2.9, a value of 2.9 is Warning and exactly
            // 3.1 is Normal.
            if (value < m_errorThreshold)
            {
                return NotificationSeverity.Error;
            }
            else if (value < m_warningThreshold)
            {
                return NotificationSeverity.Warning;
            }
            return NotificationSeverity.Normal;
        }

        public override NotificationSeverity SeverityHysteresis(float value, NotificationSeverity state, float hysteresisFactor)
        {
            var ret = state;

            // Example with 3.1, 2.9 and factor 0.2: the spacing is 0.04, so Normal becomes Warning
            // below 3.06 and Error below 2.86, while Error rises to Warning above 2.94 and to
            // Normal above 3.14.
            float hysteresisSpacing = (m_warningThreshold - m_errorThreshold) * hysteresisFactor;
            switch (state)
            {
                case NotificationSeverity.Error:
                    if (value > m_errorThreshold + hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Warning;
                    }
                    if (value > m_warningThreshold + hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Normal;
                    }
                    break;

                case NotificationSeverity.Warning:
                    // From Warning, reaching Error needs a value below the error threshold minus
                    // the spacing, and returning to Normal needs one above the warning threshold
                    // plus the spacing; values in between stay Warning.
                    if (value < m_errorThreshold - hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Error;
                    }
                    else if (value > m_warningThreshold + hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Normal;
                    }
                    break;

                case NotificationSeverity.Normal:
                    if (value < m_warningThreshold - hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Warning;
                    }
                    if (value < m_errorThreshold - hysteresisSpacing)
                    {
                        ret = NotificationSeverity.Error;
                    }
                    break;
            }
            return ret;
        }
    }
}
