/*
 * An abstract base that meets IHasActionLinkableFunctions by always reporting no functions: each
 * read returns an empty sequence.
 */
namespace PRIRORA.GenericFunctionLib
{
    using PRIRORA.GenericFunctionLib;
    using System.Collections.Generic;
    using System.Linq;

    abstract class LineTokenGroupAttribute : IHasActionLinkableFunctions
    {
        protected LineTokenGroupAttribute() { }
        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions => Enumerable.Empty<GenericAssignerFunction>();
    }
}
