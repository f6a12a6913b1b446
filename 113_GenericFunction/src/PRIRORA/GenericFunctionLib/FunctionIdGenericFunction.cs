using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    // Function that knows how to store a FunctionId.
    public abstract class FunctionIdGenericFunction : GenericFunction
    {
        /// <summary>
        /// Linking is always enabled for this kind of function.
        /// </summary>
        protected FunctionIdGenericFunction(FunctionIdValueEventArgs initValue) : base(initValue, false) { }

        // Used for display when there is nothing 'selected it all.
        public static readonly FunctionIdValueEventArgs NoFunctionValue = new FunctionIdValueEventArgs(CommonFunctionIds.NoFunctionId);

        /// <summary>
        /// Throws if CurrentValue is not a FunctionIdValueEventArgs.
        /// </summary>
        public FunctionId CurrentFunctionIdValue => ((FunctionIdValueEventArgs)CurrentValue).FunctionId;
    }
}
