using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;

namespace LiveStageBox
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.UtilsLib;
    using PRIRORA.RouterCard;
    using PRIRORA.Severity;

    /// <summary>
    /// A module that can help detecting stage boxes in memory.
    /// </summary>
    [Export(typeof(IDetectsDevices))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class StageBoxDetector : IDetectsDevices
    {
        #region Private Fields

        /// <summary>
        /// Wrapped driver factory.
        /// </summary>
        private readonly StageBoxDriverFactory driverFactory;

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StageBoxDetector"/> class.
        /// </summary>
        [ImportingConstructor]
        private StageBoxDetector([Import] StageBoxDriverFactory driverFactory)
        {
            // This is the same shared factory instance that MEF exports, so detection and creation
            // agree on the supported types.
            this.driverFactory = driverFactory;
        }

        #endregion // Constructors

        /// <summary>
        /// Maps Router Card Configuration (Rack Detection) to PRIRORA devices.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> supportedConfigurations =
            new Dictionary<Configuration, Type>
            {
                { D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver) },
                { Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver) },
                { MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver) },
                { MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver) }
            };

        #region IDetectsDevices Members

        /// <summary>
        /// Gets the creator of devices for which this IDetectsDevices instance can
        /// make a detection decision.
        /// </summary>
        public ICreatesDeviceDrivers DeviceFactory
        {
            get
            {
                return this.driverFactory;
            }
        }

        /// <summary>
        /// Returns if it is likely that the memory containes a unit device.
        /// </summary>
        /// <param name="memory">The memory's content.</param>
        /// <param name="version">The memory's version.</param>
        /// <param name="detectedType">The type of the detected device placed in
        /// the memory.</param>
        /// <returns>True if this factory detects a unit device in the memory,
        /// false otherwise.</returns>
        bool IDetectsDevices.TryDetectDevice(uint[] memory, uint version, ref Type detectedType)
        {
            Type deviceType;
            // The memory version is not used in detection; only the memory content is inspected.
            if (!TryDetectInMemory(memory, out deviceType))
            {
                LiveStageBoxDriver.StageBoxTrace.TraceEvent(TraceEventType.Information, 0,
                    "Factory detected no stage box in memory.");
                return false;
            }

            LiveStageBoxDriver.StageBoxTrace.TraceEvent(TraceEventType.Information, 0,
                "Factory detected {0} in memory.", deviceType);
            // detectedType is written only on success. On failure, the caller's value is left
            // untouched.
            detectedType = deviceType;
            return true;
        }

        #endregion // IDetectsDevices  Members

        /// <summary>
        /// Performs a check for a stage box in the specified memory positions.
        /// </summary>
        /// <param name="memory">The memory's content.</param>
        /// <param name="deviceType">The Type of stage box in those memory positions, if found.</param>
        /// <returns>True if it is likely that a stage box lives in the memory, false otherwise.</returns>
        private static bool TryDetectInMemory(uint[] memory, out Type deviceType)
        {
            deviceType = null;

            // The rack detection result is the only evidence used, and null means that no rack
            // configuration was found in the memory at all.
            Configuration configuration = Detector.DetectRackConfiguration(memory, LiveStageBoxDriver.StageBoxTrace);
            if (configuration == null)
            {
                LiveStageBoxDriver.StageBoxTrace.TraceEvent(TraceEventType.Verbose, 0,
                    "DetectInMemory: no stage box configuration detected");
                return false;
            }

            // A configuration that is recognised but not listed here is treated as no device
            // found. Each entry must match the driver type registered in StageBoxDriverFactory, or
            // the factory will refuse to create it.
            if (supportedConfigurations.ContainsKey(configuration) == false)
            {
                LiveStageBoxDriver.StageBoxTrace.TraceEvent(TraceEventType.Information, 0,
                    "DetectInMemory: detected configuration \"{0}\" is not supported", configuration);
                return false;
            }

            // Each configuration maps to exactly one driver type, so two models sharing a
            // configuration would make the dictionary initialiser throw on first use.
            deviceType = supportedConfigurations[configuration];
            LiveStageBoxDriver.StageBoxTrace.TraceEvent(TraceEventType.Information, 0,
                "DetectInMemory: detected \"{0}\"", deviceType);
            return true;
        }
    }
}
