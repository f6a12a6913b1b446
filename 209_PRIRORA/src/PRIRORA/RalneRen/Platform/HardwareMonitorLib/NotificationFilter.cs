/*
 * Filters that each notifier chains to turn raw sensor readings into the readings that should
 * produce notifications. Every filter takes a reading plus a frame-end flag and returns either a
 * reading to pass on or null to stop it; a null input always yields null. The frame filter
 * collapses a frame into one value, and the hysteresis and sustained filters recompute severity
 * from state kept across calls. The quieting filter drops repeats of an unchanged severity. State
 * is held per instance, so an instance shared between notifiers would share that state.
 */
using System.Collections.Generic;
using System.Linq;
using OpenHardwareMonitor.Hardware;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
    public abstract class NotificationFilter
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(NotificationFilter));

        public abstract SensorReading InputValue(bool frameEnd, SensorReading sensorReading);
    }

    public class FrameNotificationFilter : NotificationFilter
    {
        private readonly FrameOperation m_operation;

        private readonly List<SensorReading> m_frameSensorReadings = new List<SensorReading>();
        private readonly object m_syncObj = new object();

        public FrameNotificationFilter(FrameOperation operation)
        {
            m_operation = operation;
        }

        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading)
        {
            // A null reading returns before it is buffered, even with frameEnd set, so the frame
            // stays open until a later non-null reading ends it.
            if (sensorReading == null)
            {
                return null;
            }
            lock (m_syncObj)
            {
                m_frameSensorReadings.Add(sensorReading);

                // Readings before the frame end are only buffered, so filters further down the
                // chain see one reading per frame.
                if (!frameEnd)
                {
                    return null;
                }

                // check invariant: SensorType and NotificationLevel should be consistent.
                SensorType sensorType = m_frameSensorReadings.First().SensorType;
                // A frame mixing sensor types or levels is discarded and its readings are cleared,
                // so the next frame starts empty.
                if (m_frameSensorReadings.Any(_ => _.SensorType != sensorType))
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid frame: inconsistent SensorTypes");
                    m_frameSensorReadings.Clear();
                    return null;
                }
                NotificationLevels notificationLevels = m_frameSensorReadings.First().NotificationLevels;
                if (m_frameSensorReadings.Any(_ => _.NotificationLevels != notificationLevels))
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid frame: inconsistent NotificationLevels");
                    m_frameSensorReadings.Clear();
                    return null;
                }

                float filteredValue;
                switch (m_operation)
                {
                    case FrameOperation.Min:
                        filteredValue = m_frameSensorReadings.Min(_ => _.Value);
                        break;

                    case FrameOperation.Max:
                        filteredValue = m_frameSensorReadings.Max(_ => _.Value);
                        break;

                    case FrameOperation.Mean:
                        // Example: 2000, 2200 and 2400 give a mean of 2200.
                        filteredValue = m_frameSensorReadings.Sum(_ => _.Value) / m_frameSensorReadings.Count;
                        break;

                    default:
                        throw new System.InvalidOperationException(string.Format("The FrameOperation {0} is not supported", m_operation));
                }
                // clear frame
                m_frameSensorReadings.Clear();
                // re-evaluate severity
                var filteredSeverity = notificationLevels.Severity(filteredValue);

                return new SensorReading(sensorType, notificationLevels, filteredValue, filteredSeverity);
            }
        }
    }

    public class HysteresisNotificationFilter : NotificationFilter
    {
        /// <summary>
        /// Starts at the enum's default value and is updated on every call, so each result depends
        /// on all earlier inputs.
        /// </summary>
        private NotificationSeverity m_severityState;
        private float m_hysteresisFactor;

        public HysteresisNotificationFilter(float hysteresisFactor = 0.2f)
        {
            m_hysteresisFactor = hysteresisFactor;
        }

        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading)
        {
            if (sensorReading == null)
            {
                return null;
            }
            var sensorType = sensorReading.SensorType;
            var notificationLevels = sensorReading.NotificationLevels;
            var value = sensorReading.Value;
            m_severityState = notificationLevels.SeverityHysteresis(value, m_severityState, m_hysteresisFactor);
            return new SensorReading(sensorType, notificationLevels, value, m_severityState);
        }
    }

    public class SustainedSeverityNotificationFilter : NotificationFilter
    {
        /// <summary>
        /// Grows until the window duration has elapsed since the first reading. After that, each
        /// call enqueues one entry and dequeues one, so the window keeps that fixed count and its
        /// start time is never reset.
        /// </summary>
        private Queue<NotificationSeverity> m_severityWindow = new Queue<NotificationSeverity>();
        private float m_percentageMinimum;
        private System.TimeSpan m_windowDuration;
        private System.DateTime? m_windowStartTime;

        public SustainedSeverityNotificationFilter(System.TimeSpan windowDuration, float percentageMinimum)
        {
            m_percentageMinimum = percentageMinimum;
            m_windowDuration = windowDuration;
        }

        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading)
        {
            if (sensorReading == null)
            {
                return null;
            }
            var sensorType = sensorReading.SensorType;
            var notificationLevels = sensorReading.NotificationLevels;
            var value = sensorReading.Value;
            var severity = notificationLevels.Severity(value);
            var now = System.DateTime.Now;
            m_severityWindow.Enqueue(severity);
            if (m_windowStartTime == null)
            {
                m_windowStartTime = now;
            }
            // Until the first window has elapsed, the reading is passed on as Normal whatever its
            // value.
            if (now > m_windowStartTime + m_windowDuration)
            {
                m_severityWindow.Dequeue();
            }
            else
            {
                return new SensorReading(sensorType, notificationLevels, value, NotificationSeverity.Normal);
            }
            NotificationSeverity filteredSeverity = NotificationSeverity.Normal;
            // Enum.GetValues yields values in ascending order, so assuming they rise from Normal
            // to Error, the highest severity reached by at least m_percentageMinimum percent of
            // the window wins. Example: 10 entries with 3 Error, 2 Warning and 5 Normal at a
            // minimum of 40 give Warning, since 50 percent are Warning or higher but only 30
            // percent are Error.
            foreach (NotificationSeverity currentSeverity in System.Enum.GetValues(typeof(NotificationSeverity)))
            {
                var sustainedPercentage = (float) m_severityWindow.Where(s => s >= currentSeverity).Count() / (float) m_severityWindow.Count * 100f;
                if (sustainedPercentage >= m_percentageMinimum)
                {
                    filteredSeverity = currentSeverity;
                }
            }
            return new SensorReading(sensorType, notificationLevels, value, filteredSeverity);
        }
    }

    public class QuietingNotificationFilter : NotificationFilter
    {
        private readonly int m_intervalMilliseconds;
        /// <summary>
        /// Both fields start at their defaults, so a first reading whose severity equals the
        /// default value is treated as a repeat.
        /// </summary>
        private NotificationSeverity m_lastNotificationSeverity;
        private int m_lastNotificationTimeTicks;

        public QuietingNotificationFilter(int intervalNumSeconds = 180)
        {
            // Seconds are stored as milliseconds so they can be compared with differences of
            // Environment.TickCount.
            m_intervalMilliseconds = intervalNumSeconds * 1000;
        }

        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading)
        {
            if (sensorReading == null)
            {
                return null;
            }
            var time = System.Environment.TickCount;
            // A changed severity always passes and restarts the interval, while an unchanged one
            // passes only if the interval has elapsed and it is above Normal. Example with 180
            // seconds: Warning at 0 passes, Warning at 60 is dropped and Warning at 200 passes;
            // repeated Normal readings are always dropped.
            if (sensorReading.Severity == m_lastNotificationSeverity)
            {
                if (time - m_lastNotificationTimeTicks < m_intervalMilliseconds || sensorReading.Severity <= NotificationSeverity.Normal)
                {
                    return null;
                }
            }
            m_lastNotificationTimeTicks = time;
            m_lastNotificationSeverity = sensorReading.Severity;
            return sensorReading;
        }
    }
}
