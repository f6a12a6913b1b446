/*
 * Process-wide registry that links each temperature-sensor driver to its device driver. It turns
 * each update of a sensor's reading into one DeviceTemperatureChanged event that carries both
 * drivers. Callers register each sensor after its parameters are built. The monitor then
 * subscribes to the reading's FormattedValueUpdated and, when that fires, finds the device driver
 * through the parameter's host.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice
{
    public class TemperatureSensorMonitor
    {
        readonly Dictionary<TemperatureSensorDriver, DanteDeviceDriver> m_temperatureSensorDrivers =
            new Dictionary<TemperatureSensorDriver, DanteDeviceDriver>();

        EventHandler<TemperatureSensorEventArgs> m_deviceTemperatureChanged;

        TemperatureSensorMonitor()
        {
        }

        /// <summary>
        /// Lazy in its default mode creates the single instance thread-safely on the first access
        /// to Instance.
        /// </summary>
        private static readonly Lazy<TemperatureSensorMonitor> ms_lazy = new Lazy<TemperatureSensorMonitor>(
            () => new TemperatureSensorMonitor());

        public static TemperatureSensorMonitor Instance
        {
            get { return ms_lazy.Value; }
        }

        public void RegisterTemperatureSensorDriver(TemperatureSensorDriver temperatureDriver,
            DanteDeviceDriver deviceDriver)
        {
            // This parameter is null until the sensor's BuildParameters has run, so registration
            // must come after that call.
            IntDeviceParameter temperatureSensorParameter = temperatureDriver.ValueInCelciusParameter;

            // Dictionary.Add throws for a sensor that is already a key, so each sensor can be
            // registered only once.
            m_temperatureSensorDrivers.Add(temperatureDriver, deviceDriver);

            temperatureSensorParameter.FormattedValueUpdated += temperatureSensorParameter_FormattedValueUpdated;
        }

        void temperatureSensorParameter_FormattedValueUpdated(object sender, EventArgs e)
        {
            IntDeviceParameter temperatureParam = sender as IntDeviceParameter;
            if (temperatureParam != null)
            {
                TemperatureSensorDriver temperatureDriver = (temperatureParam.Host as TemperatureSensorDriver);
                if (temperatureDriver != null)
                {
                    // The indexer throws if this host was never registered.
                    DanteDeviceDriver deviceDriver = m_temperatureSensorDrivers[temperatureDriver];

                    OnDeviceTemperatureChanged(deviceDriver, temperatureDriver);
                }
            }
        }

        public event EventHandler<TemperatureSensorEventArgs> DeviceTemperatureChanged
        {
            add { m_deviceTemperatureChanged += value; }
            remove { m_deviceTemperatureChanged -= value; }
        }

        void OnDeviceTemperatureChanged(DanteDeviceDriver deviceDriver, TemperatureSensorDriver temperatureDriver)
        {
            m_deviceTemperatureChanged?.Invoke(this, new TemperatureSensorEventArgs(deviceDriver, temperatureDriver));
        }
    }
}
