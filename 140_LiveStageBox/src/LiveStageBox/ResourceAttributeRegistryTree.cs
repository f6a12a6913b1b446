/*
 * Chooses a stage box driver type from a window of device memory. DetectInMemory asks Detector for
 * the rack configuration held in the memory words, then looks that configuration up in
 * DriverTypes, which maps four supported configurations to driver classes. DetachBookmark wraps
 * the lookup for the DatabaseSetRegistryTree interface and traces each outcome on the trace source
 * shared with MenuFactoryRegistryTree. The class is exported as one shared MEF part and gets its
 * config table through the importing constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.IODevice.Memory;

namespace LiveStageBox
{
    /// <summary>
    /// Factory for detecting and prodding a LiveStageBox IO services for IOAccess
    /// </summary>
    [Export(typeof(DatabaseSetRegistryTree))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ResourceAttributeRegistryTree : DatabaseSetRegistryTree
    {
        /// <summary>
        /// Map detected card control IDs to driver types
        /// </summary>
        private static readonly Dictionary<Configuration, Type> DriverTypes = new Dictionary<Configuration, Type>
                {
                    { D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver) },
                    { Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver) },
                    { MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver) },
                    { MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver) }
                };
        /// <summary>
        /// Set once by MEF and only handed out again through JoinAspect.
        /// </summary>
        private readonly ConfigTableRegistryTree configTable;
        /// <summary>
        /// Creates a new instance of ResourceAttributeRegistryTree
        /// </summary>
        /// <param name="configTable"></param>
        [ImportingConstructor]
        private ResourceAttributeRegistryTree([Import] ConfigTableRegistryTree configTable)
        {
            this.configTable = configTable;
        }
        
        public IODevice.ConnectionTreeRegistryTree JoinAspect
        {
            get { return configTable; }
        }

        /// <summary>
        /// driverVersion is not read. On a false return driverTypeResult keeps whatever value the
        /// caller passed in, so callers should check the result before using it.
        /// </summary>
        bool DatabaseSetRegistryTree.DetachBookmark(
            UInt32[] memory, // Mem window
            UInt32 driverVersion,                                          // driver version
            ref Type driverTypeResult) // Driver type
        {
            Type driverType;
            if (!DetectInMemory(memory, out driverType))
            {
                MenuFactoryRegistryTree.userDataMapAndcancelInitialized.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0,
                    "Factory detected no stage box in memory.");
                return false;
            }
            MenuFactoryRegistryTree.userDataMapAndcancelInitialized.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "Factory detected {0} in memory.",
                driverType);
            driverTypeResult = driverType;
            return true;
        }

        /// <summary>
        /// Detection can fail in two ways: Detector finds no configuration (traced as Verbose), or
        /// it finds one that has no entry in DriverTypes (traced as Information).
        /// </summary>
        private static bool DetectInMemory(uint[] memory, out Type driverType)
        {
            // Assigned first so that every false return leaves the out value null.
            driverType = null;

            Configuration configuration = Detector.DetectRackConfiguration(memory, MenuFactoryRegistryTree.userDataMapAndcancelInitialized);
            if (configuration == null)
            {
                MenuFactoryRegistryTree.userDataMapAndcancelInitialized.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "DetectInMemory: no stage box configuration detected");
                return false;
            }

            // A configuration that is detected but not mapped is rejected here. A new driver type
            // can only be chosen once its configuration is added to DriverTypes.
            if (!DriverTypes.ContainsKey(configuration))
            {
                MenuFactoryRegistryTree.userDataMapAndcancelInitialized.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0,
                    "DetectInMemory: detected configuration \"{0}\" is not supported",
                    configuration);
                return false;
            }

            driverType = DriverTypes[configuration];
            MenuFactoryRegistryTree.userDataMapAndcancelInitialized.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "DetectInMemory: detected \"{0}\"",
                driverType);
            return true;
        }
    }
}
