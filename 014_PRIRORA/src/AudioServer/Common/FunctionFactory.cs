/*
 * A processing-block reset function resets everything the base reset would, except the functions
 * given at construction.
 */
namespace AudioServer.Common
{
    using PRIRORA.GenericFunctionLib;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    internal class FunctionFactory : ProcessingBlockResetGenericFunction
    {
        private readonly IEnumerable<GenericFunction> excludedFunctions;

        public FunctionFactory(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, ProcessingBlock processingBlock, IEnumerable<GenericFunction> excludedFunctions, string[] legends = null)
            : base(name, regularity, primaryIndex, secondaryIndex, processingBlock, legends)
        {
            this.excludedFunctions = excludedFunctions;
        }

        protected override IEnumerable<GenericFunction> GetFunctionsToReset()
        {
            // Except also removes duplicates from the base list and compares with default
            // equality. The result is lazy, so the excluded collection is read only when the
            // result is enumerated.
            return base.GetFunctionsToReset().Except(this.excludedFunctions);
        }
    }
}
