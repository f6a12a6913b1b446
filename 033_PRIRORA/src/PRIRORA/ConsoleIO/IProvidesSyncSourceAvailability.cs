/*
 * Pairs a sync source with an integer resource availability provider for it.
 */
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;


namespace PRIRORA.ConsoleIO
{
  public interface IProvidesSyncSourceAvailability
  {
    SyncSource SyncSource { get; }

    IProvidesResourceAvailability<int> ResourceAvailability { get; }
  }
}
