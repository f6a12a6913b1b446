using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// A button to reset all the generic functions on a ProcessingBlock
    /// </summary>
    public class ProcessingBlockResetGenericFunction : ResetGenericFunction
    {
        /// <summary>
        /// The block whose functions are reset by default.
        /// </summary>
        private readonly ProcessingBlock parentProcessingBlock;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        /// <param name="parentProcessingBlock">The ProcessingBlock to which this GenericFunction will belong</param>
        /// <param name="legends"></param>
        public ProcessingBlockResetGenericFunction(string name, AssignerRegularity regularity, int regular,
             int index, ProcessingBlock parentProcessingBlock, string[] legends = null) : base(name,
            regularity, regular, index, legends)
        {
            this.parentProcessingBlock = parentProcessingBlock;
        }

        /// <summary>
        /// Gets all the generic functions which should be reset by this generic function. 
        /// By default this is all the GenericFunctions attached to this GenericFunction's ProcessingBlock.
        /// Subclasses can override to provide a custom set of GenericFunctions to reset, for example all the
        /// GenericFunctions within a subsection of a ProcessingBlock.
        /// </summary>
        protected virtual IEnumerable<GenericFunction> GetFunctionsToReset()
        {
            // Excludes this button so a reset does not reset itself. The set is evaluated on every
            // trigger, so functions added to the block later are included.
            return parentProcessingBlock.AllGenericFunctions.Where(x => x != this);
        }

        /// <summary>
        /// Sealed so subclasses can only change what is reset through GetFunctionsToReset, not how
        /// it is triggered.
        /// </summary>
        protected sealed override void TriggerInput()
        {
            ResetFunctions(GetFunctionsToReset());
        }
    }
}
