using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Abstract. A Generic function which resets a given set of functions when triggered.
    /// </summary>
    public abstract class ResetGenericFunction : TriggerSwitchGenericFunction
    {
        /// <summary>
        /// Used whenever the caller passes null legends.
        /// </summary>
        private static readonly string[] defaultLegends =
        {
            "Rset",
            "Reset"
        };

        /// <summary>
        /// Call this from a more specific constructor which has worked out which functions to reset.
        /// </summary>
        protected ResetGenericFunction(string name, AssignerRegularity regularity, int regular, int index,
            string[] legends = null)
            : base(new FunctionId(name, regularity, regular, index), legends ?? defaultLegends)
        {
        }

        protected void ResetFunctions(IEnumerable<GenericFunction> functionsToReset)
        {
            // Functions are reset in enumeration order; an empty set does nothing.
            foreach (var function in functionsToReset) function.ApplyUserReset();
        }
    }
}
