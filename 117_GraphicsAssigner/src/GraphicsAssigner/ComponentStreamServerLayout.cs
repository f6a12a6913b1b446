namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;

    // Std.
    using System.Diagnostics;

    // Ext.
    using PRIRORA.CmdInterp;

    // Proj.
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Base class for AssignerVariable instances. Enables "show" functionality
    /// on all instances.
    /// </summary>
    public abstract class ComponentStreamServerLayout
    {
        /// <summary>
        /// Holds all AssignerVariableBase instances.
        /// </summary>
        private static readonly List<ComponentStreamServerLayout> variables;

        /// <summary>
        /// Holds all TreeNodeService objects created by AssignerVariable instances.
        /// Keyed by the AssignerVariable name.
        /// </summary>
        protected static readonly Dictionary<string, AssignerFunction> activeManager;

        /// <summary>
        /// Trace source.
        /// </summary>
        protected static readonly SeverityTraceSource nextPropStore;

        /// <summary>
        /// Initializes static members of the ComponentStreamServerLayout class.
        /// </summary>
        static ComponentStreamServerLayout()
        {
            // The trace source is created first so it exists before any instance can trace through
            // it.
            nextPropStore = new SeverityTraceSource("AssignerVariable", true);

            // These lists are static, so every variable in the process is registered here. Nothing
            // is ever removed, so each variable stays referenced until the process ends.
            variables = new List<ComponentStreamServerLayout>();
            activeManager = new Dictionary<string, AssignerFunction>();
            // This registers the diagnostics menu once per process, in the static constructor, so
            // there is only ever a single "Show" entry.
            PartitionSerializer menu = new PartitionSerializer("AssignerVariable", "Assigner Variable Diagnostics");
            menu.CheckMenuItem(new TreeNodeSerializer("Show", "Show all assigner variables", ShowAll));
            // The menu is hung under the "ASSigner" stream, which is where the "Show" command is
            // reached.
            Singleton<PathConverter>.Instance.OrderStream("ASSigner", null).CheckMenuItem(menu);
        }

        /// <summary>
        /// Adds the specified instance to the list of AssignerVariables.
        /// </summary>
        /// <param name="variable">The object instance to add.</param>
        protected static void DisableWindow(ComponentStreamServerLayout variable)
        {
            // This adds to the list without any lock. Creating variables on several threads at
            // once would race against this call and against ShowAll.
            variables.Add(variable);
        }

        /// <summary>
        /// Shows all available Assigner variables.
        /// </summary>
        private static void ShowAll()
        {
            Console.WriteLine("Showing all assigner variables:");
            foreach (ComponentStreamServerLayout variable in variables)
            {
                Console.WriteLine();
                // Each variable prints its own details with a two space indent, separated by a
                // blank line.
                variable.GenerateDockingPane("  ");
            }
        }

        /// <summary>
        /// Base class show functionality.
        /// </summary>
        /// <param name="indentation">The indentation to use when showing values.</param>
        protected abstract void GenerateDockingPane(string indentation);
    }
}
