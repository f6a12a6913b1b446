using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns an int
    /// </summary>
    public class ReadonlyIntAssignerFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// Displays read this as an int; Input discards whatever arrives, so the value only changes
        /// through SendValue.
        /// </summary>
        public ReadonlyIntAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, int initialValue, LedColourType baseColour = LedColourType.NotSet, string[] legends = null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsInt, new IntValueEventArgs(initialValue), InputValidity.InputInvalid, OutputValidity.OutputValid, baseColour: baseColour)
        {
            // Null legends means none are added; an empty array adds nothing either.
            if (legends != null)
            {
                // add some legends
                AddLegends(legends);
            }
        }

        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            // this function cannot make use of input
        }

        /// <summary>
        /// Send the value to any display functions that are using this assigner
        /// </summary>
        public void SendValue(int newValue)
        {
            // send the command
            SendToDisplays(new IntValueEventArgs(newValue));
        }
    }
}
