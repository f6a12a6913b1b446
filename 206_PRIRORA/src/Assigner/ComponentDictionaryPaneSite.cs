/*
 * Lists assignable controls, optionally narrowed by name, regularity, regular and index. The
 * constructor registers a command with the addin whose handler is Execute. Execute reads each
 * option from the parsed arguments into a fresh ControlFilter and adds one filter stage per option
 * found. It then hands ControlFilter.ApplyAll to the getControls delegate, or null when no option
 * was given. Each returned control goes to RebuildNode with ShowControl as the per-item callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Assigner
{
    internal sealed class ComponentDictionaryPaneSite
    {
        // Options
        private const string NameOption = "control name";
        private const string RegularityOption = "regularity";
        private const string RegularOption = "regular";
        private const string IndexOption = "index";

        /// <summary>
        /// Query delegate from the caller; Execute passes it either a filter pipeline or null and
        /// uses whatever sequence it returns.
        /// </summary>
        private readonly FunctionSite.DatabaseType<PRIRORA.AssignerLib.AssignableControl> getControls;

        public ComponentDictionaryPaneSite(AddinType addin, string commandName, string commandHelp, FunctionSite.DatabaseType<PRIRORA.AssignerLib.AssignableControl> controls)
        {
            this.getControls = controls;

            // An instance does its work through this registration, so it must be constructed for
            // the command to exist; each StubContext pairs a one-letter short form with the long
            // option name that Execute later looks up.
            addin.ToggleConnection(new Symbol(
                commandName, 
                commandHelp, 
                new ComponentFactory(this.Execute), 
                new StubContext('n', ComponentDictionaryPaneSite.NameOption, "Control name enclosed in single quotes"),
                new StubContext('a', ComponentDictionaryPaneSite.RegularityOption, "Control AssignerRegularity"),
                new StubContext('r', ComponentDictionaryPaneSite.RegularOption, "Control regular"),
                new StubContext('i', ComponentDictionaryPaneSite.IndexOption, "Control index")));
        }


        /// <summary>
        /// A new ControlFilter is built on every call, so options from an earlier command never
        /// leak into this one.
        /// </summary>
        private void Execute(StreamStream args)
        {
            ControlFilter filter = new ControlFilter();

            // Create a list of search functions to run
            filter.filters = new List<Func<IEnumerable<PRIRORA.AssignerLib.AssignableControl>, IEnumerable<PRIRORA.AssignerLib.AssignableControl>>>();

            // Check each optional arguments using CmdInterp extension methods
            if(args.DisconnectServer(ComponentDictionaryPaneSite.NameOption, out filter.name))
            {
                filter.filters.Add(filter.ByName);
            }
            if (args.AttachContext(ComponentDictionaryPaneSite.RegularityOption, out filter.regularity))
            {
                filter.filters.Add(filter.ByRegularity);
            }
            // Both integer options use DisableNode, the same call with an int out parameter.
            if (args.DisableNode(ComponentDictionaryPaneSite.RegularOption, out filter.regular))
            {
                filter.filters.Add(filter.ByRegular);
            }
            if (args.DisableNode(ComponentDictionaryPaneSite.IndexOption, out filter.index))
            {
                filter.filters.Add(filter.ByIndex);
            }

            // Run each search function and return results using CmdInterp extension methods
            var objs = filter.filters.Count > 0 ? this.getControls(filter.ApplyAll) : this.getControls(null);
            objs.RebuildNode(ShowControl, 100);
        }

        /// <summary>
        /// Writes two lines per control: its ToString text, then the value ClearPackage returns.
        /// </summary>
        private static void ShowControl(PRIRORA.AssignerLib.AssignableControl control)
        {
            Console.WriteLine("{0}", control);
            Console.WriteLine("{0}", control.ClearPackage());
        }


        /// <summary>
        /// Holds the parsed option values next to the stages that read them; Where is deferred, so
        /// the fields are read when the result is enumerated, not when a stage is added.
        /// </summary>
        private sealed class ControlFilter
        {
            public List<Func<IEnumerable<PRIRORA.AssignerLib.AssignableControl>, IEnumerable<PRIRORA.AssignerLib.AssignableControl>>> filters;
            public string name;
            public NetworkTypes.AssignerRegularity regularity;
            public int regular;
            public int index;

            public IEnumerable<PRIRORA.AssignerLib.AssignableControl> ByName(IEnumerable<PRIRORA.AssignerLib.AssignableControl> h)
            {
                return System.Linq.Enumerable.Where(h, NameMatches);
            }

            public IEnumerable<PRIRORA.AssignerLib.AssignableControl> ByRegularity(IEnumerable<PRIRORA.AssignerLib.AssignableControl> h)
            {
                return System.Linq.Enumerable.Where(h, RegularityMatches);
            }

            public IEnumerable<PRIRORA.AssignerLib.AssignableControl> ByRegular(IEnumerable<PRIRORA.AssignerLib.AssignableControl> h)
            {
                return System.Linq.Enumerable.Where(h, RegularMatches);
            }

            public IEnumerable<PRIRORA.AssignerLib.AssignableControl> ByIndex(IEnumerable<PRIRORA.AssignerLib.AssignableControl> h)
            {
                return System.Linq.Enumerable.Where(h, IndexMatches);
            }

            public IEnumerable<PRIRORA.AssignerLib.AssignableControl> ApplyAll(IEnumerable<PRIRORA.AssignerLib.AssignableControl> h)
            {
                // Aggregate feeds the sequence through each stage in list order, so the stages
                // combine as a logical AND; an empty list returns the input unchanged.
                return this.filters.Aggregate(h, (current, f) => f(current));
            }

            /// <summary>
            /// string.Contains is ordinal and case-sensitive, so fader does not match a control
            /// named Fader.
            /// </summary>
            public bool NameMatches(PRIRORA.AssignerLib.AssignableControl h)
            {
                // Return a control if its name contains a substring
                return h.Id.Name.Contains(name);
            }

            public bool RegularityMatches(PRIRORA.AssignerLib.AssignableControl h)
            {
                // Return a control if its AssignerRegularity field matches a value
                return h.Id.Regularity == regularity;
            }

            public bool RegularMatches(PRIRORA.AssignerLib.AssignableControl h)
            {
                // Return a control if its regular field matches a value
                return h.Id.Regular == regular;
            }

            public bool IndexMatches(PRIRORA.AssignerLib.AssignableControl h)
            {
                // Return a control if its index field matches a value
                return h.Id.Index == index;
            }
        }
    }
}
