/*
 * Base for assigner diagnostic variables, keeping a process-wide registry of them. The static
 * constructor adds an "AssignerVariable Show" command under the "ASSigner" level of the command
 * interpreter. That command prints every variable that a subclass has added through AddToList, in
 * the order they were added.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib {
    public abstract class AssignerVariable {
        static AssignerVariable() {
            var cmdLevel = new CmdLevel("AssignerVariable", "Assigner Variable Diagnostics");
            cmdLevel.AddCmd(new Cmd("Show", "Show all assigner variables", Show));
            Singleton<Interp>.Instance.FindOrAddLevel("ASSigner", null).AddCmd(cmdLevel);
        }

        protected AssignerVariable() { }

        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AssignerVariable");
        /// <summary>
        /// Only entries added through AddToList appear in the Show command output.
        /// </summary>
        private static readonly List<AssignerVariable> s_assignerVariables = new List<AssignerVariable>();
        protected static readonly Dictionary<string, AssignerFunction> s_assignerFunctions = new Dictionary<string,AssignerFunction>();

        protected static void AddToList(AssignerVariable variable) => s_assignerVariables.Add(variable);
        protected abstract void Show(string preamble);
        private static void Show() {
            Console.WriteLine("Showing all assigner variables:");
            foreach (AssignerVariable variable in s_assignerVariables) {
                Console.WriteLine();
                // Each variable prints itself after a blank line, indented by two spaces.
                variable.Show("  ");
            }
        }
    }
}
