/*
 * Maps the rack configuration found in device memory to the concrete stage box driver type that
 * handles it. TryDetectDevice calls DetectInMemory, which asks Detector to derive a configuration
 * from the memory words and then looks that configuration up in a static table of four supported
 * configurations. A driver type is returned only when the lookup finds an entry. The factory given
 * to the constructor is exposed unchanged through DeviceFactory, so the caller can build a driver
 * of the returned type. Every outcome is logged through one shared static trace source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LiveStageBox
{
    class LiveStageBoxDeviceDetector : IDetectsDevices
    {
        readonly LiveStageBoxDeviceDriverFactory deviceFactory;

        internal LiveStageBoxDeviceDetector(
            LiveStageBoxDeviceDriverFactory deviceDriverFactory
            )
        {
            deviceFactory = deviceDriverFactory;
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveStageBox.DeviceDetector");

        /// <summary>
        /// Each key is a driver's own RouterCardConfiguration. A configuration that Detector
        /// recognizes but that is not listed here is logged as unsupported, not as detected.
        /// </summary>
        static readonly Dictionary<PRIRORA.RouterCard.Configuration, Type> supportedConfigurations = new Dictionary<PRIRORA.RouterCard.Configuration, Type>
        {
            { D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver) },
            { Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver) },
            { MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver) },
            { MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver) },
        };

        #region IDetectsDevices Members

        public ICreatesDeviceDrivers DeviceFactory => deviceFactory;

        /// <summary>
        /// The address argument is never read, so detection depends only on the memory contents.
        /// The ref parameter is written only on success; on failure it keeps whatever value the
        /// caller passed in.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(
            uint[] memory,
            uint address,
            ref Type deviceDriverClass
            )
        {
            Type detectedDeviceDriverClass;
            if (!DetectInMemory(memory, out detectedDeviceDriverClass))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                return false;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "Factory detected {0} in memory.",
                detectedDeviceDriverClass);
            deviceDriverClass = detectedDeviceDriverClass;
            return true;
        }

        /// <summary>
        /// When this returns false, deviceDriverClass is null. It is set to null first, so every
        /// early return leaves it that way.
        /// </summary>
        static bool DetectInMemory(
            uint[] memory,
            out Type deviceDriverClass
            )
        {
            deviceDriverClass = null;

            var configuration = Detector.DetectRackConfiguration(
                memory,
                trace);
            // A null result means Detector found no stage box layout in the memory words.
            if (configuration is null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "DetectInMemory: no stage box configuration detected");
                return false;
            }

            if (!supportedConfigurations.ContainsKey(configuration))
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "DetectInMemory: detected configuration \"{0}\" is not supported",
                    configuration);
                return false;
            }

            deviceDriverClass = supportedConfigurations[configuration];
            trace.TraceEvent(TraceEventType.Information, 0,
                "DetectInMemory: detected \"{0}\"",
                deviceDriverClass);
            return true;
        }

        #endregion
    }
}
