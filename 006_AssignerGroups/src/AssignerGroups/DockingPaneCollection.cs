/*
 * A PartitionResolver that fronts its contained functions. It forwards switch presses and releases
 * to the first of them and shows a single true or false state on its own displays. That state is
 * GroupTrue when any contained function reports its LED as on, and GroupFalse otherwise. It is
 * sent only while the resolver is assigned, and input that is not a switch event is traced as an
 * error.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    public class DockingPaneCollection : PartitionResolver
    {
        public DockingPaneCollection(string name, AssignerRegularity regularity, int regular, int index, string[] legends, NetworkFunctionId[] functionIds)
            : base(name, regularity, regular, index, legends, functionIds)
        { }

        protected override void PrintResource()
        {
            if (m_Assigned)
            {
                var childFound = m_InputDevices.Any(IsLedOn);
                SendToDisplays(childFound?GroupTrue:GroupFalse);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            var ce = e as SwitchValueEventArgs;
            if (ce != null)
            {
                // switch is pressed or released - simply forward input to the first contained function
                if (m_InputDevices.Length > 0)
                    m_InputDevices[0].CheckPlugin(ce);
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}", e.GetType());
            }
        }

        /// <summary>
        /// A function with no display data, or whose LED is flashing or off, does not count as on.
        /// </summary>
        private static bool IsLedOn(EmulatorFactory function)
        {
            return function.DisplayData != null && function.DisplayData.LedStatus == LedStatus.On;
        }
    }
}
