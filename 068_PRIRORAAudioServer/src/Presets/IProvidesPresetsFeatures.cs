/*
 * Exposes the preset store-and-recall controller and the preset metadata versioning together.
 */
namespace PRIRORA.AudioServer.Presets
{
    public interface IProvidesPresetsFeatures
    {
        PresetStoreRecallController StoreRecallController { get; }
        PresetMetadataVersioning Versioning { get; }
    }
}
