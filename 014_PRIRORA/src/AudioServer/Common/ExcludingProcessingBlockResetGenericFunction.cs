using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    /// <summary>
    /// When pressed, resets the block's functions, except those in the exclusion list.
    /// </summary>
    internal class ExcludingProcessingBlockResetGenericFunction:ProcessingBlockResetGenericFunction
    {
        private readonly IEnumerable<GenericFunction> excludedFunctions;
        /// <param name="parentBlock">Owner of this function</param>
        /// <param name="excludedFunctions">Used as an exception list.</param>
        public ExcludingProcessingBlockResetGenericFunction(string name, AssignerRegularity regularity, int regular, int index, ProcessingBlock parentBlock, IEnumerable<GenericFunction> excludedFunctions,
            string[] legends = null)
            : base(name, regularity, regular, index, parentBlock, legends)
        {
            this.excludedFunctions = excludedFunctions;
        }

        protected override IEnumerable<GenericFunction> GetFunctionsToReset()
        {
            // Except uses default equality and also removes duplicates. A null exclusion list
            // throws when the result is enumerated.
            return base.GetFunctionsToReset().Except(excludedFunctions);
        }
    }
}
