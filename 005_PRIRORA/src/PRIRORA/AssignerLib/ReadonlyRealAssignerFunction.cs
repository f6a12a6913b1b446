using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns a real
    /// </summary>
    public class ReadonlyRealAssignerFunction : RealAssignerFunction
    {
        /// <summary>
        /// Input is discarded, so the range given here is only used to prepare displays; SendValue
        /// does not limit the value to it.
        /// </summary>
        public ReadonlyRealAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            DisplayAs displayAs, double initialValue, double minValue, double maxValue, string[] legends = null,
            bool inverted = false)
            : base(name, regularity, regular, index, displayAs, initialValue, minValue, maxValue, inverted: inverted, inputValid: InputValidity.InputInvalid)
        {
            // Null legends means none are added.
            if (legends != null)
            {
                // add some legends
                AddLegends(legends);
            }
        }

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
        public void SendValue(double newValue)
        {
            // send the command
            SendToDisplays(new RealValueEventArgs(newValue));
        }
    }
}
