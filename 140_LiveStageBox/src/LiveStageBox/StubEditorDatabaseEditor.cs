/*
 * Recognises which stage box model a block of device memory describes. The rack configuration
 * detected from memory is looked up in a fixed table that maps each supported configuration to its
 * driver type. The matching type is handed back so the paired factory can construct the driver. A
 * missing configuration and an unsupported one both count as no detection and are only traced.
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
    internal class StubEditorDatabaseEditor : IDetectsDevices
    {
        private readonly ConnectionSerializerDatabaseEditor deviceFactory;

        internal StubEditorDatabaseEditor(ConnectionSerializerDatabaseEditor deviceFactory)
        {
            this.deviceFactory = deviceFactory;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveStageBox.DeviceDetector");

        /// <summary>
        /// Lookup depends on Configuration's equality; a detected configuration equal to none of
        /// these four keys is reported as unsupported.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> supportedConfigurations =
            new Dictionary<Configuration, Type>
            {
                {D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver)},
                {Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver)},
                {MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver)},
                {MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver)}
            };

        /// <summary>
        /// Exposes the factory given to the constructor through its interface; the constructor does
        /// not check it for null.
        /// </summary>
        public ICreatesDeviceDrivers DeviceFactory
        {
            get { return deviceFactory; }
        }

        /// <summary>
        /// deviceType is written only on success; on failure the caller's existing value is left
        /// unchanged.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(uint[] memory, uint address, ref Type deviceType)
        {
            Type type;
            if (!DetectInMemory(memory, out type))
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "Factory detected no stage box in memory.");
                return false;
            }
            trace.TraceEvent(TraceEventType.Information, 0,
                "Factory detected {0} in memory.", type);
            deviceType = type;
            return true;
        }

        /// <summary>
        /// Returns false with deviceType null when no configuration is detected or the detected one
        /// is not in supportedConfigurations.
        /// </summary>
        private static bool DetectInMemory(uint[] memory, out Type deviceType)
        {
            deviceType = null;

            var configuration = Detector.DetectRackConfiguration(memory, trace);
            if (configuration == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "DetectInMemory: no stage box configuration detected");
                return false;
            }

            if (!supportedConfigurations.ContainsKey(configuration))
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "DetectInMemory: detected configuration \"{0}\" is not supported", configuration);
                return false;
            }

            deviceType = supportedConfigurations[configuration];
            trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected \"{0}\"",
                deviceType);
            return true;
        }
    }
}
