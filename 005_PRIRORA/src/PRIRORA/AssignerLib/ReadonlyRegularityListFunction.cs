using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Simple assigner function that returns a regularity list
    /// </summary>
    public class ReadonlyRegularityListFunction : AssignerFunction
    {
        /// <summary>
        /// sendOnConnect is set so a display that links later still gets the current list; a null
        /// initial value is passed on unchanged.
        /// </summary>
        public ReadonlyRegularityListFunction(FunctionId functionId, RegularityListValueEventArgs initialValue = null, string[] legends = null)
            : base(functionId, DisplayAs.DisplayAsRegularityList, initialValue, InputValidity.InputInvalid, OutputValidity.OutputValid, addFunction: true)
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
        public ReadonlyRegularityListFunction(string name, AssignerRegularity regularity, int regular, int index,
            RegularityListValueEventArgs initialValue = null, string[] legends = null)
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
        /// Send regularity list to any display functions that are using this assigner
        /// </summary>
        public void SendValue(List<AssignerRegularity> newRegularityList)
        {
            // send the command
            SendToDisplays(new RegularityListValueEventArgs(newRegularityList));
        }
    }
}
