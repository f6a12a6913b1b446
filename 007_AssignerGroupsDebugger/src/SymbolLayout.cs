/*
 * Stores a root node type and a node id. ConnectToolbox passes both to the GroupDebugger
 * singleton's NavigateAddin, which selects a specific node under that root.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
namespace AssignerGroups.Debugger {
    
    
    internal class SymbolLayout : DriveConverter {
        
        private RootNodeType rootNodeType;

        private int nodeGuid;

        public SymbolLayout(RootNodeType rootNodeType, int nodeGuid) {
            RootNodeType = rootNodeType;
            NodeGuid = nodeGuid;
        }

        private RootNodeType RootNodeType {
            get {
                return rootNodeType;
            }
            set {
                rootNodeType = value;
            }
        }

        private int NodeGuid {
            get {
                return nodeGuid;
            }
            set {
                nodeGuid = value;
            }
        }

        /// <summary>
        /// Uses the values fixed in the constructor. They cannot change later, because both setters
        /// are private and only the constructor calls them.
        /// </summary>
        public void ConnectToolbox() {
            Singleton<GroupDebugger>.Instance.NavigateAddin(RootNodeType, NodeGuid);
        }
    }
}
