/*
 * Abstract base that satisfies IHasActionLinkableFunctions with an always-empty
 * ActionLinkableFunctions sequence; its protected constructor means only subclasses can create
 * instances.
 */
using PRIRORA.GenericFunctionLib;
using System.Collections.Generic;
using System.Linq;
namespace PRIRORA.GenericFunctionLib
{
    abstract class GroupHelperActivityQueue
        : IHasActionLinkableFunctions
    {
        protected GroupHelperActivityQueue() { }
        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions => Enumerable.Empty<GenericAssignerFunction>();
    }
}
