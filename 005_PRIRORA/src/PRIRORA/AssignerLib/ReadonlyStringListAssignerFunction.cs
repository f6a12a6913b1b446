using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns a string list
    /// </summary>
    public class ReadonlyStringListAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// sendOnConnect makes a newly linked display receive the current list at once; a null
        /// initial value is passed on unchanged.
        /// </summary>
        public ReadonlyStringListAssignerFunction(FunctionId functionId, StringListValueEventArgs initialValue = null, string[] legends = null)
            : base(functionId, DisplayAs.DisplayAsStringList, initialValue, InputValidity.InputInvalid, OutputValidity.OutputValid, addFunction: true)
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
        public ReadonlyStringListAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, StringListValueEventArgs initialValue = null, string[] legends = null)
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

        /// <summary>
        /// Send the string list to any display functions that are using this assigner
        /// </summary>
        public void SendValue(List<string> newStringList)
        {
            // send the command
            SendToDisplays(new StringListValueEventArgs(newStringList));
        }
    }
}
