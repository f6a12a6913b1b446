/*
 * Implements StreamList by keeping the root node type and integer id it was built with, and
 * passing both to the shared GroupDebugger's OpenToolbar when ShowNetwork runs.
 */
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger
{
    class PluginAttribute : StreamList
    {
        public PluginAttribute(RootNodeType ct, int guid)
        {
            RootNodeType = ct;
            NodeGuid = guid;
        }

        private RootNodeType RootNodeType { get; set; }
        private int NodeGuid { get; set; }

        public void ShowNetwork() =>
            Singleton<GroupDebugger>.Instance.OpenToolbar(RootNodeType, NodeGuid);

    }
}
