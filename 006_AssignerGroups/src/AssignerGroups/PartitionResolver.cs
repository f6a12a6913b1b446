/*
 * Builds a group function whose validity and LED state are derived from a set of other assigned
 * functions. The constructor creates one helper control per given function id, assigns each helper
 * to its function, then marks the group assigned and computes the first validity and output. Each
 * helper keeps the last prepare and display events it receives and calls back into its owner. The
 * owner then recomputes validity from all stored prepare data, and the derived class recomputes
 * the LED from all stored display data. Switch input to the all-lit variant is forwarded to every
 * watched function through its helper.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Base class for logical operator functions that combine the LED states of several assigned functions.
    /// </summary>
    public abstract class PartitionResolver : AssignerFunction
    {
        /// <summary>
        /// Shared by every instance and every helper; used to report events of an unexpected type.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LogicalOperatorSelectionFunction", true);
        /// <summary>
        /// GroupFalse is also the initial display value handed to the base constructor, so a new
        /// group starts off.
        /// </summary>
        protected static readonly LedValueEventArgs GroupFalse = LedValueEventArgs.Off;
        protected static readonly LedValueEventArgs GroupTrue = LedValueEventArgs.On;
        /// <summary>
        /// Holds one helper per watched function, in the order the ids were given; its size is
        /// fixed in the constructor.
        /// </summary>
        protected readonly EmulatorFactory[] m_InputDevices;
        /// <summary>
        /// Stays false until every helper has been created and assigned, so OrderTemplate and
        /// PrintResource ignore any callback that arrives while the array is still partly filled
        /// with nulls.
        /// </summary>
        protected bool m_Assigned;

        /// <summary>
        /// The base starts as a green switch display with unknown units and invalid input and
        /// output, until the helpers report.
        /// </summary>
        protected PartitionResolver(string xultVersion, AssignerRegularity from, int key, int date, string[] pixelHandler, NetworkFunctionId[] assignerFunctionIds)
            : base(xultVersion, from, key, date, DisplayAs.DisplayAsSwitch, GroupFalse, InputValidity.InputInvalid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
            AddLegends(pixelHandler);

            // An empty id array creates no helpers; All over an empty array is true, so such a
            // group reports valid and the all-lit variant shows on.
            int count = assignerFunctionIds.Count();
            m_InputDevices = new EmulatorFactory[count];

            for (int i = 0; i < count; i++)
            {
                NetworkFunctionId afid = assignerFunctionIds[i];
                m_InputDevices[i] = new EmulatorFactory(afid, this);
                // Each helper is assigned from this location to the watched function at that
                // function's own location.
                Assigner.TheAssigner.AssignById(m_InputDevices[i].Id, AssignerControlLocation.Here, afid, afid.Location);
            }

            // Set only after the loop; the two calls that follow compute the starting state, which
            // is invalid while no helper has prepare data yet.
            m_Assigned = true;
            OrderTemplate();

            PrintResource();
        }

        protected void OrderTemplate()
        {
            if (m_Assigned)
            {
                // A helper with no prepare event yet counts as invalid, so with three inputs where
                // two are valid and one has not prepared, the group stays invalid.
                bool bInputValidity = m_InputDevices.All(function => function.PrepareData != null && function.PrepareData.InputValid == InputValidity.InputValid);
                bool bOutputValidity = m_InputDevices.All(function => function.PrepareData != null && function.PrepareData.OutputValid == OutputValidity.OutputValid);

                SetInputValidity(bInputValidity ? InputValidity.InputValid : InputValidity.InputInvalid, true);
                SetOutputValidity(bOutputValidity ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);
            }
        }

        /// <summary>
        /// Implemented by the derived class to compute and send the group LED; called once by the
        /// constructor and again on every helper display callback.
        /// </summary>
        protected abstract void PrintResource();

        protected class EmulatorFactory : AssignerControl
        {
            private readonly PartitionResolver m_Control;

            /// <summary>
            /// The helper's name is the owner's id, the watched function's name and a suffix, and its
            /// regularity, regular and index come from the watched function's id.
            /// </summary>
            public EmulatorFactory(FunctionId id, PartitionResolver control) : base(control.Id.ToString() + "." + id.Name + ".LogicalOperatorHelperControl", id.Regularity, id.Regular, id.Index)
            {
                m_Control = control;
            }

            /// <summary>
            /// Null until the watched function sends its first prepare event.
            /// </summary>
            public PrepareEventArgs PrepareData { get; private set; }

            /// <summary>
            /// Becomes null when a non-LED value arrives, so that input then counts as having no
            /// display data.
            /// </summary>
            public LedValueEventArgs DisplayData { get; private set; }

            public override void Prepare(PrepareEventArgs evt)
            {
                PrepareData = evt;
                m_Control.OrderTemplate();
            }

            public override void Display(ValueEventArgs evt)
            {
                // The as cast yields null both for a null event and for any type other than
                // LedValueEventArgs.
                DisplayData = evt as LedValueEventArgs;

                if (DisplayData != null)
                {
                    m_Control.PrintResource();
                }
                else
                {
                    // The owner still recomputes after a bad value, so the stale LED that was
                    // cleared above no longer counts toward the group.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "control {0} called with value of type {1}.", Id, evt == null ? "null" : evt.GetType().ToString());
                    m_Control.PrintResource();
                }
            }

            /// <summary>
            /// Passes the switch value out through this helper's own Send to the function it
            /// watches.
            /// </summary>
            public void CheckPlugin(SwitchValueEventArgs args)
            {
                Send(args);
            }
        }
    }
    
    /// <summary>
    /// Function that lights only when all of its input functions are lit.
    /// </summary>
    public class ReferenceCollection : PartitionResolver
    {
        public ReferenceCollection(string xultVersion, AssignerRegularity from, int key, int date, string[] pixelHandler, NetworkFunctionId[] assignerFunctionIds)
            : base(xultVersion, from, key, date, pixelHandler, assignerFunctionIds)
        {
        }

        protected override void PrintResource()
        {
            if (m_Assigned)
            {
                // An input with no display data, or with any status other than On, makes the
                // result false; inputs On, On, Off give GroupFalse.
                bool result = m_InputDevices.All(function => function.DisplayData != null && function.DisplayData.LedStatus == LedStatus.On);

                SendToDisplays(result ? GroupTrue : GroupFalse);
            }
        }

        /// <summary>
        /// Only switch values are fanned out, one copy per helper in array order; any other value
        /// is traced and dropped.
        /// </summary>
        protected override void Input(ValueEventArgs evt)
        {
            SwitchValueEventArgs args = evt as SwitchValueEventArgs;

            if (args != null)
            {
                foreach (EmulatorFactory function in m_InputDevices)
                {
                    function.CheckPlugin(args);
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}",
                                   evt.GetType());
            }
        }
    }
}
