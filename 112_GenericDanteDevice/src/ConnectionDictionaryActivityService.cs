/*
 * Provides the device classification named "Generic" as a single shared MEF part, passing that
 * name to the base class.
 */
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;

namespace GenericDanteDevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DanteDeviceClassification))]
    [Export]
    internal sealed class ConnectionDictionaryActivityService : DanteDeviceClassification
    {
        public const string ODeviceName = "Generic";

        [ImportingConstructor]
        public ConnectionDictionaryActivityService() : base(ODeviceName) { }
    }
}
