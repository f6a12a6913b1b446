/*
 * Abstract source of the current preset data major and minor versions.
 */
namespace PRIRORA.AudioServer.Presets
{
    public abstract class PresetMetadataVersioning
    {
        public abstract int CurrentMajorVersion { get; }
        public abstract int CurrentMinorVersion { get; }
    }
}
