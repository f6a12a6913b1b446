/*
 * Singleton file manager for DanteUserSettings. The private constructor makes the static readonly
 * field, created at type initialization, the only instance.
 */
using PRIRORA.UIFramework.Sorter;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public sealed class DanteUserSettingsFileManager : UserSettingsFileManager<DanteUserSettings>
    {
        private static readonly DanteUserSettingsFileManager instance = new DanteUserSettingsFileManager();

        private DanteUserSettingsFileManager()
        {
        }

        public static DanteUserSettingsFileManager Instance => instance;
    }
}
