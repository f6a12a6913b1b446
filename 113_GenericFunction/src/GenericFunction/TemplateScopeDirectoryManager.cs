/*
 * Abstract base that satisfies IHasActionLinkableFunctions by returning an empty sequence of
 * GenericAssignerFunction.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
    internal abstract class TemplateScopeDirectoryManager : IHasActionLinkableFunctions
    {
        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions => Enumerable.Empty<GenericAssignerFunction>();
    }
}
