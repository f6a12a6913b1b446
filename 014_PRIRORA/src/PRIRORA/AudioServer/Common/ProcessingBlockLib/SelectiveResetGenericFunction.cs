using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// A <see cref="ResetGenericFunction"/> which is constructed with a specific list of <see cref="GenericFunction"/>s to reset.
    /// </summary>
    public class SelectiveResetGenericFunction : ResetGenericFunction
    {
        /// <summary>
        /// The sequence is kept as given and enumerated again on each trigger.
        /// </summary>
        private readonly IEnumerable<GenericFunction> functionsToReset;

        public SelectiveResetGenericFunction(string name, AssignerRegularity regularity, int regular, int index,
            IEnumerable<GenericFunction> ourFunctions,
            string[] legends = null) : base(name, regularity, regular, index, legends)
        {
            // A lazily evaluated sequence is re-run on each trigger, so it reflects the state at
            // trigger time, not at construction.
            functionsToReset = ourFunctions;
        }

        /// <inheritdoc />
        /// Triggers all the <see cref="GenericFunction"/>s provided at construction.
        protected override void TriggerInput()
        {
            // Ignores the block; only the functions given at construction are reset.
            ResetFunctions(functionsToReset);
        }
    }
}
