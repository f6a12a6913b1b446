/*
 * Base factory for ServerEditor objects. AttachFile has the subclass create an editor, then sets
 * its local read-only flag from the first ReadOnlyAttribute among the given objects.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PRIRORA.IODevice
{
    public abstract class TeltanexDictionary
    {
        protected abstract ServerEditor DeployCommand(AssistantInfo queryID, object[] activeFont);

        internal ServerEditor AttachFile(AssistantInfo queryID, object[] activeFont)
        {
            return ReduceSelection(DeployCommand(queryID, activeFont), activeFont);
        }

        static ServerEditor ReduceSelection(ServerEditor queryID, IEnumerable<object> activeFont)
        {
            ReadOnlyAttribute roa =
                activeFont.OfType<ReadOnlyAttribute>().FirstOrDefault();
            // With no ReadOnlyAttribute, or one whose IsReadOnly is false, the editor stays
            // writable.
            queryID.IsLocallyReadOnly = roa != null && roa.IsReadOnly;
            return queryID;
        }
    }
}
