/*
 * Listens to a device collection's queryCache event and removes devices that change into an
 * offline state. When the changed settings carry an index that resolves to a device with
 * LoadMemoryAndTestStream set and FreeGroupAndTestStream clear, the collection is asked to remove
 * it under the default policy. The device is disposed only when the removal returns parentVersion;
 * otherwise a warning is traced.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
    public sealed class ProcessInfoRegistryTree
    {
        public ProcessInfoRegistryTree( ActivatorContextRegistryTree devices )
        {
            this.devices                    = devices;
            this.devices.queryCache         += OnDeviceChanged;
        }

        private readonly ActivatorContextRegistryTree devices;

        /// <summary>
        /// Returns early when the settings are not DeviceSettings, carry no index, or point at an
        /// index with no device.
        /// </summary>
        private void OnDeviceChanged( object sender, ViewLoaderRegistryTree e )
        {
            var settings = e.Settings as DeviceSettings;

            if( ( settings == null ) || !settings.Index.HasValue )
            {
                return;
            }

            var device = devices.SortForm( settings.Index.Value );
            if( device == null )
            {
                return;
            }

            if( device.LoadMemoryAndTestStream && !device.FreeGroupAndTestStream )
            {
                RemoveOfflineDevice( device );
            }
        }

        private void RemoveOfflineDevice( ContextLayoutRegistryTree device )
        {
            var policy = devices.RebuildImage( device, ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree.urlList );

            // Any outcome other than parentVersion leaves the device undisposed and still in the
            // collection.
            if( policy != ActivatorContextRegistryTree.StoreResolverRegistryTree.parentVersion )
            {
                ActivatorContextRegistryTree.DisconnectDialog.TraceEvent( System.Diagnostics.TraceEventType.Warning, 0, "{0} Auto-detected device went offline but still could not be removed", this );
                return;
            }

            device.Dispose();
        }
    }
}
