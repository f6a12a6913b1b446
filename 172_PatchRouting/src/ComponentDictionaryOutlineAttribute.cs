/*
 * Pairs a required destination with a source that may be null to form one route, and the
 * constructor asserts only the destination. ToString renders "{Destination: id,name; Source:
 * id,name,type}". A null source leaves nothing after "Source: ", because StringBuilder appends
 * nothing for a null object.
 */
using System.Text;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class ComponentDictionaryOutlineAttribute
    {
        private readonly PartitionInfoOutlineAttribute source;
        private readonly ControlSetOutlineAttribute destination;
        
        public ComponentDictionaryOutlineAttribute(ControlSetOutlineAttribute destination, PartitionInfoOutlineAttribute source)
        {
            PriroraAssert.Assert(destination != null);
            this.destination = destination;
            // Source is stored without a check; the CSV writer puts empty cells in its place when
            // it is null.
            this.source = source;
        }
        
        public PartitionInfoOutlineAttribute Source
        {
            get
            {
                return source;
            }
        }

        public ControlSetOutlineAttribute Destination
        {
            get
            {
                return destination;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{Destination: ");
            sb.Append(this.Destination);
            sb.Append("; Source: ");
            sb.Append(this.Source);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
