/*
 * Creates one Live Dante Expansion driver when running on TALBEREN and does nothing elsewhere. The
 * constructor queues creation on the shared driver operation queue. When the queued action runs,
 * it builds the driver offline from fixed device settings and assigns the driver's network host
 * address to the "DDR" group. The null check on _driver stops a second build if the action runs
 * again after a successful one.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.Blacklight;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Provides a singleton service to allow bootstrapping a createing and registering a LiveDanteExpansionDriver on TALBEREN.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class TalberenLiveDanteExpansionDriverBootstrapper : ServerBootstrapComponent
    {
        #region Constructors

        [ImportingConstructor]
        private TalberenLiveDanteExpansionDriverBootstrapper(OfflineDeviceDriversBuilder offlineDeviceDriversBuilder, BlacklightPortDriversManager blacklightPortDriversManager)
        {
            // Outside TALBEREN the part does nothing, and its fields stay unset.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }

            _offlineDeviceDriversBuilder = offlineDeviceDriversBuilder;
            // Null marks the driver as not yet built, which CreateDriver checks.
            _driver = null;

            // Creation is deferred to the driver operation queue instead of running inside the
            // constructor.
            EnqueueDriverCreation();
        }

        #endregion

        #region local methods

        /// <summary>
        /// The settings mark the device as configured, not autodetected, under a fixed name. The
        /// classification must not be null.
        /// </summary>
        private static DeviceSettings CreateDeviceSettings(LiveDanteExpansionDeviceClassification deviceClassification)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");

            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = "TALBEREN LDE",
                WasAutodetected = false,
            };
        }

        #endregion

        #region object handling

        private DomainsManager DomainsManager => CoreComponentsImporter.DomainsManager;

        private void EnqueueDriverCreation()
        {
            DriverOperationQueue.Instance.EnqueueAction(CreateDriver);
        }

        private void CreateDriver()
        {
            if (_driver == null)
            {
                // A null result throws ApplicationException and leaves _driver null, so a later
                // run would try again.
                var createdDriver = _offlineDeviceDriversBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(LiveDanteExpansionDeviceClassification.Instance));
                if (createdDriver == null)
                {
                    throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
                }

                _driver = createdDriver;

                // The group is assigned only after the driver is stored, and only on the first
                // successful build.
                DomainsManager.AssignToGroup(_driver.NetHost.Address, new GroupingID("DDR"));
            }
        }

        #endregion

        #region non-atomic fields

        private readonly OfflineDeviceDriversBuilder _offlineDeviceDriversBuilder;

        private DanteDeviceDriver _driver;

        #endregion
    }
}
