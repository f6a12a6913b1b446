using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns an LedStatus type input
    /// </summary>
    public class ReadonlyLedAssignerFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// Create a leds function that can be a function's output, or a toolbar or other displays input
        /// </summary>
        public ReadonlyLedAssignerFunction(FunctionId functionId, LedValueEventArgs initialValue, string[] legends = null, LedColourType baseColour = LedColourType.NotSet)
            : base(functionId: functionId, displayAs: DisplayAs.DisplayAsSwitch, initialValue: initialValue, inputValid: InputValidity.InputInvalid, outputValid: OutputValidity.OutputValid, baseColour: baseColour)
        {
            // Every other constructor chains here, so legends are added once whichever overload is
            // used.
            if (legends != null)
            {
                // add some legends
                AddLegends(legends);
            }
        }

        /// <summary>
        /// Create a leds function that can be a function's output, or a toolbar or other displays input
        /// </summary>
        public ReadonlyLedAssignerFunction(FunctionId functionId, LedStatus initialValue = LedStatus.Off, string[] legends = null, LedColourType baseColour = LedColourType.NotSet)
            : this(functionId, initialValue.ToLedValueEventArgs(), legends, baseColour)
        { }

        /// <summary>
        /// Create a leds function that can be a function's output, or a toolbar or other displays input
        /// </summary>
        public ReadonlyLedAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, LedValueEventArgs initialValue, string[] legends = null, LedColourType baseColour = LedColourType.NotSet)
            : this(new FunctionId(name, regularity, regular, index), initialValue, legends, baseColour)
        { }

        /// <summary>
        /// Create a leds function that can be a function's output, or a toolbar or other displays input
        /// </summary>
        public ReadonlyLedAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, LedStatus initialValue = LedStatus.Off, string[] legends = null, LedColourType baseColour = LedColourType.NotSet)
            : this(new FunctionId(name, regularity, regular, index), initialValue, legends, baseColour)
        { }

        /// <summary>
        /// This function cannot make use of input
        /// </summary>
        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        { }

        /// <summary>
        /// Send the led status to any display functions that are using this assigner
        /// </summary>
        public void SendLedStatusToDisplays(LedStatus ledStatus) => SendToDisplays(ledStatus.ToLedValueEventArgs());

        /// <summary>
        /// Send the led colour and state to any display functions that are using this assigner
        /// </summary>
        public void SendLedValueToDisplays(LedValueEventArgs ledValue) => SendToDisplays(ledValue);
    }
}
