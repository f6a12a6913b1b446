using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
    /// <summary>
    /// Provides an MEF connection service for the BulkIO.
    /// </summary>
    [Export(typeof(ConnectionService))]
    public class Bookmark : ConnectionService
    {
        /// <summary>
        /// Returns the classifications supported by this device driver.
        /// </summary>
        /// <value>The supported device classifications.</value>
        public Dictionary<Classification, Type> SupportedClassifications
        {
            get
            {
                var type = typeof(PartitionInfo);
                // The classification key is read from this driver's DeviceClassification
                // attribute, so this map follows whatever that attribute declares.
                return
                        new Dictionary<Classification, Type>
                            {
                                {
                                    ActionEditorAspectToken.DeployCommand<DeviceClassificationAttribute>
                                        (type, false).Classification, type
                                        }
                            };
            }
        }

        /// <summary>
        /// Creates the device driver.
        /// </summary>
        /// <param name="deviceType">Type of the driver, null indicates driver for no <see cref="Classification"/>.</param>
        /// <param name="host">The host.</param>
        /// <param name="indexOnHost">The index on host.</param>
        /// <returns>The device driver</returns>
        public ResourceType CreateDeviceDriver(Type deviceType, TreeNodeDictionary host, int indexOnHost)
        {
            // A null type means a driver for no classification; it still builds this driver.
            if (deviceType != null && deviceType != typeof(PartitionInfo))
            {
                throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", deviceType));
            }

            return new PartitionInfo(host);
        }
    }
}
