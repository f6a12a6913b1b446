/*
 * Shared detector exported through MEF that decides from a block of stamped memory words which
 * stage-box driver type applies. It asks Detector.DetectRackConfiguration for a router-card
 * configuration, then looks that configuration up in a fixed map of the four supported driver
 * types. On success the type is written to the caller's ref argument; on failure the argument is
 * left untouched and false is returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LiveStageBox
{
    [Export(typeof(IDetectsDevices))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeviceDetector : IDetectsDevices
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveStageBox.DeviceDetector");

        /// <summary>
        /// Keys are each driver's RouterCardConfiguration. Every type listed here must also be in
        /// DeviceDriverFactory's map, or creating the detected driver throws NotSupportedException.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> DeviceMap = new Dictionary<Configuration, Type>
        {
            { D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver) },
            { Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver) },
            { MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver) },
            { MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver) },
        };

        /// <summary>
        /// MEF constructor; the factory is imported by its concrete type, which is available
        /// because DeviceDriverFactory also has a plain [Export].
        /// </summary>
        [ImportingConstructor]
        private DeviceDetector([Import]DeviceDriverFactory deviceFactory)
        {
            DeviceFactory = deviceFactory;
        }

        public ICreatesDeviceDrivers DeviceFactory { get; }

        /// <summary>
        /// When detection fails, deviceDriverType keeps the value the caller passed in.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(uint[] stampedWords, uint startAddress, ref Type deviceDriverType)
        {
            Type type;
            if (!TryDetectInMemory(stampedWords, out type))
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                return false;
            }

            Trace.TraceEvent(TraceEventType.Information, 0, "Factory detected {0} in memory.", type);
            deviceDriverType = type;
            return true;
        }

        /// <summary>
        /// The lookup depends on Configuration's equality, so a detected configuration matches only
        /// if it equals one of the four static keys.
        /// </summary>
        private static bool TryDetectInMemory(uint[] stampedWords, out Type type)
        {
            type = null;
            var config = Detector.DetectRackConfiguration(stampedWords, Trace);
            if (config == null)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "DetectInMemory: no stage box configuration detected");
                return false;
            }

            if (!DeviceMap.ContainsKey(config))
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected configuration \"{0}\" is not supported", config);
                return false;
            }

            type = DeviceMap[config];
            Trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected \"{0}\"", type);
            return true;
        }
    }
}
