/*
 * Builds one group selection function per details entry. All of them share one intercancel set and
 * the same regularity, regular and index. For each entry and swap point, it adds one pair per
 * parent specifier to that function's swapper, linking the parent group to the entry's contained
 * group. Per entry, the constructor also works out the base colour, the start-selected flag and a
 * flag for entries other than a select-on-switch-off one. It records the select-on-switch-off
 * entry on the shared set, which callers reach through IntercancelSet.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// This is a convenience class for creating a number of GroupSelectionFunctions that interact with each other.
    /// </summary>
    public class RadioGroupSelectionFunctions
    {
        #region Private fields

        /// <summary>
        /// Shared by every function created here and exposed through IntercancelSet.
        /// </summary>
        private readonly GroupSelectionFunctionIntercancelSet intercancelSet;

        #endregion

        #region Constructors

        /// <summary>
        /// Precondition: parentGroupNames and each entry's contained name and specifier arrays need
        /// at least swapPoints.Length elements, because they are indexed by swap number.
        /// </summary>
        public RadioGroupSelectionFunctions(AssignerRegularity selFunctionRegularity, int selFunctionRegular, int selFunctionIndex, string[] parentGroupNames, string[] swapPoints, FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails, LedColourType baseColour = LedColourType.NotSet)
        {
            // Get a constant copy of the swap point count so we don't have to check the array every time we use it
            var numSwapPoints = swapPoints.Length;
            // True when at least one entry is marked SelectOnSwitchOff; it feeds a per-entry flag
            // passed to each created function.
            var hasFunctionSelectedChanged = functionDetails.Any(fd => fd.SelectOnSwitchOff);
            // An entry marked default-selected is selected at start instead of the first one.
            var hasDefaultSelected = functionDetails.Any(fd => fd.IsDefaultSelected);

            intercancelSet = new GroupSelectionFunctionIntercancelSet();
            // Tracks the first entry, which gets the start-selected flag when no entry is marked
            // default.
            var isFirst = true;
            // The entry's colour wins unless it is NotSet, in which case the constructor's
            // baseColour is used. Start-selected example: with three entries and none marked
            // default, only the first gets true; if the second is marked default, only the entries
            // marked default get true. The next flag is true only when some entry is
            // SelectOnSwitchOff and this one is not.
            foreach (var details in functionDetails)
            {
                // Create the sub-function
                var function = new GroupSelectionFunction(details.Name, selFunctionRegularity, selFunctionRegular, selFunctionIndex, details.Legends, intercancelSet, details.BaseColour == LedColourType.NotSet ? baseColour : details.BaseColour, hasDefaultSelected ? details.IsDefaultSelected : isFirst, hasFunctionSelectedChanged && !details.SelectOnSwitchOff, details.SelectedLedValue);

                // Select is deferred, so every turn gets its own AspectInfo. The contained
                // specifier falls back to the parent specifier when it is null.
                for (var swapNum = 0; swapNum < numSwapPoints; ++swapNum)
                {
                    // Get a copy of the variables that need to be copied so we can use lamda functions.
                    var aspect = new AspectInfo
                    {
                        parentGroupName = parentGroupNames[swapNum],
                        swapPoint = swapPoints[swapNum],
                        contained = details.NewContainedGroupNames[swapNum],
                        containedSpecifier = details.GroupSpecifiers[swapNum]
                    };

                    // And now add the aspects to the subfunction
                    function.FunctionGroupSwapper.AddGroups(aspect.swapPoint, parentGroupSpecifiers.Select(aspect.CreateSwapPair));
                }

                // If several entries are marked, each overwrites the previous one, so the last is
                // kept.
                if (details.SelectOnSwitchOff)
                {
                    intercancelSet.SelectOnSwitchOffFunction = function;
                }
                // Cleared after the first entry, so only the first can be the fallback start
                // selection.
                isFirst = false;
            }
        }
        /// <summary>
        /// Uses one swap point for every parent group. Example: names A and B with swap point S
        /// become swap points S and S.
        /// </summary>
        public RadioGroupSelectionFunctions(AssignerRegularity selFunctionRegularity, int selFunctionRegular, int selFunctionIndex, string[] parentGroupNames, string swapPoint, FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails, LedColourType baseColour = LedColourType.NotSet)
            : this(selFunctionRegularity, selFunctionRegular, selFunctionIndex, parentGroupNames, Enumerable.Repeat(swapPoint, parentGroupNames.Length).ToArray(), parentGroupSpecifiers, functionDetails, baseColour) {}
        /// <summary>
        /// Takes a single parent group and swap point and wraps them in one-element arrays.
        /// </summary>
        public RadioGroupSelectionFunctions(AssignerRegularity selFunctionRegularity, int selFunctionRegular, int selFunctionIndex, string parentGroupName, string swapPoint, FunctionGroupSpecifier[] parentGroupSpecifiers, FunctionDetails[] functionDetails, LedColourType baseColour = LedColourType.NotSet)
            : this(selFunctionRegularity, selFunctionRegular, selFunctionIndex, new[] { parentGroupName }, new[] { swapPoint }, parentGroupSpecifiers, functionDetails, baseColour)
        {
        }

        #endregion

        #region Public properties

        public GroupSelectionFunctionIntercancelSet IntercancelSet
        {
            get { return intercancelSet; }
        }

        #endregion

        #region Public classes

        /// <summary>
        /// Specifies the details of a Page that can be swapped to by a RadioGroupedFunction.
        /// </summary>
        public class FunctionDetails
        {
            private readonly string name;
            private readonly string[] legends;
            private readonly string[] newContainedGroupNames;
            private readonly LedColourType baseColour;
            private readonly bool selectOnSwitchOff;
            /// <summary>
            /// Passed unchanged to the created function.
            /// </summary>
            private readonly LedValueEventArgs selectedLedValue;
            private readonly FunctionGroupSpecifier[] groupSpecifiers;
            private readonly bool isDefaultSelected;

            /// <summary>
            /// Wraps the single contained name and specifier in one-element arrays; a null
            /// specifier becomes one null entry.
            /// </summary>
            public FunctionDetails(string name, string[] legends, string newContainedGroupName, FunctionGroupSpecifier groupSpecifier = null, LedColourType baseColour = LedColourType.NotSet, bool selectOnSwitchOff = false, LedValueEventArgs selectedLedValue = null, bool isDefaultSelected = false)
                : this(name, legends, new[] { newContainedGroupName }, new[] { groupSpecifier }, baseColour, selectOnSwitchOff, selectedLedValue, isDefaultSelected)
            {
            }
            /// <summary>
            /// A null specifier array becomes nulls matching the contained name count, so lookups
            /// by swap number stay in range. A NotSet colour defers to the constructor's base
            /// colour.
            /// </summary>
            public FunctionDetails(string name, string[] legends, string[] newContainedGroupNames, FunctionGroupSpecifier[] groupSpecifiers = null, LedColourType baseColour = LedColourType.NotSet, bool selectOnSwitchOff = false, LedValueEventArgs selectedLedValue = null, bool isDefaultSelected = false)
            {
                this.name = name;
                this.legends = legends;
                this.newContainedGroupNames = newContainedGroupNames;
                this.baseColour = baseColour;
                this.selectOnSwitchOff = selectOnSwitchOff;
                this.selectedLedValue = selectedLedValue;
                this.isDefaultSelected = isDefaultSelected;
                this.groupSpecifiers = groupSpecifiers ?? Enumerable.Repeat((FunctionGroupSpecifier)null, newContainedGroupNames.Length).ToArray();
            }

            public string Name
            {
                get { return name; }
            }
            public string[] Legends
            {
                get { return legends; }
            }
            public string[] NewContainedGroupNames
            {
                get { return newContainedGroupNames; }
            }
            public LedColourType BaseColour
            {
                get { return baseColour; }
            }
            public bool SelectOnSwitchOff
            {
                get { return selectOnSwitchOff; }
            }
            public LedValueEventArgs SelectedLedValue
            {
                get { return selectedLedValue; }
            }
            public FunctionGroupSpecifier[] GroupSpecifiers
            {
                get { return groupSpecifiers; }
            }
            public bool IsDefaultSelected
            {
                get { return isDefaultSelected; }
            }
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Snapshot for one swap point. CreateSwapPair uses containedSpecifier, or the parent
        /// specifier when it is null, to build the contained id.
        /// </summary>
        private sealed class AspectInfo
        {
            public string parentGroupName;
            public string swapPoint;
            public FunctionGroupSpecifier containedSpecifier;
            public string contained;

            internal FunctionGroupSwapper.SwapFunctionGroupIdPair CreateSwapPair(FunctionGroupSpecifier parentGroupSpecifier)
            {
                return new FunctionGroupSwapper.SwapFunctionGroupIdPair(parentGroupSpecifier.ToFunctionGroupId(parentGroupName),
                                                                        (containedSpecifier ?? parentGroupSpecifier).ToFunctionGroupId(contained));
            }
        }

        #endregion
    }
}
