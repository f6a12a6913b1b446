/*
 * Presents connection states as an assigner function that only shows values. UpdateStates copies
 * the given integers into a new list and sends it to displays, while Input ignores any value
 * assigned to it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl
{
    internal class ConnectionStateFunction : AssignerFunction
    {
        /// <summary>
        /// This one static empty list is shared by every instance as the starting value, so
        /// displays show no states until UpdateStates is first called.
        /// </summary>
        private static readonly IntListValueEventArgs EmptyValue = new IntListValueEventArgs(new List<int>());

        public ConnectionStateFunction(AssignerRegularity regularity) : base(CreateFunctionId(regularity), DisplayAs.DigitalIn, EmptyValue, InputValidity.AnalogueFloat, OutputValidity.Digital, DisplayUnits.None, LedColourType.Red1, true)
        {
        }

        private static FunctionId CreateFunctionId(AssignerRegularity regularity)
        {
            // The passed regularity only supplies the name text, and the id's regularity is always
            // ConnectionState.
            return new FunctionId(regularity.ToString(), AssignerRegularity.ConnectionState, 0, 0);
        }

        public void UpdateStates(IEnumerable<int> states)
        {
            SendToDisplays(new IntListValueEventArgs(states.ToList()));
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
