/*
 * Assigner function for enum-valued designers. It accepts any requested EnumValueEventArgs<TEnum>
 * and never restricts it. Before preparing data, it copies the designer's list of valid enum
 * values into an EnumPrepareEventArgs<TEnum>. A request of another type is traced with a stack
 * trace and then rejected with an exception.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ControlConverter<TEnum> : MethodStack
        where TEnum : struct
    {
        public ControlConverter(FunctionId functionId, string[] legends, FormHelper<TEnum> designer, DisplayAs displayAs = DisplayAs.EnumSelectSpinBox)
            : base(functionId, displayAs, legends,
                designer, DisplayUnits.Other)
        {
        }

        /// <summary>
        /// Builds the FunctionId from the name, the regularity and the two indices, then delegates
        /// to the first constructor.
        /// </summary>
        public ControlConverter(string name, AssignerRegularity regularity, int firstIndex, int secondIndex, string[] legends, FormHelper<TEnum> designer,
            DisplayAs displayAs=DisplayAs.EnumSelectSpinBox)
            : this(new FunctionId(name,regularity,firstIndex,secondIndex), legends, designer, displayAs)
        {
        }


        /// <summary>
        /// Returns the requested enum value; the change is never restricted
        /// </summary>
        public override ValueEventArgs ListPartition(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs requestedVal, out bool restricted)
        {
            restricted = false;

            // A request of any other type, including one built on a different TEnum, gives null
            // here and takes the error path.
            var outputVal = requestedVal as EnumValueEventArgs<TEnum>;
            if (outputVal == null)
            {
                MenuAttribute.nextPropStore.TraceEvent(TraceEventType.Error, 0, "linkedRawVal is not an EnumValueEventArgs, it is {0}", requestedVal.GetType());
                MenuAttribute.nextPropStore.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
                throw new ArgumentOutOfRangeException("linkedRawVal", "not an EnumValueEventArgs");
            }

            var mapIndex = outputVal.EnumValue;

            // Returns a new instance carrying the same enum value rather than the requested object
            // itself.
            return new EnumValueEventArgs<TEnum>(mapIndex);

        }

        #region Protected Methods

        /// <summary>
        /// Creates a new enum prepare data object if there's none yet and populates the valid values.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // The prepare object is created on the first call and reused on later calls.
            if (PrepareData == null)
            {
                PrepareData = new EnumPrepareEventArgs<TEnum>();
            }

            var prepData = (PrepareData as EnumPrepareEventArgs<TEnum>);
            // The cast holds because both constructors accept only a FormHelper<TEnum> designer.
            var designer = (DeleteReference as FormHelper<TEnum>);
            // This is null when the designer allows all values, since FormHelper leaves its valid
            // values null then.
            prepData.ValidEnumEntries = designer.TestComponent;
            base.CollatePrepareData();
        }

        #endregion
    }
}
