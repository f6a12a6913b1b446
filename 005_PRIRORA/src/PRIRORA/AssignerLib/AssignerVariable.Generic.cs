/*
 * Holds one value of type T that is kept in step across the assigner network. The value is hosted
 * locally through a DeploymentSettings<T> registered under the variable's name, or reached
 * remotely through an AutoEventAssignerControl bound to the function id name + "_Function".
 * Writing Value stores it and pushes it out through whichever of the two exists. Values arriving
 * from the network go through SetValue, which updates the stored copy and raises OnValueChanged.
 * When the remote control signals a prepare, a value already written locally is re-sent on a
 * background task.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;


namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// A variable that can be synchronized across the entire assigner network
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AssignerVariable<T> : AssignerVariable
    {
        /// <summary>
        /// Invoked when the variable's value changes
        /// </summary>
        public event AssignerVariableValueChanged<T> OnValueChanged;

        readonly string m_name;
        readonly DeploymentSettings<T> m_function;
        readonly AutoEventAssignerControl m_control;
        T m_value;
        /// <summary>
        /// True only after Value has been written locally. Values received through SetValue or
        /// seeded in the constructor leave it false, so only a local write triggers the re-send in
        /// OnControlPrepareChanged.
        /// </summary>
        bool m_valueSet;
        readonly object m_lock = new object();
        readonly object m_sendLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Unique name for the variable</param>
        /// <param name="location">If Assigner should call a function for this value, the location of this function</param>
        public AssignerVariable(string name, AssignerFunctionLocation location)
        {
            m_name = name;
            string functionName = name + "_Function";
            if (location == AssignerFunctionLocation.Here)
            {
                // A second variable with the same name reuses the settings already registered, so
                // both share one function and both receive its LoadSettings calls.
                if (!s_assignerFunctions.ContainsKey(name))
                {
                    DeploymentSettings<T> settings = new DeploymentSettings<T>(
                        functionName,
                        0,
                        AssignerRegularity.PerConsole,
                        0);
                    s_assignerFunctions.Add(name, settings);
                }
                //Checked to find the object immediately above, so just look it up
                m_function =
                    s_assignerFunctions[name] as DeploymentSettings<T>;
                // If the entry under this name is not a DeploymentSettings<T>, the as-cast yields
                // null and the variable neither listens to nor sends through a function.
                if (m_function != null)
                {
                    m_function.LoadSettings += SetValue;
                    // Seeds the local copy from the last displayed value when there is one,
                    // without marking it as set.
                    GenericValueEventArgs lastValue = m_function.LastDisplayedValue as GenericValueEventArgs;
                    if (lastValue != null)
                    {
                        m_value = (T)lastValue.Value;
                    }
                }
            }
            else
            {
                // In the remote case the control is assigned to the function id built from the
                // same name, and its two events feed values in and trigger re-sends.
                m_control = new AutoEventAssignerControl(name + "_Control", AssignerRegularity.PerConsole, 0, 0);
                m_control.DisplayChanged += OnControlDisplayChanged;
                m_control.PrepareChanged += OnControlPrepareChanged;
                Assigner.TheAssigner.AssignById(
                    m_control,
                    new NetworkFunctionId(
                        functionName,
                        AssignerRegularity.PerConsole,
                        0, 0,
                        location));
            }
            AddToList(this);
        }

        /// <summary>
        /// Output the current value
        /// </summary>
        /// <param name="preamble">Text that starts each line</param>
        protected override void Show(string preamble)
        {
            Console.WriteLine($"{preamble}Name:\"{m_name}\"");
            Console.WriteLine($"{preamble}Value:{m_value}");
            Console.WriteLine($"{preamble}Value Set:{m_valueSet}");
            if (m_function != null)
            {
                Console.WriteLine($"{preamble}Function:");
                m_function.Show(preamble + "    ");
            }
            if (m_control != null)
            {
                Console.WriteLine($"{preamble}Control:");
                m_control.Show(preamble + "    ");
            }
        }

        /// <summary>
        /// Value to use
        /// </summary>
        public T Value
        {
            //Read
            get
            {
                T result;

                lock (m_lock)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AssignerVariable \"{0}\" returning {1}", m_name, m_value);
                    result = m_value;
                }
                
                return result;
            }
            //Write
            set
            {
                lock (m_sendLock)
                {
                    lock (m_lock)
                    {
                        m_value = value; 
                        m_valueSet = true;
                    }
                    if (m_function != null)
                    {
                        // The send happens outside m_lock, so a slow network call does not block
                        // readers of Value; m_sendLock keeps sends in store order.
                        m_function.SendToDisplays(new GenericValueEventArgs(value));
                    }
                    else if (m_control != null)
                    {
                        m_control.Send(new GenericValueEventArgs(value));
                    }
                }
            }
        }


        void OnControlPrepareChanged(object sender, PrepareEventArgs e)
        {
            bool valueSet;
            lock (m_lock)
            {
                valueSet = m_valueSet;
            }
            // The send runs on a thread-pool task, so this event handler returns without waiting
            // on the network.
            if (valueSet)
            {
                Task.Run(SendValue);
            }
        }

        void SendCurrentValue()
        {
            // Reads through Value, which takes m_lock, so the value sent is the one stored at the
            // moment of sending.
            m_control.Send(new GenericValueEventArgs(
                    Value));
        }

        void OnControlDisplayChanged(object sender, ValueEventArgs e)
        {
            // Other ValueEventArgs types are ignored, and a payload whose Value cannot be cast to
            // T makes the cast throw.
            if (e is GenericValueEventArgs genericArgs)
            {
                SetValue((T)genericArgs.Value);
            }
        }

        void SetValue(T newValue)
        {
            // Only the value is updated and m_valueSet keeps its state, so a received value is
            // never treated as a local write.
            lock (m_lock)
            {
                m_value = newValue;
            }
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AssignerVariable \"{0}\" SetValue called with {1}", m_name, newValue);
            // Copying the delegate to a local means a handler removed on another thread cannot
            // turn it null between the check and the call. Handlers run outside m_lock.
            AssignerVariableValueChanged<T> handler = OnValueChanged;
            if (handler != null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "    - and calling OnValueChanged...");
                handler(m_name, newValue);
            }
        }

        void SendValue()
        {

            try
            {
                // Names the worker thread for debugging, and the finally block clears the name
                // even when the send throws.
                ThreadManager.AddAndSetDebugName("AssignerVariable.SendValue");

                SendCurrentValue();
                return;
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ControlPrepareChanged: {0}", new object[] { ex });
                // After tracing, the exception is either rethrown into the task or swallowed so
                // the task completes normally, depending on the process-wide setting.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
                return;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
                      
                      
    }

 }
