using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that can be used to display a string
    /// </summary>
    public class StringDisplayAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// sendOnConnect makes a display linked later receive the current text; input is discarded.
        /// </summary>
        public StringDisplayAssignerFunction(FunctionId functionId, TextValueEventArgs initialValue = null, string[] legends = null)
            : base(functionId, DisplayAs.DisplayAsString, initialValue, InputValidity.InputInvalid, OutputValidity.OutputValid, addFunction: true)
        {
            // Null legends means none are added.
            if (legends != null)
            {
                // add some legends
                AddLegends(legends);
            }
        }

        /// <summary>
        /// Same as the FunctionId overload, with the id built from its parts.
        /// </summary>
        public StringDisplayAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            TextValueEventArgs initialValue = null, string[] legends = null)
            : this(new FunctionId(name, regularity, regular, index), initialValue, legends)
        { }

        /// <summary>
        /// Process the input
        /// </summary>
        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            // this function cannot make use of input
        }

    }
}
