/*
 * Turns stored offline device settings into devices in the setup. For each entry, its linked
 * device settings go to the domain manager, which returns a driver. That driver is then added
 * through the device adder, along with the flag saying whether the linked device was ever browsed.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export( typeof( IAppliesOfflineDevicesSettings ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class OfflineDevicesSettingsApplier : IAppliesOfflineDevicesSettings
    {
        [ImportingConstructor]
        private OfflineDevicesSettingsApplier( OutlineTreeDirectoryManager domainManager, 
                                               BookmarkTableLineContext deviceAdder )
        {
            this.domainManager = domainManager;
            this.deviceAdder = deviceAdder;
        }

        public void ApplySettings( OfflineDeviceSettingsCollection settings )
        {
            // The bulk overload drops each result, so entries that produce null are skipped
            // without notice.
            foreach( OfflineDeviceSettings offlineDeviceSettings in settings )
                ApplySettings( offlineDeviceSettings );    
        }

        public ISpecifiesOfflineDevice ApplySettings( OfflineDeviceSettings offlineDeviceSettings )
        {
            DeviceSettings deviceSettings = offlineDeviceSettings.LinkedDeviceSettings;
            // A null from either step means nothing is added and the caller gets null.
            if( deviceSettings == null ) return null;

            DanteDeviceDriver device = domainManager.ReplaceDomain( deviceSettings );
            if( device == null ) return null;

            return deviceAdder.AddDanteDevice( device, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed );
        }

        private readonly OutlineTreeDirectoryManager domainManager;
        private readonly BookmarkTableLineContext deviceAdder;
    }
}
