/*
 * Detects supported stage boxes in a memory snapshot and reports the matching driver type, which
 * the caller can then pass to the factory exposed by DeviceFactory. Detection asks Detector for
 * the router card configuration found in memory, then looks it up in a fixed table of four
 * configurations, each taken from a driver type's RouterCardConfiguration. Unrecognised and
 * unsupported configurations both end as no device, with different trace messages.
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
    class PluginDictionaryOutlineAttribute : IDetectsDevices
    {
        internal PluginDictionaryOutlineAttribute(DeviceEventArgsOutlineAttribute factory)
        {
            this.factory = factory;
        }
        readonly DeviceEventArgsOutlineAttribute factory;
        static readonly SeverityTraceSource trace = new SeverityTraceSource(
          "LiveStageBox.DeviceDetector");
        /// <summary>
        /// Keys are compared with the default equality comparer of Configuration, so a detected
        /// configuration must equal one of these four to be supported.
        /// </summary>
        static readonly Dictionary<Configuration, Type> supportedConfigurations = new Dictionary<Configuration, Type>
        {
            {D3232DeviceDriver.RouterCardConfiguration,typeof(D3232DeviceDriver)},
            {Ml3232DeviceDriver.RouterCardConfiguration,typeof(Ml3232DeviceDriver)},
            {MlI32DeviceDriver.RouterCardConfiguration,typeof(MlI32DeviceDriver)},
            {MlO32DeviceDriver.RouterCardConfiguration,typeof(MlO32DeviceDriver)},
        };
        public ICreatesDeviceDrivers DeviceFactory => factory;
        /// <summary>
        /// deviceStartAddr is not used; deviceType is written only on success and keeps the
        /// caller's value when nothing is found.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(
          uint[] memory, uint deviceStartAddr, ref Type deviceType)
        {
            if (!TryDetectInMemory(memory, out var moduleType))
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                  "Factory detected no stage box in memory.");
                return false;
            }
            trace.TraceEvent(TraceEventType.Information, 0,
              "Factory detected {0} in memory.", moduleType);
            deviceType = moduleType;
            return true;
        }
        static bool TryDetectInMemory(uint[] memory, out Type moduleType)
        {
            moduleType = null;
            // A null result means no stage box configuration was recognised at all, which is
            // traced at Verbose level; a recognised but unlisted one is traced at Information
            // level.
            var config = Detector.DetectRackConfiguration(memory, trace);
            if (config == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                  "DetectInMemory: no stage box configuration detected");
                return false;
            }
            if (!supportedConfigurations.ContainsKey(config))
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                  "DetectInMemory: detected configuration \"{0}\" is not supported", config);
                return false;
            }

            moduleType = supportedConfigurations[config];
            trace.TraceEvent(TraceEventType.Information, 0,
              "DetectInMemory: detected \"{0}\"", moduleType);
            return true;
        }

    }
}
