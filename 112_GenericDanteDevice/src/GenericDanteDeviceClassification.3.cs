/*
 * A single shared classification object, exported under both its base type and its own type, which
 * passes the model name "Generic" to DanteDeviceClassification.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace GenericDanteDevice
{
    /// <summary>
    /// Used to identify the 'GenericDanteDevice' device
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DanteDeviceClassification))]
    [Export]
    sealed class GenericDanteDeviceClassification : DanteDeviceClassification
    {
        /// <summary>
        /// Same value as the literal in GenericDanteDeviceDriver's DeviceClassification attribute.
        /// </summary>
        public const string DeviceModelName = "Generic";

        [ImportingConstructor]
        public GenericDanteDeviceClassification(): base(DeviceModelName)
        {
        }
    }
}
