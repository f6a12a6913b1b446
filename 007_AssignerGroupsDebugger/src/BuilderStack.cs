/*
 * Stores a root node type and, when ConnectToolbox runs, passes it to the GroupDebugger
 * singleton's AttachForm.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
namespace AssignerGroups.Debugger {
    
    
    internal class BuilderStack : DriveConverter {
        
        private RootNodeType rootNodeType;

        public BuilderStack(RootNodeType rootNodeType) {
            RootNodeType = rootNodeType;
        }

        private RootNodeType RootNodeType {
            get {
                return rootNodeType;
            }
            set {
                rootNodeType = value;
            }
        }

        /// <summary>
        /// Can be called more than once; each call repeats the AttachForm request.
        /// </summary>
        public void ConnectToolbox() {
            Singleton<GroupDebugger>.Instance.AttachForm(RootNodeType);
        }
    }
}
