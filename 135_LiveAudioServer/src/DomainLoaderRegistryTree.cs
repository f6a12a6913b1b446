/*
 * Shared MEF part that exposes offline device settings as a snapshot and tracks unsaved changes.
 * Reading a snapshot goes through the exporter, loading one goes through the applicator, and
 * clearing goes through the configurer. Each SettingsChanged event from the exporter sets
 * DataChanged, which stays set until ResetDataChanged is called through the interface.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    [PartCreationPolicy ( CreationPolicy.Shared )]
    [Export]
    internal sealed class DomainLoaderRegistryTree : ISnapshotable<OfflineDeviceSettingsCollection> , ISnapshotable , IHasMutableData
    {
        [ImportingConstructor]
        private DomainLoaderRegistryTree ( OfflineDeviceSettingsExporter settingsExporter , IConfiguresOfflineDevices deviceConfigurer , IAppliesOfflineDevicesSettings settingsApplicator )
        {
            _offlineSettingsExporter = settingsExporter;
            _offlineDeviceConfigurer = deviceConfigurer;
            _offlineDeviceSettingsApplicator = settingsApplicator;

            // This subscription is what makes DataChanged track changes; the handler is never
            // detached.
            _offlineSettingsExporter.SettingsChanged += OfflineDeviceSettingsChanged;
        }

        readonly OfflineDeviceSettingsExporter _offlineSettingsExporter;
        readonly IConfiguresOfflineDevices _offlineDeviceConfigurer;
        readonly IAppliesOfflineDevicesSettings _offlineDeviceSettingsApplicator;

        bool _dataChanged;

        public bool DataChanged
        {
            get { return _dataChanged; }
            private set { _dataChanged = value; }
        }

        void IHasMutableData.ResetDataChanged ( )
        {
            DataChanged = false;
        }

        #region ISnapshotable<OfflineDeviceSettingsCollection> Members

        public void ClearSnapshotableData ( )
        {
            // Clears stored configurations through the configurer, not the exporter.
            _offlineDeviceConfigurer.DeleteAllConfigurations ( );
        }

        public OfflineDeviceSettingsCollection CurrentSnapshot
        {
            get
            {
                return _offlineSettingsExporter.Settings;
            }
        }

        /// <summary>
        /// Always reports success, so a failure inside ApplySettings shows up only as an exception.
        /// DataChanged is not reset here.
        /// </summary>
        public bool LoadSnapshot ( OfflineDeviceSettingsCollection snapshot )
        {
            _offlineDeviceSettingsApplicator.ApplySettings ( snapshot );
            return true;
        }

        #endregion

        private void OfflineDeviceSettingsChanged ( object sender , EventArgs e )
        {
            this.DataChanged = true;
        }
    }
}
