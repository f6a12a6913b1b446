/*
 * Command object that stores a root node type and node id, then passes both to AddOutline on the
 * shared GroupDebugger instance when BuildAssistant runs.
 */
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger
{
    class FormManager : ActivityConverter
    {
        public FormManager(RootNodeType queryHeader, int currentKeywords)
        {
            RootNodeType = queryHeader;
            NodeGuid = currentKeywords;
        }

        private RootNodeType RootNodeType { get; set; }
        private int NodeGuid { get; set; }

        public void BuildAssistant()
        {
            Singleton<GroupDebugger>.Instance.AddOutline(RootNodeType, NodeGuid);
        }
    }
}
