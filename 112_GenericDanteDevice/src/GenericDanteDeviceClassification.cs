/*
 * Defines the Generic device classification by passing the shared model name constant to the base
 * class.
 */
using PRIRORA.TempestDante.IODevice;

namespace GenericDanteDevice
{
    internal sealed class GenericDanteDeviceClassification : DanteDeviceClassification
    {
        public const string TheModelName = "Generic";

        public GenericDanteDeviceClassification()
            :base(TheModelName)
        { }
    }
}
