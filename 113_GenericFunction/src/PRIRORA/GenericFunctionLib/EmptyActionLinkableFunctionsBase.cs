/*
 * Base for types that implement IHasActionLinkableFunctions with no linkable functions. The
 * property always returns an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    abstract class EmptyActionLinkableFunctionsBase : IHasActionLinkableFunctions
    {
		protected EmptyActionLinkableFunctionsBase() { }
        
        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions => Enumerable.Empty<GenericAssignerFunction>(); 
    }
}
