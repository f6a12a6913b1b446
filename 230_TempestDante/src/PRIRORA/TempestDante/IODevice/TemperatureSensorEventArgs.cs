/*
 * Immutable event payload that pairs a temperature-sensor driver with its device driver, raised
 * when the sensor's reading changes.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    public sealed class TemperatureSensorEventArgs : EventArgs
    {
        private readonly DanteDeviceDriver m_deviceDriver;
        private readonly TemperatureSensorDriver m_sensorDriver;

        public TemperatureSensorEventArgs(DanteDeviceDriver deviceDriver, TemperatureSensorDriver sensorDriver)
           
        {
            // Both references are asserted non-null, so handlers can read either property without
            // a null check.
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            PriroraAssert.Assert(sensorDriver != null, "sensorDriver != null");

            m_deviceDriver = deviceDriver;
            m_sensorDriver = sensorDriver;
        }

        public DanteDeviceDriver DeviceDriver
        {
            get { return m_deviceDriver; }
        }

        public TemperatureSensorDriver SensorDriver
        {
            get { return m_sensorDriver; }
        }
    }
}
