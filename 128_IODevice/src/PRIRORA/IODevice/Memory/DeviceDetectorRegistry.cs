using System;
using System.Collections.Generic;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// A registry of device detctors
    /// </summary>
    public class DeviceDetectorRegistry
    {
        /// <summary>
        /// Public so other code can trace under the registry's source name.
        /// </summary>
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("IODevice.Memory.DeviceDetectorRegistry");

        /// <summary>
        /// A singleton instance of the device detector
        /// </summary>
        private static readonly Lazy<DeviceDetectorRegistry> DeviceDetectorRegistryInstance = new Lazy<DeviceDetectorRegistry>(() => new DeviceDetectorRegistry());

        /// <summary>
        /// The list of device detectors
        /// </summary>
        private readonly List<IDetectsDevices> _deviceDetectors = new List<IDetectsDevices>();

        /// <summary>
        /// Prevents a default instance of the <see cref="DeviceDetectorRegistry"/> class from being created. Prevents applications from creating references to this class.  This class is a singleton
        /// </summary>
        private DeviceDetectorRegistry()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static DeviceDetectorRegistry Instance => DeviceDetectorRegistryInstance.Value;

        /// <summary>
        /// Gets all the detectors in the registry
        /// </summary>
        public IEnumerable<IDetectsDevices> Detectors
        {
            // Returns a snapshot array so callers can enumerate while other threads register.
            get { lock (_deviceDetectors) { return _deviceDetectors.ToArray(); } }
        }

        #region Methods

        /// <summary>
        /// Registers a device detector
        /// </summary>
        /// <param name="detector">The detector</param>
        /// <returns>
        /// False if the detector was already registered.
        /// </returns>
        public bool Register(IDetectsDevices detector)
        {
            lock (_deviceDetectors)
            {
                // Duplicates are found by the detector's equality, so the same detector registers
                // once and later calls return false.
                if (_deviceDetectors.Contains(detector))
                {
                    return false;
                }
                _deviceDetectors.Add(detector);
            }

            return true;
        }

        #endregion
    }
}
