/*
 * Maps a sensor type to a composite format string with a unit suffix, falling back to "{0}" for
 * other types. The value must be passed as argument 0.
 */
using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class SensorValueFormats : Dictionary<SensorType, string>
    {
        private string generic = "{0}";

        public SensorValueFormats()
        {
            this.Add(SensorType.Temperature, "{0:0.00}C");      // source celsius
            // "{0:0}" rounds to a whole number, so 1234.6 RPM prints as "1235RPM".
            this.Add(SensorType.Fan, "{0:0}RPM");               // source RPM
            this.Add(SensorType.Voltage, "{0:0.00}V");          // source Volts
            this.Add(SensorType.Power, "{0:0.00}W");          // source Watts
        }

        /// <summary>
        /// Returns the generic "{0}" for any type not added above, such as Load.
        /// </summary>
        public string GetValueOrDefault(SensorType key)
        {
            string result;

            if (!this.TryGetValue(key, out result))
            {
                return this.generic;
            }
            else
            {
                return result;
            }
        }
    }
}
