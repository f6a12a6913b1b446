/*
 * A sealed settings type with five boolean flags, each false until set, built on a generic
 * FileSerializableObject base.
 */
namespace PRIRORA.UtilsLib
{
    public sealed class MemoryEditor : PRIRORA.UtilsLib.FileSerializableObject<MemoryEditor>
    {
        public bool PretendOnAConsole { get; set; }
        public bool ShowEmbeddedSetupMenus { get; set; }
        public bool ConnectToDsp { get; set; }
        public bool DownloadDspCode { get; set; }
        public bool AllowTaCoAutoConnectAsEngineer { get; set; }
    }
}
