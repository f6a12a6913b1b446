/*
 * Command object that captures a root node type and node id at construction and, when
 * BuildAssistant runs, hands them to ReduceToolbar on the shared GroupDebugger singleton.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    class ProcessContext : ActivityConverter
    {
        public ProcessContext(RootNodeType queryHeader, int currentKeywords)
        {
            RootNodeType = queryHeader;
            NodeGuid = currentKeywords;
        }

        private RootNodeType RootNodeType { get; set; }
        private int NodeGuid { get; set; }

        public void BuildAssistant()
        {
            Singleton<GroupDebugger>.Instance.ReduceToolbar(RootNodeType, NodeGuid);
        }
    }
}
