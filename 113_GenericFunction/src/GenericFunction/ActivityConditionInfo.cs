/*
 * Abstract base that implements IHasActionLinkableFunctions. Only derived classes can construct
 * it, and it always reports no action-linkable functions.
 */
using PRIRORA.GenericFunctionLib;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
    internal abstract class ActivityConditionInfo : IHasActionLinkableFunctions
    {
        /// <summary>
        /// Do not construct directly
        /// </summary>
        protected ActivityConditionInfo()
        { }

        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions
        {
            // The property is not virtual, so derived classes cannot replace this empty result.
            get { return Enumerable.Empty<GenericAssignerFunction>(); }
        }
    }
}
