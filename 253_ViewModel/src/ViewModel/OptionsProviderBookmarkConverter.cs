/*
 * Builds one menu branch of fader-gain items per path regularity and hands back the ones that
 * ended up with entries. The static constructor fixes the list and order of regularities once,
 * from the console option flags. ReplacePath rebuilds a branch for every listed regularity and
 * stores it in branchesByRegularity; regularities with no fader items are dropped from that map.
 * QuoteControl then reads the map in list order, so it returns an empty list until ReplacePath has
 * run. OpenActivity registers the same list with the label monitor that GetDisplayName queries for
 * item names.
 */
namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.UIConfig;
    using PRIRORA.UIFramework;
    using PRIRORA.ViewModel.MenuLists;
    using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    /// <summary>
    /// Builds the fader menus for each supported path regularity.
    /// </summary>
    internal sealed class OptionsProviderBookmarkConverter : ContextFactoryBookmarkConverter
    {
        /// <summary>
        /// Passed with the visible display numbers to FragmentNodeItems when a finished branch is
        /// stored.
        /// </summary>
        public const int generatorInstance = 12;

        /// <summary>
        /// Filled once by the static constructor and never changed after that; its order is both
        /// the build order in ReplacePath and the menu order returned by QuoteControl.
        /// </summary>
        private static readonly AssignerRegularity[] pathRegularities;

        /// <summary>
        /// Maps each regularity to its last built branch; ReplacePath writes it and QuoteControl
        /// only reads it.
        /// </summary>
        private Dictionary<AssignerRegularity, MenuListNode> branchesByRegularity = new Dictionary<AssignerRegularity, MenuListNode>();

        static OptionsProviderBookmarkConverter()
        {
            // Without dry paths there are four base regularities; with them there are eight. The
            // optional ones below are appended after either list.
            var regulars = !Options.Options.HasDryPaths ? new List<AssignerRegularity>
            {
                AssignerRegularity.MadiRx,
                AssignerRegularity.MadiTx,
                AssignerRegularity.Adat,
                AssignerRegularity.Local,
            } : new List<AssignerRegularity>
            {
                AssignerRegularity.MadiRx,
                AssignerRegularity.DanteRx,
                AssignerRegularity.MadiTx,
                AssignerRegularity.DanteTx,
                AssignerRegularity.Adat,
                AssignerRegularity.Ndi,
                AssignerRegularity.Local,
                AssignerRegularity.Ravenna,
            };

            if (Options.Options.HasMatrices)
            {
                regulars.Add(AssignerRegularity.MatrixOutput);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                regulars.Add(AssignerRegularity.TalkbackIn);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                regulars.Add(AssignerRegularity.Solo);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                regulars.Add(AssignerRegularity.TrackOutput);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                regulars.Add(AssignerRegularity.MixMinusOutput);
            }

            // RENSAVIA is always added, and always last, after all the optional regularities.
            regulars.Add(AssignerRegularity.Rensavia);
            // The array is built after every optional entry has been appended, so its order
            // matches the order of the Add calls.
            pathRegularities = regulars.ToArray();
        }

        public void OpenActivity()
        {
            // Registers every regularity in the list, so labels can be looked up for any branch
            // ReplacePath builds.
            PathLabelsMonitor.MonitorRegularities(pathRegularities);
        }

        private static string GetDisplayName(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number when no label comes back, for example display
            // number 7 becomes "7" whatever the current culture.
            return PathLabelsMonitor.GetPathLabel(regularity, regular)
                ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        public List<MenuListNode> QuoteControl()
        {
            var results = new List<MenuListNode>();

            foreach (AssignerRegularity reg in pathRegularities)
            {
                MenuListNode value;
                // A regularity is returned only if a branch was stored for it and that branch has
                // at least one child.
                if (branchesByRegularity.TryGetValue(reg, out value) && value.ReadOnlyChildren.Count > 0)
                {
                    results.Add(value);
                }
            }

            return results;
        }

        public void ReplacePath()
        {
            foreach (AssignerRegularity reg in pathRegularities)
            {
                this.BuildBranch(reg);
            }
        }

        private void BuildBranch(AssignerRegularity regularity)
        {
            // Returns without touching the map for a regularity that is not in the list.
            if (!pathRegularities.Contains(regularity))
            {
                return;
            }

            // Recreates the map if the field is null, so the indexer and Remove below always have
            // a map to work on.
            if (branchesByRegularity == null)
            {
                branchesByRegularity = new Dictionary<AssignerRegularity, MenuListNode>();
            }

            var result = PublishAssembly(AssignerRegularityHelper.LongLabel(regularity));

            // Maps each display number to its regular, which is the number the menu item is built
            // with.
            Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            // The visible display numbers in menu order; their count fixes how many items the loop
            // can add.
            IReadOnlyList<int> visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            // The loop assumes every visible number is a key in the map; otherwise the indexer
            // throws.
            int count = visibleNumbers.Count;

            // Position runs from 1 to count, so the list is read at position - 1.
            for (int position = 1; position <= count; position++)
            {
                int displayNumber = visibleNumbers[position - 1];
                int regular = displayToRegular[displayNumber];

                string displayName = GetDisplayName(regularity, regular, displayNumber);

                // This check depends only on the regularity. When it is false, no item is added on
                // any pass and the branch stays empty.
                if (PathRegularityConfig.HasFader(regularity))
                {
                    // The label is passed twice, as the item text and as its last argument; the
                    // item targets the regular found for this display number, with index 0.
                    var menuItem = new SoftKeyFunctionMenuItem(
                                displayName,
                                "FaderGain",
                                regularity,
                                regular,
                                0,
                                AssignerFunctionLocation.ControlRoom,
                                true,
                                displayName);

                    result.AddChild(new FunctionMenuListNode(menuItem));
                }
            }

            // A regularity without faders gets no new entry here, and any branch built for it
            // earlier is removed.
            if (result.HasSubMenu)
            {
                branchesByRegularity[regularity] = result.FragmentNodeItems(visibleNumbers, generatorInstance);
            }
            else
            {
                branchesByRegularity.Remove(regularity);
            }
        }
    }
}
