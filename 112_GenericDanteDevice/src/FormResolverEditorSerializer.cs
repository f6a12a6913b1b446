/*
 * Declares the device classification captioned "Generic"; the driver's attribute reuses the
 * constant caption.
 */
using PRIRORA.TempestDante.IODevice;

namespace GenericDanteDevice
{
    internal sealed class FormResolverEditorSerializer : DanteDeviceClassification
    {
        public const string caption = "Generic";

        public FormResolverEditorSerializer()
            : base( caption )
        {
        }
    }
}
