/*
 * Abstract base that meets IHasActionLinkableFunctions with no functions: ActionLinkableFunctions
 * returns an empty sequence on each call, never null, so callers can enumerate it without checks.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
    internal abstract class FileStreamSymbolSite : PRIRORA.GenericFunctionLib.IHasActionLinkableFunctions
    {
        // Protected constructor.
        protected FileStreamSymbolSite() { }

        public IEnumerable<PRIRORA.GenericFunctionLib.GenericAssignerFunction> ActionLinkableFunctions
        {
            get { return Enumerable.Empty<PRIRORA.GenericFunctionLib.GenericAssignerFunction>(); }
        }
    }
}
