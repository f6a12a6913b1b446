/*
 * Holds the root node type chosen at construction and, when PublishSelection is called, passes it
 * to CloseSelection on the shared GroupDebugger instance; the type cannot change after
 * construction because its setter is private.
 */
namespace AssignerGroups.Debugger
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.UtilsLib;

    
    
    internal class StubFactory : DatabaseAttribute
    {
        private RootNodeType rootNodeType;

        public StubFactory(RootNodeType rootNodeType)
        {
            this.RootNodeType = rootNodeType;
        }

        private RootNodeType RootNodeType
        {
            get
            {
                return this.rootNodeType;
            }

            set
            {
                rootNodeType = value;
            }
        }

        public void PublishSelection()
        {
            Singleton<GroupDebugger>.Instance.CloseSelection(this.RootNodeType);
        }
    }
}
