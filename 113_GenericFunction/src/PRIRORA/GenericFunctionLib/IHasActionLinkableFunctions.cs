/*
 * Exposes a sequence of assigner functions that can be action-linked.
 */
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    public interface IHasActionLinkableFunctions
    {
        IEnumerable<GenericAssignerFunction> ActionLinkableFunctions { get; }
    }
}
