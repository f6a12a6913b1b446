/*
 * Contract with two PresetUISection properties and a method taking a Snapshot.
 */
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;

namespace AudioServer;

internal interface XmlFileType
{
    PresetUISection TransformFrom { get; }
    PresetUISection TransformTo { get; }
    void Transform(Snapshot snapshot);
}
