using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    //Pane displaying the group tree for a given root node type
    internal class ConnectionInvoker : XmlFileToken
    {
        //The RootNodeType for this tree
        private RootNodeType rootNodeType;

        public ConnectionInvoker(RootNodeType nodeType)
        {
            RootNodeType = nodeType;
        }

        //The RootNodeType for this tree
        private RootNodeType RootNodeType
        {
            get
            {
                return rootNodeType;
            }
            set
            {
                rootNodeType = value;
            }
        }

        //Make the Debugger request a root node
        public void RebuildServer()
        {
            // The request goes through the shared GroupDebugger singleton for this pane's root
            // type, so all panes use one debugger instance.
            Singleton<GroupDebugger>.Instance.QuotePackage(RootNodeType);
        }
    }
}
