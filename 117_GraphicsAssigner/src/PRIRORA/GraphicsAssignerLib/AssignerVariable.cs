/*
 * Named values that are kept in step through the assigner, plus a console diagnostic that lists
 * every variable created. With the Assigner location, each name maps to one shared ActionInfo<T>
 * function, registered as name plus "_Function". With any other location, a Push control is bound
 * to that function name instead. In both modes, incoming values update the stored value and raise
 * OnValueChanged. Setting Value stores it and sends it out. In control mode, a locally set value
 * is resent each time the control is prepared.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{

    public abstract class AssignerVariable
    {
        /// <summary>
        /// Created in the static constructor; it is shared by every generic instantiation and used
        /// for the information and error traces.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace;
        /// <summary>
        /// Every variable ever constructed, across all T, in creation order; entries are never
        /// removed.
        /// </summary>
        static private readonly List<AssignerVariable> m_variables = new List<AssignerVariable>();


        /// <summary>
        /// One function per variable name, shared by every AssignerVariable&lt;T&gt; created with
        /// that name in Assigner mode.
        /// </summary>
        protected static readonly Dictionary<string, AssignerFunction> s_assignerFunctions = new Dictionary<string, AssignerFunction>();

        /// <summary>
        /// Registers a "Show" command under an "AssignerVariable" level, which sits under the
        /// interpreter's "ASSigner" level. This runs once, before the first use of the class.
        /// </summary>
        static AssignerVariable()
        {
            s_trace = new SeverityTraceSource("AssignerVariable", true);

            CmdLevel assignerVariablesLevel = new CmdLevel("AssignerVariable", "Assigner Variable Diagnostics");
            assignerVariablesLevel.AddCmd(new Cmd("Show", "Show all assigner variables", ShowAllVariables));

            Singleton<Interp>.Instance.FindOrAddLevel("ASSigner").AddCmd(assignerVariablesLevel);
        }

        protected AssignerVariable()
        {
        }

        /// <summary>
        /// Called at the end of each generic constructor, so Show lists only fully built variables.
        /// </summary>
        protected static void AddToList(AssignerVariable variable)
        {
            m_variables.Add(variable);
        }

        /// <summary>
        /// Prints each variable with a two-space indent, separated by blank lines.
        /// </summary>
        private static void ShowAllVariables()
        {
            Console.WriteLine("Showing all assigner variables:");

            foreach (AssignerVariable variable in m_variables)
            {
                Console.WriteLine();
                variable.Show("  ");
            }
        }

        protected abstract void Show(string preamble);
    }

    /// <summary>
    /// Assigner variable structure that can have its value changed
    /// </summary>
    /// <typeparam name="T">The type of variable that is being stored</typeparam>
    public class AssignerVariable<T> : AssignerVariable
    {
        public event AssignerVariableValueChanged<T> OnValueChanged;


        private readonly object m_lock = new object();
        private readonly object m_sendLock = new object();
        private readonly string m_name;
        private readonly ActionInfo<T> m_assignerFunction;
        private readonly AutoEventAssignerControl m_assignerControl;

        private T m_value;
        private bool m_currentlySet;




        /// <summary>
        /// Generic structure for storing an assigner variable
        /// </summary>
        /// <param name="name">The name of the varaible being define to</param>
        /// <param name="location">The location of the varaible Assigner/GraphicsAssigner</param>
        public AssignerVariable(string name, AssignerFunctionLocation location)
        {
            m_name = name;
            // The "_Function" suffix links the two modes. An Assigner-mode function registers
            // under this name, and a control-mode variable assigns its control by it.
            string variableName = name + "_Function";

            if (location == AssignerFunctionLocation.Assigner)
            {

                // Only the first variable created with a given name creates and registers the
                // function; later ones reuse it.
                if (!s_assignerFunctions.ContainsKey(name))
                {
                    ActionInfo<T> variable = new ActionInfo<T>(variableName, 0, AssignerRegularity.Layer, 0);
                    s_assignerFunctions.Add(name, variable);
                }

                // The dictionary is keyed by name only. If the existing function was created for a
                // different T, the cast gives null, and that variable neither receives nor sends
                // values.
                m_assignerFunction = s_assignerFunctions[name] as ActionInfo<T>;

                if (m_assignerFunction != null)
                {
                    m_assignerFunction.OnValueChanged += SetValue;

                    // Starts from the function's last displayed value, if any, so a late-created
                    // variable sees the current value. OnValueChanged is not raised for this start
                    // value.
                    GenericValueEventArgs value = m_assignerFunction.LastDisplayedValue as GenericValueEventArgs;
                    if (value != null)
                    {
                        m_value = (T)value.Value;
                    }
                }

            }
            else  //GraphicsAssigner
            {
                // Control mode owns a private control, which is not shared between variables of
                // the same name.
                m_assignerControl = new AutoEventAssignerControl(name + "_Control", AssignerRegularity.Push);

                m_assignerControl.DisplayChanged += ControlDisplayChanged;
                m_assignerControl.PrepareChanged += ControlPrepareChanged;

                // Assigned at regular 0, index 0 under Layer regularity, which matches how
                // Assigner-mode functions are created.
                Assigner.TheAssigner.AssignByName(m_assignerControl, variableName, AssignerRegularity.Layer, 0, 0, location);
            }

            // Both modes are listed, even when the function cast gave null.
            AddToList(this);
        }

        protected override void Show(string preamble)
        {
            Console.WriteLine("{0}Name:\"{1}\"", preamble, m_name);
            Console.WriteLine("{0}Value:{1}", preamble, m_value);
            Console.WriteLine("{0}Vaule Set:{1}", preamble, m_currentlySet);
            if (m_assignerFunction != null)
            {
                Console.WriteLine("{0}Function:", preamble);
                m_assignerFunction.Show(preamble + "    ");
            }
            if (m_assignerControl != null)
            {
                Console.WriteLine("{0}Control:", preamble);
                m_assignerControl.Show(preamble + "    ");
            }
        }

        /// <summary>
        /// The value associated with the assigner variable
        /// </summary>
        public T Value
        {
            // Every read is traced at information level.
            get
            {
                lock (m_lock)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AssignerVariable \"{0}\" returning {1}", m_name, m_value);
                    return m_value;
                }
            }

            // m_lock covers only the stored value; sending happens outside it so that handlers
            // which read Value do not run under m_lock. m_sendLock keeps sends in store order.
            set
            {
                lock (m_sendLock)
                {
                    lock (m_lock)
                    {
                        m_value = value;
                        m_currentlySet = true;
                    }

                    // In Assigner mode the value goes to the shared function's displays; in
                    // control mode it goes out through the control.
                    if (m_assignerFunction != null)
                    {
                        m_assignerFunction.SendToDisplays(new GenericValueEventArgs(value));
                    }
                    else if (m_assignerControl != null)
                    {
                        m_assignerControl.Send(new GenericValueEventArgs(value));
                    }
                }
            }
        }


        /// <summary>
        /// Only values set through Value mark the variable as set. A value that was only received
        /// never triggers a resend.
        /// </summary>
        private void ControlPrepareChanged(object sender, PrepareEventArgs e)
        {
            bool currentlySet;
            lock (m_lock)
            {
                currentlySet = m_currentlySet;
            }
            if (currentlySet)
            {
                // The resend runs on a thread-pool task rather than inside the prepare handler.
                Task.Factory.StartNew(ControlPrepareAction);
            }
        }


        void ControlPrepareAction()
        {
            // Any exception from the send is traced as an error instead of escaping the task. The
            // thread's debug name is cleared either way.
            try
            {
                ThreadManager.AddAndSetDebugName("AssignerVariable.SendValue");

                SendValue();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ControlPrepareChanged: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void SendValue()
        {
            // It reads through Value, so it takes m_lock and sends the newest stored value at the
            // time of the send.
            m_assignerControl.Send(new GenericValueEventArgs(Value));
        }

        /// <summary>
        /// Casts the generic payload straight to T; a payload of another type throws here.
        /// </summary>
        private void ControlDisplayChanged(object sender, ValueEventArgs e)
        {
            GenericValueEventArgs value = e as GenericValueEventArgs;
            if (value != null)
            {
                SetValue((T)value.Value);
            }
        }

        /// <summary>
        /// Sets the value of the assigner variable from an incoming value
        /// </summary>
        /// <param name="value">The new value</param>
        private void SetValue(T value)
        {
            // Incoming values replace the stored value but leave m_currentlySet unchanged.
            lock (m_lock)
            {
                m_value = value;
            }

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AssignerVariable \"{0}\" SetValue called with {1}", m_name, value);

            // OnValueChanged fires only for incoming values, never for local writes to Value, and
            // it is invoked outside m_lock.
            if (OnValueChanged != null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "    - and calling onvlauechanged...");


                OnValueChanged(m_name, value);
            }
        }


    }
}
