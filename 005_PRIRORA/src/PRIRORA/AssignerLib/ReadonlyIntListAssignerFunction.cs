using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns an int list
    /// </summary>
    public class ReadonlyIntListAssignerFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// Displays read this as an int list; Input discards whatever arrives, so the list only
        /// changes through SendValue.
        /// </summary>
        public ReadonlyIntListAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, List<int> initialValue, LedColourType baseColour = LedColourType.NotSet)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsIntList, new IntListValueEventArgs(initialValue), InputValidity.InputInvalid, OutputValidity.OutputValid, baseColour: baseColour)
        {
        }

        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            // this function cannot make use of input
        }

        /// <summary>
        /// Send the int list to any display functions that are using this assigner
        /// </summary>
        public void SendValue(List<int> newIntList)
        {
            // send the command
            SendToDisplays(new IntListValueEventArgs(newIntList));
        }
    }
}
