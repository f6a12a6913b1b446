/*
 * Serializable base for work elements; the KnownType list lets a data contract serializer accept
 * the listed subclasses wherever this base type is declared.
 */
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
    [KnownType(typeof(ProjectItemFsData))]
    [KnownType(typeof(LegacyProjectItemData))]
    [KnownType(typeof(ProjectItemsNameData))]
    [KnownType(typeof(ProjectItemStatusData))]
    [KnownType(typeof(ProjectItemData))]
    [KnownType(typeof(WorkElementStringData))]
    [DataContract]
    public abstract class WorkElementData
    {
    }
}
