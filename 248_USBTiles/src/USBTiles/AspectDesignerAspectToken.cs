/*
 * Holds an optional XmlFileEventArgsAspectToken, set through the write-only AttachFile property,
 * and passes ReduceSelection's integer on to its SearchTeltanex method; while nothing is attached,
 * ReduceSelection does nothing.
 */
namespace USBTiles
{
    public class AspectDesignerAspectToken
    {
        private XmlFileEventArgsAspectToken queryID;

        public AspectDesignerAspectToken()
        {

        }

        public XmlFileEventArgsAspectToken AttachFile
        {
            set
            {
                queryID = value;
            }
        }

        public void ReduceSelection(int queryID)
        {
            if (this.queryID != null)
            {
                this.queryID.SearchTeltanex(queryID);
            }
        }
    }
}
