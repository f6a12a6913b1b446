/*
 * Keeps the root node type given at construction and, when ShowNetwork is called, passes it to the
 * GroupDebugger singleton's ToggleReference.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    class FileEditor : StreamList
    {
        public FileEditor(RootNodeType rootNodeType)
        {
            RootNodeType = rootNodeType;
        }

        private RootNodeType RootNodeType { get; set; }

        public void ShowNetwork()
        {
            Singleton<GroupDebugger>.Instance.ToggleReference(RootNodeType);
        }
    }
}
