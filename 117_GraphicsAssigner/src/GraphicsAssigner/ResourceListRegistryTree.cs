namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Gives the console insight into the assigner variable.
    /// </summary>
    public abstract class ResourceListRegistryTree
    {
        /// <summary>Trace source for this class, which can be dynamically enhanced.</summary>
        protected static readonly SeverityTraceSource VariableTrace = new SeverityTraceSource("AssignerVariable", true);

        /// <summary>
        /// List of all the assigner variables so that they can be shown.
        /// </summary>
        private static readonly List<ResourceListRegistryTree> variableList = new List<ResourceListRegistryTree>();

        /// <summary>
        /// Dictionary of all the assigner variables so that they can be retrieved by name.
        /// </summary>
        protected static readonly Dictionary<string, AssignerFunction> namedFunctions = new Dictionary<string, AssignerFunction>();

        /// <summary>
        /// Initializes static members of the <see cref="ResourceListRegistryTree"/> class.
        /// </summary>
        static ResourceListRegistryTree()
        {
            // Registers a diagnostics command scope so that "Show" lists every variable created
            // through AddVariable.
            SymbolScope scope = new SymbolScope("AssignerVariable", "Assigner Variable Diagnostics");
            scope.HideMethod(new TeltanexScope("Show", "Show all assigner variables", ShowAllVariables));
            // Runs once per process, before the first variable is built, so the command exists
            // before any variable is listed.
            Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream("ASSigner", null).HideMethod(scope);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceListRegistryTree"/> class.
        /// </summary>
        protected ResourceListRegistryTree()
        {
        }

        /// <summary>
        /// Adds the given assigner variable to the console as something that can be shown.
        /// </summary>
        /// <param name="variable">Assigner variable to add to console.</param>
        protected static void AddVariable(ResourceListRegistryTree variable)
        {
            // Variables are never removed, so the list holds every instance for the life of the
            // process and keeps each one reachable.
            variableList.Add(variable);
        }

        /// <summary>
        /// Writes this assigner variable's diagnostics to the console.
        /// </summary>
        /// <param name="indent">Indentation to put before diagnostics.</param>
        protected abstract void ShowDiagnostics(string indent);

        /// <summary>
        /// Shows the diagnostics of all known assigner variables.
        /// </summary>
        private static void ShowAllVariables()
        {
            // The list is read without a lock; a variable constructed on another thread during
            // this loop can make the enumeration throw.
            Console.WriteLine("Showing all assigner variables:");
            foreach (ResourceListRegistryTree iterator in variableList)
            {
                Console.WriteLine();
                // Each variable prints its own block with a two-space indent, separated by a blank
                // line.
                iterator.ShowDiagnostics("  ");
            }
        }
    }
}
