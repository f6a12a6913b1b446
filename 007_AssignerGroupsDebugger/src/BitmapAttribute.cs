/*
 * Implements StreamList by keeping the root node type and integer id it was built with, and
 * passing both to the shared GroupDebugger's SortAssistant when ShowNetwork runs.
 */
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger
{
    class BitmapAttribute : StreamList
    {
        public BitmapAttribute(RootNodeType ct, int guid)
        {
            RootNodeType = ct;
            NodeGuid = guid;
        }

        private RootNodeType RootNodeType { get; set; }
        private int NodeGuid { get; set; }

        public void ShowNetwork() =>
            Singleton<GroupDebugger>.Instance.SortAssistant(RootNodeType, NodeGuid);

    }
}
