/*
 * Detects which stage box driver matches a block of device memory. TryDetectDevice passes the
 * words to SelectDeviceDriverType, which asks Detector for a rack configuration and maps it
 * through a fixed table of four supported configurations to a driver type. The result and each
 * failure are traced. The address argument is not used. DeviceFactory returns the GroupToken given
 * at construction, whose builder table lists the same four driver types, so a detected type can
 * then be built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.Midi;
using PRIRORA.Severity;

namespace LiveStageBox
{
    internal class AddinStream : IDetectsDevices
    {
        private readonly GroupToken groupToken;

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("LiveStageBox.DeviceDetector");

        /// <summary>
        /// Keys are matched with the dictionary's equality for Configuration. A detected
        /// configuration that is not listed here is reported as unsupported rather than mapped.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> DeviceDriverTypes = new Dictionary<Configuration, Type>
        {
            {D3232DeviceDriver.RouterCardConfiguration, typeof (D3232DeviceDriver)},
            {Ml3232DeviceDriver.RouterCardConfiguration, typeof (Ml3232DeviceDriver)},
            {MlI32DeviceDriver.RouterCardConfiguration, typeof (MlI32DeviceDriver)},
            {MlO32DeviceDriver.RouterCardConfiguration, typeof (MlO32DeviceDriver)}
        };

        internal AddinStream(GroupToken groupToken)
        {
            this.groupToken = groupToken;
        }

        public ICreatesDeviceDrivers DeviceFactory
        {
            get { return groupToken; }
        }

        /// <summary>
        /// deviceType is written only on success. On failure the caller's value stays as it was.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(uint[] data, uint address, ref Type deviceType)
        {
            Type stageBoxDeviceDriverType;
            if (!SelectDeviceDriverType(data, out stageBoxDeviceDriverType))
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                return false;
            }
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Factory detected {0} in memory.",
                stageBoxDeviceDriverType);
            deviceType = stageBoxDeviceDriverType;
            return true;
        }

        /// <summary>
        /// There are two ways to fail: Detector finds no configuration and returns null, or it
        /// finds one that is absent from DeviceDriverTypes. Both leave deviceDriverType null.
        /// </summary>
        private static bool SelectDeviceDriverType(uint[] data, out Type deviceDriverType)
        {
            deviceDriverType = null;
            var detectedConfiguration = Detector.DetectRackConfiguration(data, TraceSource);
            if (detectedConfiguration == null)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DetectInMemory: no stage box configuration detected");
                return false;
            }

            if (!DeviceDriverTypes.ContainsKey(detectedConfiguration))
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    "DetectInMemory: detected configuration \"{0}\" is not supported", detectedConfiguration);
                return false;
            }
            deviceDriverType = DeviceDriverTypes[detectedConfiguration];
            TraceSource.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected \"{0}\"", deviceDriverType);
            return true;
        }
    }
}
