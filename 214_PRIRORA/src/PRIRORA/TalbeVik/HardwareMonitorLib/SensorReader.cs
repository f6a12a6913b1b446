using System;
using System.Collections.Generic;
// NUGET OpenHardwareMonitorLib
using OpenHardwareMonitor.Hardware;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class SensorReader
    {

        // defined in constructors, filtering options later in this class
        protected readonly HardwareType? m_hardwareType;
        protected readonly SensorType? m_sensorType;
        protected readonly string m_name;

        // NOTIFICATIONS - manage outgoing type values notifications - see VoltageSensor class
        private NotificationLevels m_notificationLevels; // Notification settings - event-based
        private List<HardwareHealthNotifier> m_notifiers; // Variety of HW notifiers

        // Trace output
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SensorReader");
        
        // pretty formatting for debug/info
        protected string m_description = "";
        
        // Sensors associated with this hardware/type/name instance
        private readonly List<ISensor> m_sensors = new List<ISensor>();

        // CTORs
        public SensorReader(HardwareType? hardwareType, SensorType? sensorType, string name)
        {
            m_hardwareType = hardwareType;
            m_sensorType = sensorType;
            m_name = name;
        }

        public SensorReader(HardwareType? hardwareType, SensorType? sensorType, string name, NotificationLevels notificationLevels, List<HardwareHealthNotifier> notifiers)
            : this(hardwareType, sensorType, name)
        {
            m_notificationLevels = notificationLevels;
            m_notifiers = notifiers;
        }

        public void SetNotification(NotificationLevels notificationLevels, List<HardwareHealthNotifier> notifiers)
        {
            m_notificationLevels = notificationLevels;
            m_notifiers = notifiers;
        }

        public void Update()
        {
            // these SensorReading types hold HW values, aka hardware metrics
            // sensors all (in this class instance) will have the same HardWare type, Sensor Type, and Value Name
            for (int i = 0; i < m_sensors.Count; i++)
            {
                // ReadSensor returns null for a sensor with no value, and that null is passed on
                // to each notifier unchanged.
                var reading = ReadSensor(m_sensors[i], i);
                // m_notifiers is only set by the five-argument constructor or SetNotification;
                // with the three-argument constructor alone this loop has nothing to enumerate and
                // throws.
                foreach (var notifier in m_notifiers)
                {
                    // allow/avoid GUI runtime differences from core
                    bool isLastSensor = i == m_sensors.Count - 1;
                    notifier.Update(isLastSensor, reading);
                }
            }
        }

        // add this to your 'cool' GUI program, and display whatever sensor text representation with this list of SensorReading objects
        public List<SensorReading> GetCurrentReadings()
        {
            List<SensorReading> sensorReadings = new List<SensorReading>();
            for (int i = 0; i < m_sensors.Count; i++)
            {
                // Entries can be null where a sensor has no value, keeping list positions aligned
                // with Sensors.
                SensorReading s = ReadSensor(m_sensors[i], i);
                sensorReadings.Add(s);
            }
            return sensorReadings;
        }

        private SensorReading ReadSensor(ISensor sensor, int index)
        {
            SensorReading sensorReading;
            if (sensor.Value != null)
            {
                float sensorValue = (float) sensor.Value;
                SensorType sensorType = sensor.SensorType;
                // m_notificationLevels must already be set, since a severity is computed on every
                // reading that has a value.
                NotificationSeverity severity = m_notificationLevels.Severity(sensorValue);
                sensorReading = new SensorReading(sensorType, m_notificationLevels, sensorValue, severity);

                string format 
                    = new SensorValueFormats().GetValueOrDefault(sensorType);
                // This format method won't add the % for us - so for non-Temp values with %, add the % back where used for those values!
                s_trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose,
                    0, 
                    string.Format("{1} {2}: " + format, sensorValue, Label, index));
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Sensor {0} has no value", sensor.Name);
                sensorReading = null;
            }
            return sensorReading;
        }

        // Computer class is the top level container class for all hardware, extend it, etc. - not this method
        public void FindSensorsAndAdd(Computer computer)
        {
            FindSensorsVisitor v = new FindSensorsVisitor(m_name, m_sensorType, m_hardwareType);
            // Accept drives the visitor over the whole computer tree, filling v.Found.
            computer.Accept(v);
            // On no match the reader is left unchanged and only an error trace is written; nothing
            // is thrown.
            if (0 == v.Found.Count)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot find any sensors of type '{0}' in hardware '{1}' with the name of {2}", m_sensorType.ToString(), m_hardwareType.ToString(), m_name);
                return;
            }
            // Adds to what is already present, so calling this twice on the same computer doubles
            // every sensor.
            Sensors.AddRange(v.Found);
        }

        public void AddSensor(ISensor sensor)
        {
            m_sensors.Add(sensor);
        }

        public void RemoveSensor(ISensor sensor)
        {
            m_sensors.Remove(sensor);
        }

        /// <summary>
        /// Returns the live list, so callers changing it change what Update reads.
        /// </summary>
        public List<ISensor> Sensors
        {
            get
            {
                return m_sensors;
            }
        }

        public string Label
        {
            get
            {
                string divider = "";
                // The space is only added when both parts exist, e.g. "Voltage" and "+12V" give
                // "Voltage +12V", while an empty name gives just "Voltage".
                if (!string.IsNullOrEmpty(m_name) && !string.IsNullOrEmpty(m_description))
                {
                    divider = " ";
                }
                return m_description + divider + m_name;
            }
        }
    }
}
