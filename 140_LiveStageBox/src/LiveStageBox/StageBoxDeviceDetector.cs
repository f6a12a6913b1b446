/*
 * Decides whether a block of device memory holds a supported stage box and, if so, which driver
 * type should handle it. TryDetectDevice calls DetectInMemory, which asks
 * Detector.DetectRackConfiguration to read a rack configuration from the memory. It then looks
 * that configuration up in a fixed table of four supported configurations. The detector exposes
 * its StageBoxDriverFactory through DeviceFactory, so the reported type can be passed to that
 * factory to build the driver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LiveStageBox
{
    internal class StageBoxDeviceDetector : IDetectsDevices
    {
        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("LiveStageBox.DeviceDetector");
        /// <summary>
        /// Maps a detected router card configuration to the driver type that handles it; a
        /// configuration missing here counts as unsupported even when it was read from memory.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> supportedConfigurations = new Dictionary<Configuration, Type>
        {
            { D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver)},
            { Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver)},
            { MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver)},
            { MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver)},
        };
        private readonly StageBoxDriverFactory factory;

        internal StageBoxDeviceDetector(StageBoxDriverFactory driverFactory)
        {
            factory = driverFactory;
        }


        #region IDetectsDevices Members
        public ICreatesDeviceDrivers DeviceFactory
        {
            get { return factory; }
        }

        /// <summary>
        /// On failure deviceType is left as the caller passed it; it is only overwritten after a
        /// successful detection.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(uint[] memory, uint offset, ref Type deviceType)
        {
            Type detectedType;
            if (!DetectInMemory(memory, out detectedType))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                return false;
            }

            trace.TraceEvent(TraceEventType.Information, 0, "Factory detected {0} in memory.", detectedType);
            deviceType = detectedType;
            return true;
        }


        private static bool DetectInMemory(uint[] memory, out Type deviceType)
        {
            deviceType = null;
            Configuration configuration = Detector.DetectRackConfiguration(memory, trace);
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

            deviceType = supportedConfigurations[configuration];
            trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected \"{0}\"", deviceType);
            return true;
        }
        #endregion
    }
}
