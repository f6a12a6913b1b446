/*
 * Defines the "Generic" Dante device classification and a driver factory that reports it and
 * builds GenericDeviceDriver instances for a given host and index on that host. The factory keeps
 * the classification passed to its constructor and reports typeof(GenericDeviceDriver) as its
 * device type, matching what CreateDevice constructs.
 */
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace GenericDanteDevice
{
    internal sealed class GenericDeviceClassification : DanteDeviceClassification
    {
        /// <summary>
        /// GenericDeviceDriver's DeviceClassification attribute uses this constant, so the driver
        /// and the classification share one name.
        /// </summary>
        public const string ClassificationName = "Generic";

        public GenericDeviceClassification()
            : base(ClassificationName)
        {
        }
    }

    internal class GenericDeviceDriverFactory : DeviceDriverFactory
    {
        public override DanteDeviceClassification DeviceClassification
        {
            get { return classification; }
        }

        internal GenericDeviceDriverFactory(GenericDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override System.Type DeviceType
        {
            get { return typeof (GenericDeviceDriver); }
        }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new GenericDeviceDriver(host, indexOnHost);
        }

        private readonly DanteDeviceClassification classification;
    }
}
