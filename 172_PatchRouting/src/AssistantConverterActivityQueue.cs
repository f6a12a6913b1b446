using PRIRORA.UtilsLib;
using System.Linq;
using System.Text;

namespace PatchRouting
{
    /// <summary>
    /// A patch: a destination channel and the source routed to it
    /// </summary>
    /// <remarks>
    /// A patch has two parts, a To and a From.  The To part holds the information of the destination side,
    /// and the From part holds the information of the source side.
    /// </remarks>
    internal class AssistantConverterActivityQueue
    {
        private readonly MenuItemDictionaryActivityQueue source;
        private readonly SymbolSerializerActivityQueue destination;

        public AssistantConverterActivityQueue(SymbolSerializerActivityQueue destination, MenuItemDictionaryActivityQueue source)
        {
            // A patch needs a destination; the source may be null when nothing is routed.
            PriroraAssert.Assert(destination != null);
            this.destination = destination;
            this.source = source;
        }

        public MenuItemDictionaryActivityQueue Source { get { return source; } }
        public SymbolSerializerActivityQueue Destination { get { return destination; } }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{Destination: ");
            sb.Append(Destination);
            sb.Append("; Source: ");
            // A null source prints as empty text.
            sb.Append(Source);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
