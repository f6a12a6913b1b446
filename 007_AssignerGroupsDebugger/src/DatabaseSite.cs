/*
 * Stores a root node type and an integer given at construction, and on ConnectToolbox passes both
 * to CloneAspect on the GroupDebugger instance that Singleton exposes.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal class DatabaseSite : DriveConverter
    {
        private RootNodeType captionID;
        private int firstAddress;
        
        /// <summary>
        /// The setters are private and only this constructor calls them, so every ConnectToolbox
        /// call forwards the same pair.
        /// </summary>
        public DatabaseSite(RootNodeType captionID, int firstAddress)
        {
            RootNodeType = captionID;
            NodeGuid = firstAddress;
        }

        private RootNodeType RootNodeType
        {
            get => captionID; 
            set => captionID = value;
        }
        
        private int NodeGuid
        {
            get => firstAddress;
            set => firstAddress = value;
        }

        public void ConnectToolbox() => Singleton<GroupDebugger>.Instance.CloneAspect(RootNodeType, NodeGuid);
    }
}
