/*
 * Exported through MEF as the single shared IProvidesSyncSourceAvailability for the BlacklightPort
 * sync source. Its availability comes from a BlacklightSyncSourcesMonitor built over the primary
 * drivers that the drivers manager holds at construction.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

namespace Blacklight.GenericControl
{
  [Export(typeof(IProvidesSyncSourceAvailability))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class BlacklightSyncSourceAvailabilityProvider : IProvidesSyncSourceAvailability
  {
    private readonly BlacklightSyncSourcesMonitor syncSourcesMonitor;

    [ImportingConstructor]
    private BlacklightSyncSourceAvailabilityProvider(BlacklightPortDriversManager driversManager, GlobalBlacklightController globalController)
    {
      // OfType keeps only primary drivers, and ToArray fixes the set at construction; drivers
      // added to the manager later are not monitored.
      PrimaryBlacklightPortDriver[] primaryDrivers = driversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();

      syncSourcesMonitor = new BlacklightSyncSourcesMonitor(primaryDrivers);
    }

    public SyncSource SyncSource
    {
      get
      {
        return SyncSource.BlacklightPort;
      }
    }

    public PRIRORA.BulkIO.IProvidesResourceAvailability<int> ResourceAvailability
    {
      get
      {
        // The monitor itself is returned as the availability source, so callers see whatever it
        // reports live.
        return syncSourcesMonitor;
      }
    }
  }
}
