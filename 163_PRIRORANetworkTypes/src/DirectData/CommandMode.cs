/*
 * Idle or busy states reported through IProjectClient.NotifyCommandModeChange.
 */
namespace PRIRORA.NetworkTypes.DirectData
{
    public enum CommandMode
    {
        Idle, BusyLoadingOrClearing, BusySaving
    }
}
