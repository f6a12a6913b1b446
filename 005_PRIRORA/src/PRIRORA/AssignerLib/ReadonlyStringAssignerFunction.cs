using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns a string
    /// </summary>
    public class ReadonlyStringAssignerFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// The initial string is wrapped without checking, so a null string goes to displays as is.
        /// </summary>
        public ReadonlyStringAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string initialString, string[] legends = null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsString, new TextValueEventArgs(initialString), InputValidity.InputInvalid, OutputValidity.OutputValid)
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
        /// Send the string to any display functions that are using this assigner
        /// </summary>
        public void SendValue(string newString)
        {
            // send the command
            SendToDisplays(new TextValueEventArgs(newString));
        }

    }
}
