/*
 * Presents one global and one scene snapshot filter as a single ISnapshotFilter. Store and recall
 * need both filters to agree, InquiredOf needs either, and a section is hidden only if both hide
 * it; every setter and Reset is forwarded to both. The combiner subscribes to each inner filter's
 * change events and re-raises them through its own FilterChanged and DisplayChanged. It swaps
 * those subscriptions when SetSceneFilter replaces the scene filter and drops them in
 * ForgetFilters. An optional command level gets a terminal command that prints the combined
 * store/recall grid.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// Combine one global snapshot filter and one scene filter and allow control as if they were one.
    /// A store/recall is only returned if both filters return it.
    /// Setting a store/recall is applied to both filters.
    /// </summary>
    public class FilterCombiner : ISnapshotFilter
    {
        /// <summary>
        /// Set by the constructor and cleared only by ForgetFilters; every query and setter
        /// dereferences it.
        /// </summary>
        private ISnapshotFilter _globalFilter;

        /// <summary>
        /// Null until SetSceneFilter is called; Store, Recall, the setters and Reset call into it
        /// unconditionally, so a scene filter must be set before they are used.
        /// </summary>
        private ISnapshotFilter _sceneFilter;

        /// <summary>
        /// Backing delegates for the two events, written only through the compare-exchange loops in
        /// the accessors.
        /// </summary>
        private Action _filterChanged;
        private Action _displayChanged;

        public FilterCombiner(ISnapshotFilter globalFilter, CmdLevel level = null)
        {
            _globalFilter = globalFilter;
            // Subscribing here re-raises global changes to this combiner's listeners from
            // construction on, even before a scene filter exists.
            globalFilter.FilterChanged += OnGlobalFilterChanged;
            globalFilter.DisplayChanged += OnGlobalDisplayChanged;
            _sceneFilter = null;
            if (level != null)
            {
                RegisterCommands(level);
            }
        }

        /// <summary>
        /// Enum names are cached once; ShowCombined uses them for labels and widths and uses their
        /// positions as enum values, so the enums' values are expected to run 0 to n-1.
        /// </summary>
        private static readonly string[] RegularityNames = Enum.GetNames(typeof(AssignerRegularity));

        private static readonly string[] SectionNames = Enum.GetNames(typeof(AutoSection));

        public event Action FilterChanged
        {
            // Lock-free add: reads the current delegate, builds the combined one, and swaps it in
            // only if the field still holds what was read; if another thread changed it in
            // between, the loop retries with the newer value so no handler is lost.
            add
            {
                Action orig;
                Action current = _filterChanged;
                do
                {
                    orig = current;
                    Action xchg = (Action)Delegate.Combine(orig, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _filterChanged, xchg, orig);
                }
                while (current != orig);
            }
            // Same retry pattern with Delegate.Remove; removing a handler that is not in the list
            // leaves the list unchanged.
            remove
            {
                Action orig;
                Action current = _filterChanged;
                do
                {
                    orig = current;
                    Action xchg = (Action)Delegate.Remove(orig, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _filterChanged, xchg, orig);
                }
                while (current != orig);
            }
        }

        public event Action DisplayChanged
        {
            // Same compare-exchange pattern as FilterChanged, applied to the display event.
            add
            {
                Action orig;
                Action current = _displayChanged;
                do
                {
                    orig = current;
                    Action xchg = (Action)Delegate.Combine(orig, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _displayChanged, xchg, orig);
                }
                while (current != orig);
            }
            remove
            {
                Action orig;
                Action current = _displayChanged;
                do
                {
                    orig = current;
                    Action xchg = (Action)Delegate.Remove(orig, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _displayChanged, xchg, orig);
                }
                while (current != orig);
            }
        }

        /// <summary>
        /// A change in either inner filter raises the same combined event, so listeners cannot tell
        /// which filter changed.
        /// </summary>
        private void OnGlobalFilterChanged()
        {
            if (_filterChanged != null)
            {
                _filterChanged();
            }
        }

        private void OnSceneFilterChanged()
        {
            if (_filterChanged != null)
            {
                _filterChanged();
            }
        }

        private void OnGlobalDisplayChanged()
        {
            if (_displayChanged != null)
            {
                _displayChanged();
            }
        }

        private void OnSceneDisplayChanged()
        {
            if (_displayChanged != null)
            {
                _displayChanged();
            }
        }


        /// <summary>
        /// Unhooks the previous scene filter before hooking the new one, so a replaced filter no
        /// longer raises events through this combiner; sceneFilter must not be null because the
        /// subscriptions dereference it.
        /// </summary>
        public void SetSceneFilter(ISnapshotFilter sceneFilter)
        {
            if (_sceneFilter != null)
            {
                _sceneFilter.FilterChanged -= OnSceneFilterChanged;
                _sceneFilter.DisplayChanged -= OnSceneDisplayChanged;
            }
            _sceneFilter = sceneFilter;
            _sceneFilter.FilterChanged += OnSceneFilterChanged;
            _sceneFilter.DisplayChanged += OnSceneDisplayChanged;
        }

        /// <summary>
        /// Releases the event subscriptions that would otherwise keep this combiner reachable from
        /// the inner filters; afterwards both fields are null, so the combiner must not be queried
        /// or set again.
        /// </summary>
        public void ForgetFilters()
        {
            _globalFilter.FilterChanged -= OnGlobalFilterChanged;
            _globalFilter.DisplayChanged -= OnGlobalDisplayChanged;
            _globalFilter = null;
            if (_sceneFilter != null)
            {
                _sceneFilter.FilterChanged -= OnSceneFilterChanged;
                _sceneFilter.DisplayChanged -= OnSceneDisplayChanged;
                _sceneFilter = null;
            }
        }

        private void RegisterCommands(CmdLevel level)
        {
            // Registers a terminal command that runs ShowCombined; ShowCombined reads the
            // command's optional integer argument itself.
            level.AddCmd(new Cmd("SHOWCOMbined", "Show combined snapshot filter here on the terminal!",
                                 ShowCombined));
        }

        /// <summary>
        /// Show the current enables
        /// </summary>
        internal void ShowCombined()
        {
            // Regularity 0 selects the rolled-up view over every regularity; a non-zero argument
            // lists each regular of that one regularity.
            AssignerRegularity regularity = (AssignerRegularity)0;
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                int regular;
                Singleton<Interp>.Instance.GetInt(out regular);
                regularity = (AssignerRegularity)regular;
            }

            // The widest regularity name sets the label column width, and the widest section name
            // sets the number of header rows.
            int maxReg = RegularityNames.Select(name => name.Length).Max();
            int maxAS = SectionNames.Select(name => name.Length).Max();

            string[] sections = SectionNames;
            for (int i = 0; i < sections.Length; i++)
            {
                // Left padding to a common length bottom-aligns the names, so header row i holds
                // character i of every name and each name ends on the last header row.
                sections[i] = sections[i].PadLeft(maxAS); //right aligns the text
            }

            Console.WriteLine("Rolled-up global filter - S=Store, R=Recall, B=Both, N=Neither, ?=Mixed");
            // One column covers the space after the regularity label; the detail view adds four
            // for the 3-wide regular number and its space, e.g. maxReg 8 gives an indent of 9 or
            // 13.
            int champ = 1;
            if (regularity != 0)
            {
                champ += 4;
            }
            string EP1 = "";
            EP1 = EP1.PadLeft(maxReg + champ);
            // Each pass prints one header row with one character from every section name, so each
            // section name reads top to bottom above its column.
            for (int i = 0; i < maxAS; i++)
            {
                Console.Write("{0}", EP1);
                for (int j = 0; j < sections.Length; j++)
                {
                    Console.Write("{0}", sections[j][i]);
                    if (j == sections.Length - 1)
                    {
                        Console.WriteLine("");
                    }
                }
            }
            if (regularity == 0)
            {
                for (int regnum = 0; regnum < RegularityNames.Length; regnum++)
                {
                    Console.Write("{0} ", (RegularityNames[regnum].PadLeft(maxReg)));
                    for (int i = 0; i < SectionNames.Length; i++)
                    {
                        string trace = string.Empty;
                        // The upper bound falls back to 0 when Max is int.MaxValue, so such a
                        // regularity is scanned only from its Min up to 0.
                        for (int k = AssignerRegularityHelper.Min((AssignerRegularity)regnum);
                             k
                             <= (AssignerRegularityHelper.Max((AssignerRegularity)regnum) < int.MaxValue
                                     ? AssignerRegularityHelper.Max((AssignerRegularity)regnum)
                                     : 0);
                             k++)
                        {
                            // One letter per regular: both enabled gives B, store only S, recall
                            // only R, neither N.
                            string single = Store(k, (AssignerRegularity)regnum, (AutoSection)i)
                                                ? (Recall(k, (AssignerRegularity)regnum, (AutoSection)i) ? "B" : "S")
                                                : (Recall(k, (AssignerRegularity)regnum, (AutoSection)i) ? "R" : "N");
                            // The first regular sets the letter; any later regular that differs
                            // turns it into ? and ends the scan, e.g. S, S, B prints ?.
                            if (trace == string.Empty)
                            {
                                trace = single;
                            }
                            else if (single != trace)
                            {
                                trace = "?";
                                break;
                            }
                        }
                        Console.Write("{0}", trace);
                        if (i == SectionNames.Length - 1)
                        {
                            Console.WriteLine("");
                        }
                    }
                }
            }
            else //more detail
            {
                for (int reg = AssignerRegularityHelper.Min(regularity);
                     reg
                     <=
                     (AssignerRegularityHelper.Max(regularity) < int.MaxValue
                          ? AssignerRegularityHelper.Max(regularity)
                          : 0);
                     reg++)
                {
                    // Row label: the regularity name right-aligned, then the regular number
                    // right-aligned in three columns, matching the four extra header columns.
                    Console.Write("{0} {1,3} ", (RegularityNames[(int)regularity]).PadLeft(maxReg), reg);
                    for (int i = 0; i < SectionNames.Length; i++)
                    {
                        Console.Write("{0}",
                                      Store(reg, regularity, (AutoSection)i)
                                          ? (Recall(reg, regularity, (AutoSection)i) ? "B" : "S")
                                          : (Recall(reg, regularity, (AutoSection)i) ? "R" : "N"));
                        if (i == SectionNames.Length - 1)
                        {
                            Console.WriteLine("");
                        }
                    }
                }
            }
        }

        #region Implementation of ISnapshotFilter

        /// <summary>
        /// The non-short-circuit &amp; asks both filters every time; the result is true only when
        /// global and scene both store, e.g. true and false gives false.
        /// </summary>
        public bool Store(int regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            return _globalFilter.Store(regular, regularity, autoSection) &
                   _sceneFilter.Store(regular, regularity, autoSection);
        }

        public bool Recall(int regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            return _globalFilter.Recall(regular, regularity, autoSection) &
                   _sceneFilter.Recall(regular, regularity, autoSection);
        }

        /// <summary>
        /// Either filter reporting the pair is enough for the combined filter to report it.
        /// </summary>
        public bool InquiredOf(AssignerRegularity regularity, AutoSection autoSection)
        {
            return _globalFilter.InquiredOf(regularity, autoSection) ||
                   _sceneFilter.InquiredOf(regularity, autoSection);
        }

        /// <summary>
        /// Hidden only when both filters hide the section; if either shows it, it stays visible.
        /// </summary>
        public bool SectionHidden(AutoSection autoSection)
        {
            return _globalFilter.SectionHidden(autoSection) && _sceneFilter.SectionHidden(autoSection);
        }

        /// <summary>
        /// Writes the same nullable value to both filters in turn, global first; each inner filter
        /// may raise its own change event, so listeners here can be notified twice.
        /// </summary>
        public void SetSectionStore(AutoSection autoSection, bool? store)
        {
            _globalFilter.SetSectionStore(autoSection, store);
            _sceneFilter.SetSectionStore(autoSection, store);
        }

        public void SetSectionRecall(AutoSection autoSection, bool? recall)
        {
            _globalFilter.SetSectionRecall(autoSection, recall);
            _sceneFilter.SetSectionRecall(autoSection, recall);
        }

        public void SetRegularitySectionStore(AssignerRegularity regularity, AutoSection autoSection, bool? store)
        {
            _globalFilter.SetRegularitySectionStore(regularity, autoSection, store);
            _sceneFilter.SetRegularitySectionStore(regularity, autoSection, store);
        }

        public void SetRegularitySectionRecall(AssignerRegularity regularity, AutoSection autoSection, bool? recall)
        {
            _globalFilter.SetRegularitySectionRecall(regularity, autoSection, recall);
            _sceneFilter.SetRegularitySectionRecall(regularity, autoSection, recall);
        }

        /// <summary>
        /// Resets both filters, global first; each reset may raise its own change event through
        /// this combiner.
        /// </summary>
        public void Reset()
        {
            _globalFilter.Reset();
            _sceneFilter.Reset();
        }

        #endregion
    }
}
