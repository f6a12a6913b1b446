/*
 * Prepares a list of strings for selection with an initial selected index. Both are serialized,
 * and the index is not checked against the list length.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class SelectableItemListPrepareArgs : PrepareEventArgs
    {
        public SelectableItemListPrepareArgs()
        {
            StringList = new List<string>();
        }
        
        /// <summary>
        /// Keeps the caller's list itself, without copying it, and it can be null.
        /// </summary>
        public SelectableItemListPrepareArgs(List<string> stringList, int selectedIndex)
        {
            StringList = stringList;
            SelectedStringIndex = selectedIndex;
        }
        
        [DataMember]
        [ProtoMember(1)]
        public IReadOnlyList<string> StringList { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public int SelectedStringIndex { get; set; }
        
        /// <summary>
        /// string.Join throws when StringList is null, so this needs a non-null list, which the
        /// parameterless constructor provides.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " StringList entries : " + string.Join(", ", StringList) +
                ". Selected index : " + SelectedStringIndex.ToString();
        }
    }
}
