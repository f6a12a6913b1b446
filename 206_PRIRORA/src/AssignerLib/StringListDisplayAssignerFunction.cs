/*
 * Display-only assigner function for string lists, marked input-invalid, whose Input override
 * ignores every value.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    public class StringListDisplayAssignerFunction : AssignerFunction
    {
        public StringListDisplayAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, StringListValueEventArgs initialValue = null, string legend = null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsStringList, initialValue, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            // A null or empty legend adds nothing, so the function is left with no legend.
            if (!String.IsNullOrEmpty(legend))
            {
                this.AddLegend(legend);
            }
        }

        protected internal override void Input(ValueEventArgs e)
        {
        }
    }
}
