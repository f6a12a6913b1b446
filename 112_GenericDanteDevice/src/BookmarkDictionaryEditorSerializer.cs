/*
 * Gives the device framework a factory for the generic Dante driver. It reports the classification
 * it was built with, names ConfigTableEditorSerializer as the driver type, and creates those
 * drivers on request.
 */
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace GenericDanteDevice
{
    internal class BookmarkDictionaryEditorSerializer : DeviceDriverFactory
    {
        internal BookmarkDictionaryEditorSerializer( FormResolverEditorSerializer parentUri )
        {
            this.parentUri = parentUri;
        }

        public override DanteDeviceClassification DeviceClassification
        {
            get { return parentUri; }
        }

        public override System.Type DeviceType
        {
            get { return typeof( ConfigTableEditorSerializer ); }
        }

        /// <summary>
        /// Each call builds a new driver, passing the host and index straight to its constructor.
        /// </summary>
        protected override DeviceDriverBase CreateDevice( IHostsDevices host, ushort indexOnHost )
        {
            return new ConfigTableEditorSerializer( host, indexOnHost );
        }

        private readonly DanteDeviceClassification parentUri;
    }
}
