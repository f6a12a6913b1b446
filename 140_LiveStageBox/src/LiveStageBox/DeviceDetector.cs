/*
 * Maps a rack configuration found in device memory to the stage box driver type that handles it.
 * TryDetectDevice passes the memory to DetectInMemory, which asks Detector for a rack
 * configuration and looks it up in DriverTypes. The type is reported only when a configuration is
 * found and is one of the four supported ones. The factory given to the constructor is exposed
 * through DeviceFactory so the caller can then build the detected driver.
 */
using System;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.RouterCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;

namespace LiveStageBox
{
    /// <summary>
    /// Detects LiveStageBox devices.
    /// </summary>
    internal class DeviceDetector : IDetectsDevices
    {
        private readonly DeviceDriverFactory factory;

        internal DeviceDetector(DeviceDriverFactory driverFactory)
        {
            factory = driverFactory;
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveStageBox.DeviceDetector");

        /// <summary>
        /// Each key is the RouterCardConfiguration declared by its driver class; a configuration
        /// with no entry here is reported as unsupported and no device is detected.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> DriverTypes = new Dictionary<Configuration, Type>
        {
            { D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver) },
            { Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver) },
            { MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver) },
            { MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver) },
        };

        public ICreatesDeviceDrivers DeviceFactory => factory;

        /// <summary>
        /// The address argument is not read here, and deviceType is assigned only on success, so on
        /// failure the caller's value is left unchanged.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(uint[] memory, uint address, ref Type deviceType)
        {
            if (!DetectInMemory(memory, out var detectedType))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                return false;
            }

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Factory detected {0} in memory.", detectedType);
            deviceType = detectedType;
            return true;
        }


        /// <summary>
        /// Returns false both when no configuration is detected (null) and when the detected one is
        /// not a key of DriverTypes; driverType stays null in both cases.
        /// </summary>
        static bool DetectInMemory(uint[] memory, out Type driverType)
        {
            driverType = default;

            var configuration = Detector.DetectRackConfiguration(memory, Trace);
            if (configuration == null)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "DetectInMemory: no stage box configuration detected");
                return false;
            }

            if (!DriverTypes.ContainsKey(configuration))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DetectInMemory: detected configuration \"{0}\" is not supported", configuration);
                return false;
            }

            driverType = DriverTypes[configuration];
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DetectInMemory: detected \"{0}\"", driverType);
            return true;
        }
    }
}
