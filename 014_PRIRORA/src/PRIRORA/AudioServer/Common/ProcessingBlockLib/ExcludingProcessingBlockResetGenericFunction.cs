using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// A ProcessingBlockResetGenericFunction that doesn't bother resetting some functions of the
    /// processing block specified because they really need to be kept while the reset happens.
    /// </summary>
    internal class ExcludingProcessingBlockResetGenericFunction : ProcessingBlockResetGenericFunction
    {
        /// <summary>
        /// Functions in this set are left untouched when the processing block is reset.
        /// </summary>
        private readonly IEnumerable<GenericFunction> m_excludedFunctions;

        public ExcludingProcessingBlockResetGenericFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            ProcessingBlock parentProcessingBlock,
            IEnumerable<GenericFunction> excludedFunctions,
            string[] legends = null)
            : base(name, regularity, regular, index, parentProcessingBlock, legends)
        {
            m_excludedFunctions = excludedFunctions;
        }

        protected override IEnumerable<GenericFunction> GetFunctionsToReset()
        {
            // Except compares functions with their default equality and drops duplicates from the
            // result.
            return base.GetFunctionsToReset().Except(m_excludedFunctions);
        }
    }
}
