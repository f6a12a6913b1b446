using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Enum control that can limit its values to a fixed set given at construction.
    /// </summary>
    public abstract class FormHelper<TEnum> : IconDesigner where TEnum : struct
    {
        #region Private Members
        /// <summary>
        /// The values this control may take; any other requested value is replaced
        /// by the default value. Null when all values are allowed
        /// </summary>
        private readonly TEnum[] validValues;
        #endregion
        #region Constructors

        /// <summary>
        /// Constructor to create an enum control. Sets up the initial value
        /// whilst providing the EnumValueEventArgs to avoid casting later on.
        /// </summary>
        /// <param name="initialValue">
        /// Initial value for this control
        /// </param>
        protected FormHelper(EnumValueEventArgs<TEnum> initialValue, IEnumerable<TEnum> validScales = null)
            : base(initialValue)
        {
            if (validScales != null)
            {
                // Ok to convert any IEnumerable to this array because this is a new instance of FormHelper
                // each time you declare one
                validValues = validScales.ToArray();
            }
        }

        /// <summary>
        /// Null means every enum value is allowed. ControlConverter passes this array to the
        /// prepare data.
        /// </summary>
        internal TEnum[] TestComponent
        {
            get { return validValues; }
        }
        #endregion

        #region Class Properties
        public EnumValueEventArgs<TEnum> LoadProcess
        {
            get { return (EnumValueEventArgs<TEnum>)CurrentValue; }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Implementation of the restricted value that uses the valid values
        /// </summary>
        /// <param name="requestedVal"></param>
        /// <returns></returns>
        protected override ValueEventArgs SearchConfig(ValueEventArgs requestedVal)
        {
            // With no restriction, any value type passes, including non-enum values.
            if (validValues == null)
            {
                return requestedVal;
            }

            var newEventargs = requestedVal as EnumValueEventArgs<TEnum>;
            if (newEventargs == null)
            {
                throw new ArgumentException("requestedVal isn't an appropriate EnumValueEventArgs. Can't check if it needs to be restricted.");
            }

            // A value outside the set is replaced by the constructor default, not rejected. If the
            // default itself is not in the set, it is still returned.
            return validValues.Contains(newEventargs.EnumValue) ? requestedVal : DisposeOptions;
        }
        #endregion
    }
}
