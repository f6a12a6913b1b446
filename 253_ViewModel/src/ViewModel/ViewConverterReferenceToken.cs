using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace ViewModel
{
    /// <summary>
    /// The view converter with batched AUX menu building.
    /// </summary>
    internal sealed class ViewConverterReferenceToken
    {
        /// <summary>
        /// Number of paths per range node of the AUX menu.
        /// </summary>
        private const int childWrapper = 12;

        /// <summary>
        /// Batching parameter of the change batchers.
        /// </summary>
        private const int previousLine = 500;

        /// <summary>
        /// A collection of regularities for the menu tree.
        /// </summary>
        private static AssignerRegularity[] logCollection;

        /// <summary>
        /// The last selected auxes.
        /// </summary>
        private readonly RecentAssignedItems cancelDisposed;

        /// <summary>
        /// The AUX menu tree branch.
        /// </summary>
        private AuxAuthoriseMenuNode queryPosition;

        /// <summary>
        /// The menu node with recent AUX selections.
        /// </summary>
        private AuxAuthoriseMenuNode wrapperLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewConverterReferenceToken"/> class.
        /// </summary>
        public ViewConverterReferenceToken()
        {
            this.cancelDisposed = new RecentAssignedItems();

            this.AllocateStore();
            this.JoinView();
            // OrderMenu reads logCollection, so the field must be set before the first build.
            // Because it is static, every instance rebuilds from the value set by the most recent
            // constructor.
            logCollection = Options.Options.HasDryPaths ? new[] { AssignerRegularity.InMadi, AssignerRegularity.InAoIP }
                                                        : new[] { AssignerRegularity.InMadi };
            // Only these regularities are watched for label changes, and only these get a branch
            // under "Accept with".
            PathLabelsMonitor.MonitorRegularities(logCollection);
            this.OrderMenu();
        }

        /// <summary>
        /// Raised when recent AUX selection changed.
        /// </summary>
        public event EventHandler uriList;

        /// <summary>
        /// Gets the AUX menu tree branch.
        /// </summary>
        /// <value>
        /// The AUX menu tree branch.
        /// </value>
        public AuxAuthoriseMenuNode AuxBranch
        {
            get { return this.queryPosition; }
            private set { this.queryPosition = value; }
        }

        /// <summary>
        /// Gets the menu leafs with the recent AUX selections.
        /// </summary>
        /// <value>
        /// The menu leafs with the recent AUX selections.
        /// </value>
        public AuxAuthoriseMenuNode RecentAuxSelections
        {
            get { return this.wrapperLength; }
            private set { this.wrapperLength = value; }
        }

        private static readonly SeverityTraceSource outputCollection = new SeverityTraceSource("AuxMenuBuilder");

        private static AuxAuthoriseMenuNode CopyConnection(string outputCollection)
        {
            // Group nodes carry regularity None, zero numbers and an Invalid command, so they hold
            // only a label and children.
            return new AuxAuthoriseMenuNode(new AuxSelectionMenuItem(outputCollection, AssignerRegularity.None, 0, 0, TabletConnectionCommand.Invalid));
        }

        private void AllocateStore()
        {
            // Label changes are collected by the batcher and handled together in CleanClient, so a
            // burst of edits causes only a few rebuilds.
            var batcher = new Batcher<PathSpecifierEventArgs>($"{this.GetType().Name}.PathLabelChange", outputCollection, this.CleanClient, previousLine);
            PathLabelsMonitor.PathLabelChanged += (b, e) => batcher.AddData(e);
        }

        /// <summary>
        /// The batched regularities are not inspected, because the full tree is rebuilt for every
        /// batch.
        /// </summary>
        private void DisableDirectory(AssignerRegularity[] outputCollection)
        {
            this.OrderMenu();
            this.ReduceAddin();
        }

        private void CleanClient(PathSpecifierEventArgs[] outputCollection)
        {
            ViewConverterReferenceToken.outputCollection.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", outputCollection.Length);
            this.OrderMenu();
            this.ReduceAddin();
        }

        /// <summary>
        /// If a path has no label, the display number is shown instead. For example, an unlabelled
        /// path at display number 7 reads "7".
        /// </summary>
        private static string ListStream(AssignerRegularity outputCollection, int childWrapper, int previousLine)
        {
            // Always just call the label reader ...
            // ... so that we can see if a label was present (not null) or not (null).
            return PathLabelsMonitor.GetPathLabel(outputCollection, childWrapper)
                ?? previousLine.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Records a newly selected AUX and rebuilds the menu.
        /// </summary>
        /// <param name="outputCollection">The AUX descriptor.</param>
        public void CloneOutline(RegularAndRegularity outputCollection)
        {
            // The selection is recorded before rebuilding so that it appears in the new "Recent"
            // node.
            this.cancelDisposed.AddNewElement(outputCollection);
            this.OrderMenu();
            this.ReduceAddin();
        }

        /// <summary>
        /// Rebuilds AUX menu tree data.
        /// </summary>
        private void OrderMenu()
        {
            {
                // Recent auxes.
                var menuItem = CopyConnection("Recent");

                foreach (var recentItem in this.cancelDisposed.GetCopyOfRecentItems())
                {
                    var displayByRegularNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(recentItem.Regularity);
                    var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(recentItem.Regularity);
                    // Regular is a 1-based position in the visible display numbers. A recent item
                    // whose position no longer exists after renumbering is dropped from the menu
                    // rather than indexed out of range.
                    if (recentItem.Regular - 1 < 0 || recentItem.Regular - 1 >= displayNumbers.Count)
                    {
                        continue;
                    }

                    // The position maps to a display number, and the display number maps to the
                    // regular number that labels the menu item; the item carries the position.
                    var launchCount = displayNumbers[recentItem.Regular - 1];
                    var regularNumber = displayByRegularNumbers[launchCount];
                    var authorizationsExpandTables = new AuxSelectionMenuItem(ListStream(recentItem.Regularity, regularNumber, launchCount), recentItem.Regularity, recentItem.Regular, 0, TabletConnectionCommand.Select);
                    menuItem.AddChild(new AuxAuthoriseMenuNode(authorizationsExpandTables));
                }

                // The recent node is replaced as a whole rather than edited, so holders of the old
                // node keep a consistent tree.
                this.RecentAuxSelections = menuItem;
            }

            {
                // List each AUX regularity and path.
                var menuItem = CopyConnection("Accept with");

                // Distinct keeps a repeated regularity from producing a second branch.
                foreach (var regularity in logCollection.Distinct().ToArray())
                {
                    var displayNumberDictionary = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                    var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
                    var regularityNode = CopyConnection(AssignerRegularityNamesHelper.FullDisplayName(regularity));

                    var pathCount = displayNumbers.Count;
                    // Paths are grouped into range nodes of twelve. For example, 30 paths give the
                    // nodes "1-12", "13-24" and "25-30", because the last end is capped at
                    // pathCount.
                    for (var rangeIndex = 0; rangeIndex < pathCount; rangeIndex += 12)
                    {
                        var visualOffset = rangeIndex + 12;
                        var rangeStart = rangeIndex + 1;
                        var dropRun = Math.Min(pathCount, visualOffset);
                        var rangeNode = CopyConnection($"{rangeStart}-{dropRun}");

                        // nodeIndex is 1-based, so the visible display number is read at nodeIndex
                        // - 1.
                        for (var nodeIndex = rangeStart; nodeIndex <= dropRun; nodeIndex++)
                        {
                            // Showing the display number in the label ...
                            // ... which also allows selection from what the user sees.
                            var displayIndex = displayNumbers[nodeIndex - 1];
                            var regularNumber = displayNumberDictionary[displayIndex];
                            // The leaf is labelled from the display number, but it stores
                            // nodeIndex, the path's 1-based position.
                            var leafItem = new AuxSelectionMenuItem(ListStream(regularity, regularNumber, displayIndex), regularity, nodeIndex, 0, TabletConnectionCommand.Select);
                            rangeNode.AddChild(new AuxAuthoriseMenuNode(leafItem));
                        }

                        regularityNode.AddChild(rangeNode);
                    }

                    menuItem.AddChild(regularityNode);
                }

                // The aux branch is likewise replaced as a whole.
                this.AuxBranch = menuItem;
            }
        }

        private void JoinView()
        {
            // Path number map changes are batched in the same way. Every change rebuilds the whole
            // tree, whichever regularity it names.
            var batcher = new PRIRORA.UtilsLib.Batcher<PRIRORA.NetworkTypes.AssignerRegularity>($"{this.GetType().Name}.PathNumberMapChange", outputCollection, this.DisableDirectory, 500);
            PathNumMapViewModel.Instance.MapChanged += (b, e) => batcher.AddData(e.Regularity);
        }

        private void ReduceAddin()
        {
            // If nothing has subscribed, the event is not raised.
            this.uriList?.Invoke(this, EventArgs.Empty);
        }
    }
}
