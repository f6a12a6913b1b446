/*
 * A typed variable whose value travels through the assigner in one of two ways, chosen at
 * construction. For the Topology location it attaches to a function in the static Functions map
 * under its name, creating the function if absent. For any other location it creates its own
 * control and assigns it by function name at that location. Values arriving by either path go
 * through SetValue, which stores the value and raises ValueChanged. Writing Value stores the
 * value, marks it set and sends it out the same path, and each instance registers itself for the
 * diagnostic listing.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class AssignerVariable<T> : AssignerVariable
    {
        /// <summary>
        /// Backing delegate for ValueChanged, changed only through the lock-free add and remove
        /// accessors.
        /// </summary>
        private SolutionType<T> valueChanged;
        private readonly String name;
        private readonly AssignerVariableFunction<T> function;
        private readonly AutoEventAssignerControl control;
        private T currentValue;
        /// <summary>
        /// Becomes true only in the Value setter; values arriving through SetValue leave it false,
        /// so only a locally written value is resent on prepare.
        /// </summary>
        private Boolean valueSet;
        /// <summary>
        /// Guards currentValue and valueSet only; it is never held while sending or raising events.
        /// </summary>
        private readonly object sync = new object();

        public AssignerVariable(String name, AssignerFunctionLocation location)
        {
            this.name = name;
            String functionName = name + "_Function";

            if (location == AssignerFunctionLocation.Topology)
            {
                // The map is keyed by the variable name, so every Topology variable with the same
                // name shares one function and adds its own handler to it.
                if (!Functions.ContainsKey(name))
                {
                    AssignerVariableFunction<T> newFunction =
                        new AssignerVariableFunction<T>(functionName, 0, AssignerRegularity.CompoundCachedNoOverflow, 0);
                    Functions.Add(name, newFunction);
                }

                // The as cast gives null if the stored function was made for another T, and the
                // variable then has neither a function nor a control.
                function = Functions[name] as AssignerVariableFunction<T>;

                if (function != null)
                {
                    function.ValueReceived += SetValue;
                    // Seeds currentValue from what the shared function last displayed, so a new
                    // variable starts from the current shown value; the cast throws if that value
                    // is not a T.
                    GenericValueEventArgs lastValue = function.LastDisplayedValue as GenericValueEventArgs;

                    if (lastValue != null)
                    {
                        currentValue = (T)lastValue.Value;
                    }
                }
            }
            else
            {
                control = new AutoEventAssignerControl(name + "_Control", AssignerRegularity.CompoundCached, 0, 0);
                control.DisplayChanged += ControlDisplayChanged;
                control.PrepareChanged += ControlPrepareChanged;

                // Assigns by name + "_Function", the same name a Topology variable gives its
                // function.
                Assigner.TheAssigner.AssignByName(control, functionName, AssignerRegularity.CompoundCachedNoOverflow,
                    AssignerValueType.None, AssignerCountDirection.Horizontal, location);
            }

            Register(this);
        }

        /// <summary>
        /// Each accessor reads the delegate, builds the combined list and swaps it in only if no
        /// other thread changed it meanwhile, retrying otherwise, so concurrent subscriptions are
        /// not lost.
        /// </summary>
        public event SolutionType<T> ValueChanged
        {
            add
            {
                SolutionType<T> current = valueChanged;
                SolutionType<T> previous;
                do
                {
                    previous = current;
                    SolutionType<T> combined = (SolutionType<T>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                SolutionType<T> current = valueChanged;
                SolutionType<T> previous;
                do
                {
                    previous = current;
                    SolutionType<T> combined = (SolutionType<T>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, previous);
                }
                while (current != previous);
            }
        }

        protected override void Show(String indent)
        {
            Console.WriteLine("{0}Name:\"{1}\"", indent, name);
            Console.WriteLine("{0}Value:{1}", indent, currentValue);
            Console.WriteLine("{0}Vaule Set:{1}", indent, valueSet);

            if (function != null)
            {
                Console.WriteLine("{0}Function:", indent);
                function.Show(indent + "    ");
            }

            if (control != null)
            {
                Console.WriteLine("{0}Control:", indent);
                control.Show(indent + "    ");
            }
        }

        public T Value
        {
            get
            {
                lock (sync)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "AssignerVariable \"{0}\" returning {1}", name,
                        currentValue);
                    return currentValue;
                }
            }

            set
            {
                lock (sync)
                {
                    currentValue = value;
                    valueSet = true;
                }

                // The send happens after the lock is released; the function path takes precedence
                // when both fields are set.
                if (function != null)
                {
                    function.SendToDisplays(new GenericValueEventArgs(value));
                }
                else if (control != null)
                {
                    control.Send(new GenericValueEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Resends only a value that was written through the Value setter, on a separate task so
        /// this handler returns without waiting for the send.
        /// </summary>
        private void ControlPrepareChanged(object sender, PrepareEventArgs args)
        {
            Boolean isSet;

            lock (sync)
            {
                isSet = valueSet;
            }

            if (isSet)
            {
                Task.Factory.StartNew(SendValueSafely);
            }
        }

        private void SendValue()
        {
            // Reads through the Value getter, so the value is taken under the lock and logged.
            control.Send(new GenericValueEventArgs(Value));
        }

        private void ControlDisplayChanged(object sender, ValueEventArgs args)
        {
            GenericValueEventArgs genericArgs = args as GenericValueEventArgs;

            if (genericArgs != null)
            {
                SetValue((T)genericArgs.Value);
            }
        }

        /// <summary>
        /// Updates the stored value and notifies subscribers on the caller's thread, but neither
        /// marks the value as set nor sends it back out.
        /// </summary>
        private void SetValue(T newValue)
        {
            lock (sync)
            {
                currentValue = newValue;
            }

            Log.TraceEvent(TraceEventType.Information, 0, "AssignerVariable \"{0}\" SetValue called with {1}", name,
                newValue);

            if (valueChanged != null)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "    - and calling onvlauechanged...");
                valueChanged(name, newValue);
            }
        }

        /// <summary>
        /// Exceptions from the send are logged rather than left on the task, and ShowDevice in the
        /// finally block runs whether or not the send succeeded.
        /// </summary>
        private void SendValueSafely()
        {
            try
            {
                CommandTableAspectToken.UncheckRegistry("AssignerVariable.SendValue");
                SendValue();
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ControlPrepareChanged: {0}", ex);
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }
    }
}
