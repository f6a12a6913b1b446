using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Base class that provides abstraction of IntHashSetGenericFunctions
    /// </summary>
    /// <seealso
    ///     cref="PRIRORA.GenericFunctionLib.GenericFunction" />
    public abstract class IntHashSetGenericFunction : GenericFunction
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="initValue">
        ///     Initialization value.
        /// </param>
        protected IntHashSetGenericFunction(IntHashSetValueEventArgs initValue)
          : base(initValue, false)
        {
        }

        /// <summary>
        ///     Gets the current int hash set value.
        /// </summary>
        /// <returns>
        ///     The current int hash set value
        /// </returns>
        public IntHashSetValueEventArgs CurrentIntHashSetValue => (IntHashSetValueEventArgs)CurrentValue;
    }
}
