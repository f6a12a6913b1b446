/*
 * Turns a ProjectItemMemento into bytes and back, and names its MementoSerializationScheme.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib.Interfaces
{
    public interface IMementoSerializer
    {
        byte[]                Serialize(ProjectItemMemento memento);
        ProjectItemMemento    Deserialize(byte[] data);
        MementoSerializationScheme Scheme { get; }
    }
}
