using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Indicates that the user has requested that a specified Sofk Key function slots be given a new name.
    /// </summary>
    [DataContract]
    public class SoftKeyRenameFunctionSlotEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Index selects the slot to rename and newName is its new label. Both are carried
        /// unchanged as data members.
        /// </summary>
        public SoftKeyRenameFunctionSlotEventArgs(int index, string newName)
            : base()
        {
            Index = index;
            Name = newName;
        }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
