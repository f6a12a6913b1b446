/*
 * Enumerates where a setting's value is persisted, including not at all.
 */
namespace PRIRORA.AudioServer.Common.Settings
{
    public enum SettingsStorageClass
    {
        ShowfileStorage,
        ConsoleStorage,
        NoStorage,
        SnapshotStorage,
        MementoFileStorage,
    }
}
