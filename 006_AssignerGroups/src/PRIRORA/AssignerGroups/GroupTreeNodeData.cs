/*
 * Serializable node payload passed to debugger clients. The KnownType list names the derived
 * payload types that the data contract serializer accepts where this type is declared, and only
 * Guid is a data member here. CompareTo orders nodes by GetName, case-insensitively and
 * culture-invariantly; the base name is empty, so two base instances compare as equal.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    [DataContract]
    [KnownType(typeof(GtContGroupSimpleNodeData))]
    [KnownType(typeof(GtContGroupsSimpleNodeData))]
    [KnownType(typeof(GtContSimpleNodeData))]
    [KnownType(typeof(GtFuncDetailedNodeData))]
    [KnownType(typeof(GtFuncGroupsSimpleNodeData))]
    [KnownType(typeof(GtFuncGroupDetailedNodeData))]
    [KnownType(typeof(GtNodeDetailedData))]
    [KnownType( typeof(GtFuncGroupSimpleNodeData))]
    [KnownType(typeof(GtFuncSimpleNodeData))]
    [KnownType(typeof(GtNodeChildData))]
    [KnownType(typeof(GtRootNodeData))]
    // This class is the base class for all group tree node data classes
    public class GroupTreeNodeData : IComparable<GroupTreeNodeData>
    {
        [DataMember]
        public int Guid { get; private set; }

        public GroupTreeNodeData(int guid)
        {
            Guid = guid;
        }

        public int CompareTo(GroupTreeNodeData other)
        {
            string thisName = GetName();
            // other must not be null, because GetName is called on it directly.
            string otherName = other.GetName();
            return string.Compare(thisName, otherName, StringComparison.InvariantCultureIgnoreCase);
        }

        public override string ToString()
        {
            return string.Format("{0}: Guid={1}", GetType(), Guid);
        }

        protected virtual string GetName()
        {
            return string.Empty;
        }
    }
}
