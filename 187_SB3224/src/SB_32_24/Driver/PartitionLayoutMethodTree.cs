using System;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{

    /// <summary>
    /// Node class for driver management.
    /// </summary>
    /// <seealso cref="DeviceDriverFactory"/>
    internal abstract class PartitionLayoutMethodTree<TDevice> : DeviceDriverFactory
    {
        /// <summary>
        /// This value is fixed at construction and returned as it stands by DeviceClassification.
        /// </summary>
        private readonly DanteDeviceClassification deviceClassification;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionLayoutMethodTree{TDevice}"/> class.
        /// </summary>
        /// <param name="deviceClassification">The DanteDeviceClass this driver constructor is written for.</param>
        protected PartitionLayoutMethodTree(DanteDeviceClassification deviceClassification)
        {
            // No check is made on the value, so whatever a subclass passes in is what gets
            // reported.
            this.deviceClassification = deviceClassification;
        }

        /// <summary>
        /// Returns which <see cref="T:PRIRORA.TempestDante.IODevice.DanteDeviceClassification"/> this driver
        /// construction class is intended to support.
        /// </summary>
        public override DanteDeviceClassification DeviceClassification { get { return deviceClassification; } }
        /// <summary>
        /// Returns which type this driver constructor is intended to support.
        /// </summary>
        public override Type DeviceType { get { return typeof(TDevice); } }

    }

}
