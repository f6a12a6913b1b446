/*
 * Provides a shared MEF factory that builds drivers for the "Generic" classification. MEF injects
 * the classification and a ResourceImporter into the constructor. CreateDevice then passes the
 * stored importer, together with the host and index, into each new TreeNodeTokenActivityService.
 */
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

using System;

using System.ComponentModel.Composition;

namespace GenericDanteDevice
{
    [Export(typeof(DeviceDriverFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PathOptionsActivityService : DeviceDriverFactory
    {
        [ImportingConstructor]
        PathOptionsActivityService(ConnectionDictionaryActivityService deviceClassification, ResourceImporter resources)
        {
            _deviceClassification = deviceClassification;
            _resources = resources;
        }

        public override DanteDeviceClassification DeviceClassification { get { return _deviceClassification; } }
        /// <summary>
        /// Names the same class that CreateDevice constructs, so the two should stay in step.
        /// </summary>
        public override Type DeviceType { get { return typeof(TreeNodeTokenActivityService); } }

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new TreeNodeTokenActivityService(host, indexOnHost, _resources);
        }

        readonly DanteDeviceClassification _deviceClassification;
        readonly ResourceImporter _resources;
    }
}
