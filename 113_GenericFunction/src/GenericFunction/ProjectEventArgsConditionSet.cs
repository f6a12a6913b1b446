/*
 * Abstract base whose ActionLinkableFunctions property, being non-virtual, always yields an empty
 * sequence through IHasActionLinkableFunctions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PRIRORA;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Options;
using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    abstract internal class ProjectEventArgsConditionSet :
        IHasActionLinkableFunctions
    {

        #region IHasActionLinkableFunctions メンバー

        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions
        {
            // Enumerable.Empty hands back a shared empty sequence instead of allocating one per
            // call.
            get { return Enumerable.Empty<GenericAssignerFunction>(); }
        }

        #endregion
    }
}
