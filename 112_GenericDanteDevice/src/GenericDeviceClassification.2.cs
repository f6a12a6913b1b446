/*
 * Builds the base classification from the Manufacturer constant below.
 */
using PRIRORA.TempestDante.IODevice;

namespace GenericDanteDevice
{
    /// <summary>Classification of the generic devices.</summary>
    internal sealed class GenericDeviceClassification : DanteDeviceClassification
    {
        /// <summary>Constructor.</summary>
        public GenericDeviceClassification() : base(Manufacturer)
        {
        }

        #region Constants

        /// <summary>
        /// The driver's DeviceClassification attribute uses this same constant, so the
        /// classification and the driver name the same manufacturer.
        /// </summary>
        public const string Manufacturer = "Generic";

        #endregion
    }
}
