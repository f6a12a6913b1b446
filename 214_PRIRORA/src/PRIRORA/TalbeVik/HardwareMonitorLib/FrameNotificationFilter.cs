/*
 * Collapses the readings of one frame into a single reading. Readings build up until one arrives
 * with frameEnd set. The frame is then checked for a consistent sensor type and level set, reduced
 * by min, max or mean, and given a severity from the plain thresholds. Until then it returns null,
 * which stops the notifier chain, so later filters see at most one reading per frame.
 */
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Linq;
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class FrameNotificationFilter : NotificationFilter
    {
        /// <summary>
        /// Chosen at construction and fixed; any value other than Min, Max or Mean throws only when
        /// a frame closes.
        /// </summary>
        private readonly FrameOperation operation;
        private readonly List<SensorReading> workingSamples = new List<SensorReading>();
        private readonly object sampleLock = new object();

        public FrameNotificationFilter(FrameOperation operation)
        {
            this.operation = operation;
        }
        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading)
        {
            // A null input is not stored. If it arrives with frameEnd set, the frame stays open
            // and its samples wait for the next frame end.
            if (sensorReading == null) return null;

            // System.Timers.Timer can raise Elapsed on several pool threads at once, so the list
            // is only touched under this lock.
            lock (this.sampleLock)
            {
                this.workingSamples.Add(sensorReading);

                if (!frameEnd) return null;

                var sensorType = this.workingSamples.First().SensorType;
                // A mixed frame is dropped whole and logged, rather than reduced across unlike
                // readings.
                if (this.workingSamples.Any(sr => sr.SensorType != sensorType))
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid frame: inconsistent SensorTypes");
                    this.workingSamples.Clear();
                    return null;
                }
                var notificationLevels = this.workingSamples.First().NotificationLevels;
                // NotificationLevels declares no equality operator, so this compares references:
                // every sample must share the same levels object.
                if (this.workingSamples.Any(sr => sr.NotificationLevels != notificationLevels))
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid frame: inconsistent NotificationLevels");
                    this.workingSamples.Clear();
                    return null;
                }

                float frameValue;
                switch (this.operation)
                {
                    case FrameOperation.Min:
                        frameValue = this.workingSamples.Min(x => x.Value);
                        break;
                    case FrameOperation.Max:
                        frameValue = this.workingSamples.Max(x => x.Value);
                        break;
                    case FrameOperation.Mean:
                        // Mean example: samples 2000, 2200 and 2400 sum to 6600, and 6600 divided
                        // by a count of 3 gives 2200.
                        frameValue = this.workingSamples.Sum(x => x.Value) / this.workingSamples.Count;
                        break;
                    default:
                        throw new System.InvalidOperationException(string.Format("The FrameOperation {0} is not supported", this.operation));
                }

                // Clearing before the return makes the next frame start empty.
                this.workingSamples.Clear();

                // This severity uses the plain thresholds. A later hysteresis filter in the chain
                // replaces it.
                var frameSeverity = notificationLevels.Severity(frameValue);

                return new SensorReading( sensorType, notificationLevels,  frameValue, frameSeverity);
            }
        }
    }
}
