using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using DeviceSettings = PRIRORA.NetworkTypes.IODevice.DeviceSettings;

namespace LiveAudioServer
{
    /// <summary>
    /// Creates an offline Live Dante Expansion device when running on TALBEREN
    /// and gives it a "DDR" grouping ID.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class TextFileStackOutlineAttribute : ServerBootstrapComponent
    {
        #region Private Fields

        private readonly OfflineDeviceDriversBuilder mOfflineDevicesBuilder;
        private DanteDeviceDriver mOfflineDeviceDriver;

        #endregion
        
        #region Constructor

        [ImportingConstructor]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "This is used by MEF to create instances")]
        private TextFileStackOutlineAttribute(OfflineDeviceDriversBuilder offlineDevicesBuilder, BlacklightPortDriversManager portDriversManager)
        {
            // Outside TALBEREN nothing is built and the builder field stays null.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }

            mOfflineDevicesBuilder = offlineDevicesBuilder;
            mOfflineDeviceDriver = null;

            // Creation is deferred to the driver operation queue rather than done inside MEF
            // construction.
            QueueOfflineDeviceCreation();
        }

        #endregion


        #region Convenience Properties

        private DomainsManager DomainsManager
        {
            get { return CoreComponentsImporter.DomainsManager; }
        }

        #endregion

        #region Private Functions

        private static DeviceSettings CreateDeviceSettings(LiveDanteExpansionDeviceClassification deviceClassification)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");

            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = "TALBEREN LDE",
                WasAutodetected = false
            };
        }

        private void QueueOfflineDeviceCreation()
        {
            DriverOperationQueue.Instance.EnqueueAction(CreateOfflineDevice);
        }


        /// <summary>
        /// Creates an offline Live Dante Expansion device and gives it a "DDR" grouping ID.
        /// This is called from a driver operation queue.
        /// </summary>
        private void CreateOfflineDevice()
        {
            // Guards against building a second device if the action runs more than once.
            if (mOfflineDeviceDriver == null)
            {
                DanteDeviceDriver offlineDeviceDriver =
                    mOfflineDevicesBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(LiveDanteExpansionDeviceClassification.Instance));

                if (offlineDeviceDriver == null)
                {
                    // A missing driver is fatal instead of silently leaving TALBEREN without the
                    // device.
                    throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
                }
                mOfflineDeviceDriver = offlineDeviceDriver;

                // Grouped only after the driver is stored, so a failure here will not cause a
                // second build.
                DomainsManager.AssignToGroup(offlineDeviceDriver.NetHost.Address, new GroupingID("DDR"));
            }
        }
        #endregion
    }
}
