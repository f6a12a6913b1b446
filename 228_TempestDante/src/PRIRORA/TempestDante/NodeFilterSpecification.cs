/*
 * Keeps a private copy of the given node filters, unaffected by later edits to the caller's array,
 * and exposes them as a sequence.
 */
using System.Linq;
using System.Collections.Generic;

namespace PRIRORA.TempestDante
{
    public class NodeFilterSpecification
    {
        private readonly NodeFilter[] filters;

        public NodeFilterSpecification(params NodeFilter[] filters)
        {
            this.filters = filters.ToArray();
        }

        public IEnumerable<NodeFilter> Filters => filters;
    }

}
