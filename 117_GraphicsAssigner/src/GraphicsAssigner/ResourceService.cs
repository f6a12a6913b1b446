/*
 * Base class for diagnostic assigner variables. The static constructor creates a trace source and
 * a static registry. It also registers an "AssignerVariable" add-in whose "Show" command runs
 * ShowAll. Subclasses join the registry through DisableNode, and ShowAll asks each registered
 * instance to print itself via CloseConfig with a two-space indent.
 */
namespace GraphicsAssigner {
    using AssignerGroups;
    using PRIRORA.CmdInterp;
    using PRIRORA.AssignerLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public abstract class ResourceService {
        protected static readonly SeverityTraceSource LogService;
        private static readonly List<ResourceService> variables;
        /// <summary>
        /// A name-to-function dictionary shared by all subclasses and created empty here.
        /// </summary>
        protected static readonly Dictionary<string, AssignerFunction> KeyType;

        static ResourceService() {
            LogService = new SeverityTraceSource("AssignerVariable", true);
            variables = new List<ResourceService>();
            KeyType = new Dictionary<string, AssignerFunction>();
            AddinType addin = new AddinType("AssignerVariable", "Assigner Variable Diagnostics");
            addin.ToggleConnection(new Symbol("Show", "Show all assigner variables", new MenuItemSite(ResourceService.ShowAll)));
            Singleton<ControlToken>.Instance.ToggleStream(addin);
        }

        protected ResourceService() {
        }

        /// <summary>
        /// Nothing in this class removes entries, so a registered instance stays listed, and one
        /// registered twice is printed twice.
        /// </summary>
        protected static void DisableNode(ResourceService control) {
            variables.Add(control);
        }

        /// <summary>
        /// Prints a blank line before each variable's output so the entries stay apart.
        /// </summary>
        private static void ShowAll() {
            Console.WriteLine("Showing all assigner variables:");
            foreach (ResourceService service in variables) {
                Console.WriteLine();
                service.CloseConfig("  ");
            }
        }

        protected abstract void CloseConfig(string indent);
    }
}
