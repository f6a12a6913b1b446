/*
 * Maps the router card configuration found in a memory image to one of four stage box driver
 * types, and exposes the factory that builds those drivers. TryDetectDevice hands the memory to
 * DetectInMemory. DetectInMemory asks Detector.DetectRackConfiguration for the configuration and
 * looks it up in a static table. The outcome is traced at each step, and only a table hit yields a
 * type.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LiveStageBox
{
    /// <summary>
    /// Detects stage box devices in memory and returns a factory to create a driver.
    /// </summary>
    class StageBoxDetector : IDetectsDevices
    {
        /// <summary>
        /// Set once by the constructor and returned unchanged by DeviceFactory.
        /// </summary>
        readonly StageBoxDriverFactory factory;

        internal StageBoxDetector(StageBoxDriverFactory driverFactory) { factory = driverFactory; }

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("LiveStageBox.DeviceDetector");

        /// <summary>
        /// Each key is the RouterCardConfiguration of a driver type. A configuration that is
        /// detected but missing here is reported as unsupported rather than as absent.
        /// </summary>
        static readonly Dictionary<Configuration, Type> supportedConfigurations =
            new Dictionary<Configuration, Type>
            {
                { D3232DeviceDriver.RouterCardConfiguration, typeof (D3232DeviceDriver) },
                { Ml3232DeviceDriver.RouterCardConfiguration, typeof (Ml3232DeviceDriver) },
                { MlI32DeviceDriver.RouterCardConfiguration, typeof (MlI32DeviceDriver) },
                { MlO32DeviceDriver.RouterCardConfiguration, typeof (MlO32DeviceDriver) },
            };

        public ICreatesDeviceDrivers DeviceFactory { get { return factory; } }

        /// <summary>
        /// The offset argument is not read. On failure detectedType keeps whatever value the caller
        /// passed in, because it is written only after a successful detection.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(uint[] memory, uint offset, ref Type detectedType)
        {
            Type deviceClassType;
            if (!DetectInMemory(memory, out deviceClassType))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                return false;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Factory detected {0} in memory.", deviceClassType);

            detectedType = deviceClassType;

            return true;
        }

        static bool DetectInMemory(uint[] memory, out Type deviceClassType)
        {
            deviceClassType = null;

            // A null result means no stage box configuration was recognised in the memory image.
            var rackConfiguration = Detector.DetectRackConfiguration(memory, trace);

            if (rackConfiguration == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "DetectInMemory: no stage box configuration detected");
                return false;
            }

            if (!supportedConfigurations.ContainsKey(rackConfiguration))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "DetectInMemory: detected configuration \"{0}\" is not supported", rackConfiguration);
                return false;
            }

            // Reached only after the ContainsKey check, so the indexer cannot throw
            // KeyNotFoundException here.
            deviceClassType = supportedConfigurations[rackConfiguration];

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "DetectInMemory: detected \"{0}\"", deviceClassType);
            
            return true;
        }
    }
}
