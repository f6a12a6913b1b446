using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Base class providing the abstraction for all GenericFunctions that use a RegularityRegularValueEventArgs type to
    ///     communicate
    /// </summary>
    /// <seealso
    ///     cref="PRIRORA.GenericFunctionLib.GenericFunction" />
    public abstract class RegularityRegularGenericFunction : GenericFunction
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="initValue">
        ///     The initialise value.
        /// </param>
        /// <param name="validRegularities">
        ///     (Optional) The set of valid regularities as a restriction.
        /// </param>
        protected RegularityRegularGenericFunction(RegularityRegularValueEventArgs initValue, IEnumerable<AssignerRegularity> validRegularities = null)
            : base(initValue)
        {
            // A null set means every regularity is allowed. Only the regular number is then
            // checked against the regularity's bounds.
            if (validRegularities != null)
            {
                this.validRegularities = new HashSet<AssignerRegularity>(validRegularities);
            }
        }

        /// <summary>
        ///     Gets the valid regularities.
        /// </summary>
        /// <returns>
        ///     The valid regularities list.
        /// </returns>
        internal HashSet<AssignerRegularity> AllocateDomain => validRegularities;

        /// <summary>
        ///     Gets the current regularity regular value.
        /// </summary>
        /// <returns>
        ///     The current regularity regular value.
        /// </returns>
        public RegularityRegularValueEventArgs CurrentRegularityRegularValue => (RegularityRegularValueEventArgs)CurrentValue;

        /// <summary>
        ///     Checks if the value is within range if range has been set, returning
        ///     an appropriate value
        /// </summary>
        /// <param name="requestedVal">
        ///     The value to check.
        /// </param>
        /// <returns>
        ///     The value within range or the initial value if outside range.
        /// </returns>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            bool isValid = true;

            RegularityRegularValueEventArgs arg = requestedVal as RegularityRegularValueEventArgs;
            if (arg == null)
            {
                throw new ArgumentException("requestedVal isn't an appropriate RegularityRegularValueEventArgs. Can't check if"
                                          + " it needs to be restricted.");
            }

            AssignerRegularity regularity = arg.Regularity;
            int regular = arg.Regular;

            // A regular outside its regularity's bounds makes the whole value invalid.
            if (regular < AssignerRegularityHelper.Min(regularity) || regular > AssignerRegularityHelper.Max(regularity))
            {
                isValid = false;
            }

            if (null != validRegularities && !validRegularities.Contains(regularity))
            {
                isValid = false;
            }

            // An invalid request is replaced by the initial value, not clamped to the nearest
            // valid one.
            if (!isValid)
            {
                return InitValue;
            }
            else
            {
                return requestedVal;
            }
        }

        #region Fields

        private readonly HashSet<AssignerRegularity> validRegularities;

        #endregion
    }
}
