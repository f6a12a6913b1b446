using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Adds functionality to the int real function to allow restricting input to a specified hashset.
    /// </summary>
    /// <seealso
    ///     cref="PRIRORA.GenericFunctionLib.IntRealGenericFunction" />
    public class RestrictedInputIntRealGenericFunction : IntRealGenericFunction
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
        /// <param name="validValues">
        ///     (Optional) Optional List of valid values.
        /// </param>
        /// <param name="minScaledValue">
        ///     (Optional) Minimum value for completing scaling.
        /// </param>
        /// <param name="maxScaledValue">
        ///     (Optional) Maximum value for completing scaling.
        /// </param>
        public RestrictedInputIntRealGenericFunction(RealValueEventArgs initValue, double groupedMin, double groupedMax, HashSet<double> validValues = null,
                                                     double minScaledValue = double.NaN, double maxScaledValue = double.NaN)
            : base(initValue, groupedMin, groupedMax, minScaledValue, maxScaledValue)
        {
            // With no set supplied, ValidInputValues stays null, which means no valid-value set
            // has been given.
            if (validValues != null)
            {
                ValidInputValues = validValues;
            }
        }

        /// <summary>
        ///     Gets the valid input values.
        /// </summary>
        /// <value>
        ///     The valid input values.
        /// </value>
        public HashSet<double> ValidInputValues { get; private set; }

        /// <summary>
        ///     Update hardware function - does nothing, valid values only for Showfiles.
        /// </summary>
        protected override void UpdateHardware()
        {
        }

        /// <summary>
        ///     Sets the valid values for input restriction.
        /// </summary>
        /// <param name="validValues">
        ///     A list of valid ints.
        /// </param>
        public void SetValidValues(IEnumerable<int> validValues)
        {
            // The ints are converted to doubles and duplicates dropped, and then the double
            // overload is used.
            SetValidValues(validValues.Select(x => (double)x).Distinct().ToList());
        }

        /// <summary>
        ///     Sets the valid values for input restriction.
        /// </summary>
        /// <param name="validValues">
        ///     A list of valid doubles.
        /// </param>
        public void SetValidValues(IEnumerable<double> validValues)
        {
            var newList = new HashSet<double>();
            foreach (var value in validValues)
            {
                newList.Add(value);
            }

            // The property is replaced with a new set rather than changed in place, so callers
            // holding the old set do not see the new values.
            ValidInputValues = newList;
            GenericAssignerFunction.PrepareAgain();
        }
    }
}
