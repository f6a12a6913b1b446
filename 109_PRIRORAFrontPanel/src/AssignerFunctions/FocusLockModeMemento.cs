/*
 * Data-contract snapshot for the project that holds one serialized flag, IsControlTileLinked.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerFunctions
{
    [System.Runtime.Serialization.DataContract]
    public class FocusLockModeMemento : ProjectMemento
    {
        public FocusLockModeMemento()
        {
        }
        
        [System.Runtime.Serialization.DataMember]
        public bool IsControlTileLinked { get; set; }
    }
}
