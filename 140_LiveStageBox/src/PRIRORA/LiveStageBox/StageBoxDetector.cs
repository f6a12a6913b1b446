/*
 * Works out which stage box driver type matches a snapshot of device memory.
 * Detector.DetectRackConfiguration reads a router card configuration from the memory, and the
 * result is looked up in a fixed map whose four entries each pair a configuration with a driver
 * type. A missing or unmapped configuration means no detection. The exported, shared detector
 * hands out the family factory it receives through its importing constructor as the device
 * factory, so a caller that detects a type can also create that type's driver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;

namespace PRIRORA.LiveStageBox
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDetectsDevices))]
    internal class StageBoxDetector : IDetectsDevices
    {
        private readonly StageBoxFamilyFactory familyFactory;

        [ImportingConstructor]
        private StageBoxDetector([Import] StageBoxFamilyFactory factory)
        {
            familyFactory = factory;
        }

        #region Constants

        /// <summary>
        /// Only configurations listed here are ever reported as detected, so a new driver needs its
        /// configuration added here. A duplicate key would throw when the type is first
        /// initialised.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> ConfigurationTypeMap = new Dictionary<Configuration, Type>
        {
            { D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver) },
            { Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver) },
            { MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver) },
            { MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver) },
        };

        #endregion

        public ICreatesDeviceDrivers DeviceFactory => familyFactory;

        /// <summary>
        /// detectedDeviceType is only written on success, so after a false return the caller's
        /// value is unchanged.
        /// </summary>
        bool IDetectsDevices.TryDetectDevice(uint[] memory, uint startAddress, ref Type detectedDeviceType)
        {
            Type detectedType;
            if (!DetectInMemory(memory, out detectedType))
            {
                StageBoxDeviceDriver.StageBoxTrace.TraceEvent(TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                return false;
            }

            StageBoxDeviceDriver.StageBoxTrace.TraceEvent(TraceEventType.Information, 0, "Factory detected {0} in memory.", detectedType);
            detectedDeviceType = detectedType;
            return true;
        }

        private static bool DetectInMemory(uint[] memory, out Type detectedDeviceType)
        {
            // Cleared first so that every false return leaves the out value null.
            detectedDeviceType = null;
            var routerCardConfig = Detector.DetectRackConfiguration(memory, StageBoxDeviceDriver.StageBoxTrace);
            if (routerCardConfig is null)
            {
                StageBoxDeviceDriver.StageBoxTrace.TraceEvent(TraceEventType.Verbose, 0,
                    "DetectInMemory: no stage box configuration detected");
                return false;
            }

            // A configuration that is recognised but has no driver is logged at Information level,
            // unlike the Verbose "nothing found" case, and is treated as no detection.
            if (!ConfigurationTypeMap.ContainsKey(routerCardConfig))
            {
                StageBoxDeviceDriver.StageBoxTrace.TraceEvent(TraceEventType.Information, 0,
                    "DetectInMemory: detected configuration \"{0}\" is not supported", routerCardConfig);
                return false;
            }

            detectedDeviceType = ConfigurationTypeMap[routerCardConfig];
            StageBoxDeviceDriver.StageBoxTrace.TraceEvent(TraceEventType.Information, 0,
                "DetectInMemory: detected \"{0}\"", detectedDeviceType);
            return true;
        }
    }
}
