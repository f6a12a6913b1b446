/*
 * Builds a set of mutually exclusive group selection functions, one per configuration entry, that
 * share one selection table so that switching one on switches the others off. For each entry and
 * each swap point, every site contributes one swap pairing its parent group with the group the
 * entry makes visible. The swaps are stored in each function's own swapper and are applied later,
 * when that function is switched on.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using AssignerFunction = PRIRORA.AssignerLib.AssignerFunction;

namespace PRIRORA.AssignerGroups
{
    public class DirectoryInvoker
    {
        /// <summary>
        /// The one table that every function built by this constructor registers with; it is also
        /// where the switch-off fallback function is recorded.
        /// </summary>
        private readonly DialogTable _selectionMachine;

        public DirectoryInvoker(AssignerRegularity regularity,
                                       int regular,
                                       int index,
                                       string[] parentGroupNames,
                                       string[] swapPointNames,
                                       AspectSite[] sites,
                                       ConfigManager[] entries,
                                       LedColourType defaultColour = LedColourType.Default)
        {
            // Only the first entry is switched on at startup, because the flag is cleared at the
            // end of the first loop pass.
            var switchOnAtStartup = true;
            var numberOfOutputs = swapPointNames.Length;
            // If any entry selects on switch off, every other entry is built to hand a repeat
            // activation to that entry. For example, with entries A and B where only B selects on
            // switch off, A gets true and B gets false.
            var configurationSeqGroupSelectionBroom =
                entries.Any(SelectsOnSwitchOff);
            _selectionMachine = new DialogTable();
            foreach (var entry in entries)
            {
                // An entry whose colour is Default takes the constructor's defaultColour instead.
                var groupSelectionFunction = new ToolbarSettings(entry.Name,
                                                              regularity, regular, index, 
                                                              entry.Legends,
                                                              this._selectionMachine,
                                                              entry.BaseColour == LedColourType.Default ? defaultColour : entry.BaseColour,
                                                              switchOnAtStartup,
                                                              configurationSeqGroupSelectionBroom && !entry.SelectOnSwitchOff);

                // The parent names and each entry's group names and specifiers must hold at least
                // one element per swap point, or the indexing below throws.
                for (int outputIndex = 0; outputIndex < numberOfOutputs; ++outputIndex)
                {
                    var s = parentGroupNames[outputIndex];
                    var newContainedGroupValue =
                        entry.NewContainedGroupNames[outputIndex];
                    var s1 = swapPointNames[outputIndex];
                    var groupSpecifierValue =
                        entry.GroupSpecifiers[outputIndex];
                    // DisconnectAspect copies the sequence with ToList, so the lambda runs at once
                    // for each site. A null specifier makes the site itself resolve the new
                    // contained group.
                    groupSelectionFunction.AllocateEmulator.DisconnectAspect(s1,
                                                                                 sites.Select(
                                                                                     swSite =>
                                                                                     new AssemblySettings.DirectoryManager(swSite.DeployIcon(s), (groupSpecifierValue ?? swSite).DeployIcon(newContainedGroupValue))));
                }

                // If several entries select on switch off, the last one overwrites the others.
                if (entry.SelectOnSwitchOff)
                {
                    this._selectionMachine.SelectOnSwitchOffFunction = groupSelectionFunction;
                }

                switchOnAtStartup = false;
            }
        }

        public DialogTable SearchPartition
        {
            get { return _selectionMachine; }
        }

        /// <summary>
        /// Predicate for the Any test above.
        /// </summary>
        private static bool SelectsOnSwitchOff(ConfigManager instance) { return instance.SelectOnSwitchOff; }
        /// <summary>
        /// One selectable choice: its name, legends and colour, plus the group each swap point
        /// shows when it is chosen.
        /// </summary>
        public class ConfigManager
        {
            private string _name;
            private string[] _legends;
            private string[] _newContainedGroupNames;
            private LedColourType _baseColour;
            private bool _selectOnSwitchOff;
            private AspectSite[] _groupSpecifiers;

            public ConfigManager(string name,
                                       string[] legends,
                                       string[] newContainedGroupNames,
                                       AspectSite[] groupSpecifiers = null,
                                       LedColourType baseColour = LedColourType.Default,
                                       bool selectOnSwitchOff = false)
            {
                Name = name;
                Legends = legends;
                NewContainedGroupNames = newContainedGroupNames;
                BaseColour = baseColour;
                SelectOnSwitchOff = selectOnSwitchOff;
                // Without specifiers, the array is filled with nulls, one per contained group
                // name, so each swap falls back to the site being swapped.
                GroupSpecifiers = groupSpecifiers ?? Enumerable.Repeat<AspectSite>(null, newContainedGroupNames.Length).ToArray();
            }

            public string Name
            {
                get { return _name; }
                private set { _name = value; }
            }

            public string[] Legends
            {
                get { return _legends; }
                private set { _legends = value; }
            }

            public string[] NewContainedGroupNames
            {
                get { return _newContainedGroupNames; }
                private set { _newContainedGroupNames = value; }
            }

            public LedColourType BaseColour
            {
                get { return _baseColour; }
                private set { _baseColour = value; }
            }

            public bool SelectOnSwitchOff
            {
                get { return _selectOnSwitchOff; }
                private set { _selectOnSwitchOff = value; }
            }

            public AspectSite[] GroupSpecifiers
            {
                get { return _groupSpecifiers; }
                private set { _groupSpecifiers = value; }
            }
        }
    }
}
