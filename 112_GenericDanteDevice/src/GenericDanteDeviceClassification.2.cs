/*
 * Defines the classification named "Generic" and passes that constant name to the base Dante
 * device classification.
 */
using PRIRORA.TempestDante.IODevice;

namespace GenericDanteDevice
{
    /// <summary>
    /// A <see cref="DanteDeviceClassification"/> for the <see cref="GenericDanteDriver"/>.
    /// </summary>
    internal sealed class GenericDanteDeviceClassification : DanteDeviceClassification
    {
        /// <summary>
        /// Holds the same literal that GenericDanteDriver's DeviceClassification attribute uses.
        /// </summary>
        public const string ClassificationName = "Generic";

        public GenericDanteDeviceClassification()
            : base(GenericDanteDeviceClassification.ClassificationName)
        {
        }
    }
}
