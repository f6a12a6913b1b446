/*
 * A constant enable state. The two shared instances each hold one XmlFileResolver value that never
 * changes after construction, so the change event keeps no handlers and never fires.
 */
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class PartitionStream : ConfigDesigner
    {
        public static readonly PartitionStream nextPropStore = new PartitionStream(XmlFileResolver.nextPropStore);
        public static readonly PartitionStream syncObjectCache = new PartitionStream(XmlFileResolver.syncObjectCache);

        private XmlFileResolver enableState;

        public PartitionStream(XmlFileResolver nextPropStore)
        {
            EnableState = nextPropStore;
        }

        public XmlFileResolver EnableState
        {
            get { return enableState; }
            private set { enableState = value; }
        }

        public event System.EventHandler wrapperDisposed
        {
            add { }
            remove { }
        }
    }
}
