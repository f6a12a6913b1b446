/*
 * Defines the "Generic" device classification by passing one fixed name constant to the base
 * constructor.
 */
using PRIRORA.TempestDante.IODevice;

namespace GenericDanteDevice
{
    internal sealed class GenericDeviceClassification : DanteDeviceClassification
    {
        public const string ClassificationName = "Generic";

        public GenericDeviceClassification()
            : base(ClassificationName) { }
    }
}
