/*
 * Builds one Live Dante Expansion device driver when the server runs on TALBEREN and adds it to a
 * domain group. The constructor stores the offline driver builder and queues the creation step on
 * the shared driver operation queue, so the driver is built later on that queue rather than during
 * composition. The queued step builds the driver from fixed settings, throws if no driver comes
 * back, keeps the result, and assigns the driver's network host address to the "DDR" group.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;

using PRIRORA.LiveDanteExpansion.Driver;

using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.UtilsLib;

using PRIRORA.Blacklight;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// The shared creation policy means composition makes a single instance, so the creation step
    /// is queued once per container.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddinResolverActivityQueue : ServerBootstrapComponent
    {
        /// <summary>
        /// Null outside TALBEREN; it is set only by the constructor and read only by CreateDriver.
        /// </summary>
        private readonly OfflineDeviceDriversBuilder? offlineDeviceDriversBuilder;
        
        /// <summary>
        /// Holds the built driver; once it is set, CreateDriver does nothing, so a repeated run
        /// never builds a second driver.
        /// </summary>
        private DanteDeviceDriver? liveDanteExpansionDriver;

        [ImportingConstructor]
        private AddinResolverActivityQueue(OfflineDeviceDriversBuilder offlineDeviceDriversBuilder,
                                       BlacklightPortDriversManager blacklightPortDriversManager)
        {
            //only runs on TALBEREN
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                // Outside TALBEREN the builder is never stored and no driver work is queued, so
                // CreateDriver must not run there.
                return;
            }

            this.offlineDeviceDriversBuilder = offlineDeviceDriversBuilder;

            liveDanteExpansionDriver = null;
            EnqueueDriverCreation();
        }

        /// <summary>
        /// The settings mark the device as added by hand, not autodetected, under a fixed name; the
        /// classification must not be null.
        /// </summary>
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

        private DomainsManager DomainsManager => CoreComponentsImporter.DomainsManager;

        private void EnqueueDriverCreation()
        {
            DriverOperationQueue.Instance.EnqueueAction(CreateDriver);
        }

        private void CreateDriver()
        {
            //create LDE driver
            if (liveDanteExpansionDriver == null)
            {
                // The builder is non-null here because CreateDriver is only queued after the TALBEREN
                // check has assigned it.
                var driver = offlineDeviceDriversBuilder!.BuildDeviceDriverFromSettings(CreateDeviceSettings(LiveDanteExpansionDeviceClassification.Instance));

                if (driver == null)
                {
                    throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
                }

                liveDanteExpansionDriver = driver;

                // The group is keyed by the driver's network host address, so this step can only
                // happen after the driver exists.
                DomainsManager.AssignToGroup(driver.NetHost.Address, new GroupingID("DDR"));
            }
        }
    }
}
