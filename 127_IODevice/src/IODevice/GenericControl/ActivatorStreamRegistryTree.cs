/*
 * Publishes a list of integers to tree displays as an assigner function. The base receives a
 * shared empty list as its starting value, and each call to UnregisterAndTestStream copies the
 * given sequence into a new list and sends it to the displays.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    class ActivatorStreamRegistryTree : AssignerFunction
    {
        static readonly IntListValueEventArgs emptyValue =
            new IntListValueEventArgs(new List<int>());

        public ActivatorStreamRegistryTree(AssignerRegularity regularity) :
            base(CreateFunctionId(regularity), DisplayAs.Tree,
                 emptyValue, InputValidity.Integer,
                 OutputValidity.Text, DisplayUnits.None)
        {
        }

        static FunctionId CreateFunctionId(AssignerRegularity regularity)
        {
            // The id's name is the text of the regularity passed in, while the id's own regularity
            // is fixed to Generic, with index and sub-index 0.
            return new FunctionId(regularity.ToString(), AssignerRegularity.Generic, 0, 0);
        }

        public void UnregisterAndTestStream(IEnumerable<int> values)
        {
            SendToDisplays(new IntListValueEventArgs(values.ToList()));
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
