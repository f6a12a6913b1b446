using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns a list of ints (as <see cref="ReadonlyIntAssignerFunction"/> an int)
    /// </summary>
    public class ReadonlyIntListAssignerFunction : DisableableAssignerFunction
    {
        public ReadonlyIntListAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, List<int> initialValue, LedColourType baseColour = LedColourType.NotSet)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsIntList, new IntListValueEventArgs(initialValue), InputValidity.InputInvalid, OutputValidity.OutputValid, baseColour: baseColour)
        {
        }

        protected internal override void Input(ValueEventArgs e)
        {
            // this function cannot make use of input
        }

        /// <summary>
        /// Send the list to any display functions that are using this assigner
        /// </summary>
        public void SendValue(List<int> newValue)
        {
            SendToDisplays(new IntListValueEventArgs(newValue));
        }
    }
}
