/*
 * Its constructor creates an AssemblySet instance and discards the result.
 */
namespace PRIRORA.AudioServer
{
    public class BackupFunctions : PRIRORA.UtilsLib.Singleton<BackupFunctions>
    {
        public BackupFunctions()
        {
            new global::AudioServer.AssemblySet();
        }
    }
}
