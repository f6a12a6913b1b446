using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Base class providing the abstraction of an IntRealGenericFunction, which is a RealGenericFunction with an integer
    ///     quantiysation size.
    /// </summary>
    /// <seealso
    ///     cref="PRIRORA.GenericFunctionLib.RealGenericFunction" />
    public abstract class IntRealGenericFunction : RealGenericFunction
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="initValue">
        ///     Initialization value.
        /// </param>
        /// <param name="groupedMin">
        ///     Minimum limit for a groupd slaved or master.
        /// </param>
        /// <param name="groupedMax">
        ///     Maximum limit for a groupd slaved or master.
        /// </param>
        /// <param name="minScaledValue">
        ///     (Optional) Minimum value for completing scaling.
        /// </param>
        /// <param name="maxScaledValue">
        ///     (Optional) Maximum value for completing scaling.
        /// </param>
        /// <param name="excludeFromLinking">
        ///     (Optional) True to exclude from linking.
        /// </param>
        protected IntRealGenericFunction(RealValueEventArgs initValue, double groupedMin, double groupedMax, double minScaledValue = Double.NaN,
                                         double maxScaledValue = Double.NaN, bool excludeFromLinking = false)
          : base(initValue, groupedMin, groupedMax, minScaledValue, maxScaledValue, excludeFromLinking)
        {
            // There's no reasonable default behaviour that'd fit in all classes deriving from IntRealGenericFunction so we need to
            // explicitly set the quantisation size to something that renders the functionality
            // noneffective.  To keep behavioural equivalence with old settings classes, we just set
            // it to 1. (Arguably they should be set to 0 as this is more appropriate but anything
            // could be affected and the little testing on old GUIs would be immense)
            SetQuantisationSize(1, true);
        }

        /// <summary>
        ///     Gets the current int value.
        /// </summary>
        /// <returns>
        ///     The current int value.
        /// </returns>
        public int CurrentIntValue => Convert.ToInt32(((RealValueEventArgs)CurrentValue).RealValue);

        /// <summary>
        ///     Gets the current int value for set value.
        /// </summary>
        /// <returns>
        ///     The current int value for set value.
        /// </returns>
        public int CurrentIntValueForSetValue => Convert.ToInt32(((RealValueEventArgs)CurrentValueForSetValue).RealValue);

        /// <summary>
        ///     Sets the quantisation size.
        /// </summary>
        /// <param name="quantisationSize">
        ///     Size of the quantisation.
        /// </param>
        /// <param name="noUpdate">
        ///     (Optional) True to no update.
        /// </param>
        public void SetQuantisationSize(int quantisationSize, bool noUpdate = false)
        {
            // Passes through to the double overload, which stores the value and reapplies the
            // current value unless noUpdate is true.
            SetQuantisationSize(Convert.ToDouble(quantisationSize), noUpdate);
        }
    }
}
