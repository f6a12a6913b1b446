/*
 * Provides a non-generic base that keeps a static registry of every variable and the shared map of
 * Topology functions, plus a function type that forwards incoming values to typed subscribers. The
 * static constructor builds the log, the registry, the map and a diagnostic site whose "Show" icon
 * calls ShowAll. ShowAll prints each registered variable through its own Show override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Function whose Input unwraps a GenericValueEventArgs payload as T and hands it to
    /// ValueReceived subscribers.
    /// </summary>
    class AssignerVariableFunction<T> : AssignerFunction
    {
        private Action<T> valueReceived;

        public AssignerVariableFunction(String name, Int32 index, AssignerRegularity regularity, Int32 length)
            : base(name, regularity, index, length, DisplayAs.Invalid, null, InputValidity.DataAndErrors, OutputValidity.DataAndErrors, DisplayUnits.Unknown, LedColourType.Monochrome, true)
        {
        }

        /// <summary>
        /// Uses the same compare-exchange retry loop as ValueChanged, so concurrent subscribers do
        /// not overwrite each other.
        /// </summary>
        public event Action<T> ValueReceived
        {
            add
            {
                Action<T> current = valueReceived;
                Action<T> previous;
                do
                {
                    previous = current;
                    Action<T> combined = (Action<T>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref valueReceived, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                Action<T> current = valueReceived;
                Action<T> previous;
                do
                {
                    previous = current;
                    Action<T> combined = (Action<T>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref valueReceived, combined, previous);
                }
                while (current != previous);
            }
        }

        protected override void Input(ValueEventArgs args)
        {
            GenericValueEventArgs genericArgs = args as GenericValueEventArgs;

            // Arguments of any other type, or input with no subscribers, are dropped silently.
            if (genericArgs != null && valueReceived != null)
            {
                // The cast throws if the payload is not a T.
                valueReceived((T)genericArgs.Value);
            }
        }
    }

    // Class to diagnose the assigner variables
    public abstract class AssignerVariable
    {
        protected static readonly SeverityTraceSource Log;
        /// <summary>
        /// Register only appends, so every constructed variable stays referenced for ShowAll.
        /// </summary>
        private static readonly List<AssignerVariable> Variables;
        /// <summary>
        /// Keyed by the variable name rather than the function name and shared by all closed
        /// generic types.
        /// </summary>
        protected static readonly Dictionary<String, AssignerFunction> Functions;

        /// <summary>
        /// Runs once before the first use of the type, so the site is connected when the first
        /// variable is created.
        /// </summary>
        static AssignerVariable()
        {
            Log = new SeverityTraceSource("AssignerVariable", true);
            Variables = new List<AssignerVariable>();
            Functions = new Dictionary<String, AssignerFunction>();

            DatabaseSite site = new DatabaseSite("AssignerVariable", "Assigner Variable Diagnostics");
            site.SelectIcon(new ToolbarOptions("Show", "Show all assigner variables", ShowAll));
            Singleton<DatabaseScope>.Instance.ConnectStore(site);
        }

        protected AssignerVariable()
        {
        }

        protected static void Register(AssignerVariable variable)
        {
            Variables.Add(variable);
        }

        private static void ShowAll()
        {
            Console.WriteLine("Showing all assigner variables:");

            foreach (AssignerVariable variable in Variables)
            {
                Console.WriteLine();
                // Two-space indent; nested function and control output is indented a further four
                // spaces by Show.
                variable.Show("  ");
            }
        }

        protected abstract void Show(String indent);
    }
}
