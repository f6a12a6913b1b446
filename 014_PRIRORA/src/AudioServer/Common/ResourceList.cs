/*
 * Resets every function that the base reset selects for a processing block, except a set given by
 * the caller.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common {
        /// <summary>
        /// Resets the functions of the given <see cref="ProcessingBlock"/>, except for the excluded ones.
        /// </summary>
        internal class ResourceList : ProcessingBlockResetGenericFunction {
            private readonly IEnumerable<GenericFunction> excludedFunctions;

            public ResourceList(string name, AssignerRegularity regularity, int index, int subIndex,
                                 ProcessingBlock processingBlock,
                                 IEnumerable<GenericFunction> excludedFunctions, string[] legends = null)
                : base(name, regularity, index, subIndex, processingBlock, legends) {
                this.excludedFunctions = excludedFunctions;
            }

            protected override IEnumerable<GenericFunction> GetFunctionsToReset() {
                // Except compares by equality and also drops duplicates from the result. Example:
                // with functions A, B and C and A excluded, only B and C are reset. A null
                // exclusion set makes Except throw.
                return base.GetFunctionsToReset().Except(excludedFunctions);
            }
        }
}
