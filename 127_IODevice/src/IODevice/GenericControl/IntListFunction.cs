/*
 * A bar-button assigner function that sends integer lists to displays and ignores any input. Its
 * function id takes its name from the regularity passed in, but always registers under the Plugin
 * regularity with zero indices. Every instance starts from one shared empty list.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{

    internal class IntListFunction : AssignerFunction
    {

        private static readonly IntListValueEventArgs EmptyValue = new IntListValueEventArgs(new List<int>());

        public IntListFunction(AssignerRegularity regularity)
            : base(CreateFunctionId(regularity), DisplayAs.BarButton, EmptyValue, InputValidity.Any, OutputValidity.Any, DisplayUnits.Any, LedColourType.None, true)
        {

        }

        private static FunctionId CreateFunctionId(AssignerRegularity regularity)
        {

            return new FunctionId(regularity.ToString(), AssignerRegularity.Plugin, 0, 0);

        }

        /// <summary>
        /// ToList captures the values at the moment of sending, so later changes to a lazy source
        /// do not alter what was sent.
        /// </summary>
        public void SendValues(IEnumerable<int> values) => SendToDisplays(new IntListValueEventArgs(values.ToList()));

        protected override void Input(ValueEventArgs e)
        {

        }

    }

}
