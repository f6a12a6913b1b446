/*
 * Reports MADI sync-source availability to MEF consumers through a single shared part, whose
 * availability comes from a monitor built once over the card controller's MADI port drivers.
 */
namespace Madi.GenericControl
{
    using PRIRORA.BulkIO;
    using PRIRORA.ConsoleIO;
    using PRIRORA.Madi;
    using PRIRORA.Madi.GenericControl;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(IProvidesSyncSourceAvailability)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DriveStackDatabaseEditor : IProvidesSyncSourceAvailability
    {
        private readonly MadiSyncSourcesMonitor firstLog;

        [ImportingConstructor]
        private DriveStackDatabaseEditor([Import] GlobalMadiBufferCardsController outputID)
        {
            // Flattens the primary drivers of every port range controller into one sequence; the
            // typed range variable casts each element to MadiPortDriver, so any other type throws
            // during enumeration.
            firstLog = new MadiSyncSourcesMonitor(
                from MadiPortDriver device in (from megDevice in outputID.MadiPortRangeControllers select megDevice.MadiPortRangeDriver.PrimaryMadiPortDrivers).SelectMany(drivers => drivers)
                select device);
        }

        public PRIRORA.NetworkTypes.SyncSource SyncSource => PRIRORA.NetworkTypes.SyncSource.MADI;

        /// <summary>
        /// Returns the monitor built in the constructor.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability => firstLog;
    }
}
