/*
 * Abstract base that meets IHasActionLinkableFunctions by always reporting an empty sequence of
 * action-linkable functions.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
    internal abstract class DialogStackMemoryResolver : IHasActionLinkableFunctions
    {
        protected DialogStackMemoryResolver()
        {
        }

        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions
        {
            get
            {
                // Enumerable.Empty returns a shared empty instance, so repeated reads allocate
                // nothing.
                return Enumerable.Empty<GenericAssignerFunction>();
            }
        }
    }
}
