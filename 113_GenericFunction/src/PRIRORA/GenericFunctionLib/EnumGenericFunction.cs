using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    // Base class for enum generic functions so that we can build one to go with the general enum assigner
    // function.
    public abstract class EnumGenericFunction<TEnum> : GenericFunction where TEnum : struct, System.Enum
    {
        private TEnum[] validEntries;

        protected EnumGenericFunction(EnumValueEventArgs<TEnum> initValue, IEnumerable<TEnum> validEntries = null, bool excludeFromLinking = false) : base(initValue, excludeFromLinking)
        {
            if (validEntries != null)
            {
                this.validEntries = validEntries.ToArray();
            }
        }

        protected internal TEnum[] ValidEntries => validEntries;

        public EnumValueEventArgs<TEnum> CurrentEnumValue => (EnumValueEventArgs<TEnum>)CurrentValue;

        /// <summary>
        /// When validEntries is null every value passes. Otherwise a value outside the list is
        /// replaced by InitValue, not rejected, and a non-enum value throws.
        /// </summary>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            // if we have no specific valid entries then we can do anything. Otherwise, ensure the value conforms
            // to the valid entries.
            ValueEventArgs restrictedValue;
            if (validEntries == null)
            {
                restrictedValue = requestedVal;
            }
            else
            {
                if (requestedVal is EnumValueEventArgs<TEnum> enumValue)
                {
                    if (validEntries.Contains(enumValue.EnumValue))
                    {
                        restrictedValue = requestedVal;
                    }
                    else
                    {
                        restrictedValue = InitValue;
                    }
                }
                else
                {
                    throw new ArgumentException("requestedVal isn't an appropriate EnumValueEventArgs. Can't check if it needs to be restricted.");
                }
            }

            return restrictedValue;
        }

        // Update the list of valid enum entries. The new display value is optional, if it's provided it will be set after the
        // valid entries are updated.
        public void UpdateValidEnumEntries(TEnum[] newValidEntries, TEnum? newDisplayValue = null)
        {
            validEntries = newValidEntries;
            GenericAssignerFunction.PrepareAgainNoDisplay();
            // Without newDisplayValue the current value is set again, so it is rechecked against
            // the new list and may fall back to InitValue.
            SetValue(newDisplayValue.HasValue ? EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(newDisplayValue.Value) : CurrentValueForSetValue);
        }
    }
}
