using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns a nullable int
    /// </summary>
    public class ReadonlyNullableIntAssignerFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// A null initial value is allowed and is passed to displays as is; Input discards anything
        /// received.
        /// </summary>
        public ReadonlyNullableIntAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, int? initialValue, LedColourType baseColour = LedColourType.NotSet)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsNullableInt, new NullableIntValueEventArgs(initialValue), InputValidity.InputInvalid, OutputValidity.OutputValid, baseColour: baseColour)
        { }

        /// <summary>
        /// Process the input
        /// </summary>
        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            // this function cannot make use of input
        }

        /// <summary>
        /// Send the value to any display functions that are using this assigner
        /// </summary>
        public void SendValue(int? newValue)
        {
            // send the command
            SendToDisplays(new NullableIntValueEventArgs(newValue));
        }
    }
}
