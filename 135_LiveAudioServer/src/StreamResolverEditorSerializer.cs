/*
 * On the TALBEREN environment, it queues the creation of one offline Live Dante Expansion device
 * driver, built from fixed settings by the offline drivers builder. Once built, the driver's host
 * address is assigned to the "DDR" group in the domains manager. Off TALBEREN, the constructor
 * returns at once and nothing is queued or built. The work runs through the driver operation
 * queue, not in the constructor.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class StreamResolverEditorSerializer : ServerBootstrapComponent
    {
        private readonly OfflineDeviceDriversBuilder deviceDriversBuilder;
        /// <summary>
        /// Stays null off TALBEREN; on TALBEREN it is set once the queued creation succeeds.
        /// </summary>
        private DanteDeviceDriver? liveDanteExpansionDriver;

        [ImportingConstructor]
        private StreamResolverEditorSerializer(OfflineDeviceDriversBuilder offlineDeviceDriversBuilder, BlacklightPortDriversManager blacklightPortDriversManager)
        {
            // Off TALBEREN nothing is built and the builder stays null, so no offline device is ever
            // queued.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }

            this.deviceDriversBuilder = offlineDeviceDriversBuilder;

            liveDanteExpansionDriver = null;

            // Despite its name, this is called from the constructor and only enqueues the action.
            // The driver is built later, when the queue runs it.
            AfterServerBootstrapCompleted();
        }

        private static DeviceSettings CreateDeviceSettings(LiveDanteExpansionDeviceClassification offlineDeviceClassification)
        {
            // A null classification fails the assertion. The settings give the device a fixed name
            // and mark it as not autodetected.
            PriroraAssert.Assert(offlineDeviceClassification != null, "deviceClassification != null");
            return new DeviceSettings
                   {
                       Classification = offlineDeviceClassification,
                       Name = "TALBEREN LDE",
                       WasAutodetected = false
                   };
        }

        private DomainsManager DomainsManager => CoreComponentsImporter.DomainsManager;

        private void AfterServerBootstrapCompleted()
        {
            DriverOperationQueue.Instance.EnqueueAction(CreateLiveDanteExpansionDevice);
        }

        private void CreateLiveDanteExpansionDevice()
        {
            // The null check makes the action do nothing once a driver exists, so it builds at
            // most one driver.
            if (liveDanteExpansionDriver == null)
            {
                var result = deviceDriversBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(LiveDanteExpansionDeviceClassification.Instance));
                if (result == null)
                {
                    // A null build result throws from the queued action and leaves the field null.
                    throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
                }
                
                liveDanteExpansionDriver = result;
                // Grouping happens only after a successful build, keyed by the driver's net host
                // address.
                DomainsManager.AssignToGroup(liveDanteExpansionDriver.NetHost.Address, new GroupingID("DDR"));
            }
        }
    }
}
