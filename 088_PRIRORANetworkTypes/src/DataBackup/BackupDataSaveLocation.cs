/*
 * Backup destinations: the default or a named local directory, or a local or remote zip file.
 */
namespace PRIRORA.NetworkTypes.DataBackup
{
    public enum BackupDataSaveLocation
    {
        DefaultDirectory,
        LocalNamedDirectory,
        LocalZipFile,
        RemoteZipFile
    }
}
