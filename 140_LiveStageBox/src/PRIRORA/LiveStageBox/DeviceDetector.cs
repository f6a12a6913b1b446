/*
 * Decides whether a block of memory words holds a supported stage box and, if so, which driver
 * type to use. TryDetectDevice delegates to DetectInMemory, which asks Detector for a rack
 * configuration and maps it through a fixed table to one of four driver types. The factory passed
 * to the constructor is exposed so that a detected type can then be turned into a driver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using PRIRORA.RouterCard;

namespace PRIRORA.LiveStageBox
{
    internal class DeviceDetector : IDetectsDevices
    {
        // create a SeverityTraceSource instance for the DeviceDetector by passing the name of the namespace
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveStageBox.DeviceDetector");
        /// <summary>
        /// Maps each recognised router card configuration to its driver type. Lookup uses the
        /// Configuration key's equality, so a configuration found in memory matches only if it
        /// compares equal to one of these four entries.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> supportedConfigurations = new Dictionary<Configuration, Type>()
        {
            {D3232DeviceDriver.RouterCardConfiguration, typeof (D3232DeviceDriver)},
            {Ml3232DeviceDriver.RouterCardConfiguration, typeof (Ml3232DeviceDriver)},
            {MlI32DeviceDriver.RouterCardConfiguration, typeof (MlI32DeviceDriver)}, 
            {MlO32DeviceDriver.RouterCardConfiguration, typeof (MlO32DeviceDriver)}, 
        };

        // this is the DeviceFactory that can be used for this DeviceType
        private readonly LiveStageBoxDeviceFactory deviceFactory;

        internal DeviceDetector(LiveStageBoxDeviceFactory deviceFactory)
        {
            this.deviceFactory = deviceFactory;
        }

        #region IDetectsDevices Members

        public ICreatesDeviceDrivers DeviceFactory
        {
            get { return deviceFactory; }
        }

        /// <summary>
        /// On failure deviceType is left as the caller passed it. On success it receives the type
        /// found by DetectInMemory.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(uint[] words, uint offset, ref Type deviceType)
        {
            Type type;
            if (!DetectInMemory(words, out type))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                return false;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Factory detected {0} in memory.", type);
            deviceType = type;
            return true;
        }

        #endregion

        // perform device detection in the specified memory words
        // returns whether device detected, if so outputs the driver type for it
        private static bool DetectInMemory(uint[] words, out Type driverType)
        {
            driverType = null;

            // A null result means no rack configuration was recognised at all. That case is traced
            // separately from a recognised but unsupported configuration, which is handled below.
            Configuration configuration = Detector.DetectRackConfiguration(words, trace);
            if (configuration == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "DetectInMemory: no stage box configuration detected");
                return false;
            }
            if (!supportedConfigurations.ContainsKey(configuration))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected configuration \"{0}\" is not supported", configuration);
                return false;
            }
            driverType = supportedConfigurations[configuration];
            trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected \"{0}\"", driverType);
            return true;
        }
    }
}
