/*
 * Builds soft-key menu trees for path functions and keeps them in step with path labels and path
 * number maps. EnableControl returns a "Path Functions" node holding an "Input Select" branch,
 * which has Input A/B items under each visible path of the two regularities in syncObjectDisposed,
 * and a fixed "Channel View" branch. Exit builds one "Path Select" node per regularity in
 * cancelList and caches it in queryLength; UncheckEmulator gathers the cached nodes. The
 * constructor subscribes to label changes from the tree and to map changes from the shared viewer,
 * each through a batching loader. Each batch handler relabels or rebuilds nodes, then raises
 * propStoreSet once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ViewModel.SoftKeys;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Represents the path label equipment view model for the path functions menu.
    /// </summary>
    internal sealed class ProjectQueueAspectToken : VectorTokenAspectToken
    {
        #region Static constants

        /// <summary>
        /// Shared by both batching loaders and by the batch handlers for their trace output.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource pathCache = PRIRORA.Severity.SeverityTraceSource.AttachFile<ProjectQueueAspectToken>(true);

        /// <summary>
        /// Passed as the last argument to both batching loaders, so label changes and map changes
        /// use the same setting.
        /// </summary>
        private const int uriHandle = 500;

        /// <summary>
        /// Size of each range submenu. With 30 visible paths, the groups are "1-12", "13-24" and
        /// "25-30".
        /// </summary>
        public const int sessionCache = 12;

        #endregion Static constants

        #region Static readonly

        /// <summary>
        /// Represents the path label display equipment equipment view models that are hideable.
        /// </summary>
        private static readonly Dictionary<string, string> previousHandler
            = new Dictionary<string, string>
            {
                { "Mute Groups", "SelectMG" },
                { "VCA", "SelectVCA" },
                { "Fader/TB", "SelectFader" },
                { "Master", "SelectMaster" },
                { "Stem", "SelectStem" },
                { "Aux", "SelectAux" }
            };

        /// <summary>
        /// Represents the process path display equipment equipment view models that are hideable.
        /// </summary>
        private static readonly Dictionary<string, string> activePropStore
            = new Dictionary<string, string>
            {
                { "EQ", "SelectEQ" },
                { "Dynamics", "SelectDynamics" },
                { "Pan", "SelectPanner" },
                { "Time", "SelectAllPassDelay" },
                { "Insert A", "SelectInsertA" },
                { "Insert B", "SelectInsertB" }
            };

        /// <summary>
        /// Represents the visible input source display equipment equipment view models that are hideable.
        /// </summary>
        private static readonly Dictionary<string, string> session
            = new Dictionary<string, string>
            {
                { "Input A", "SourceAIn" },
                { "Input B", "SourceBIn" }
            };

        /// <summary>
        /// Represents the path number map viewer equipment regularities with implemented functions.
        /// </summary>
        /// <remarks>
        /// Since the local regularities and those with a single path are unsupported, they are not explicitly specified.
        /// </remarks>
        private static readonly PRIRORA.NetworkTypes.AssignerRegularity[] cancelList = new PRIRORA.NetworkTypes.AssignerRegularity[]
        {
            PRIRORA.NetworkTypes.AssignerRegularity.SoloSafe,
            PRIRORA.NetworkTypes.AssignerRegularity.MasterSoloSafe,
            PRIRORA.NetworkTypes.AssignerRegularity.Mutes,
            PRIRORA.NetworkTypes.AssignerRegularity.MasterMute,
            PRIRORA.NetworkTypes.AssignerRegularity.Solos,
            PRIRORA.NetworkTypes.AssignerRegularity.MasterSolos,
            PRIRORA.NetworkTypes.AssignerRegularity.Vcas,
            PRIRORA.NetworkTypes.AssignerRegularity.MasterVcas,
            PRIRORA.NetworkTypes.AssignerRegularity.Vcas2,
            PRIRORA.NetworkTypes.AssignerRegularity.Mutes2,
            PRIRORA.NetworkTypes.AssignerRegularity.Dca
        };

        /// <summary>
        /// Represents the path number map viewer equipment regularities that include the main processing engine path as regularity zero.
        /// </summary>
        private static readonly PRIRORA.NetworkTypes.AssignerRegularity[] syncObjectDisposed
            = new PRIRORA.NetworkTypes.AssignerRegularity[]
            {
                PRIRORA.NetworkTypes.AssignerRegularity.SoloSafe,
                PRIRORA.NetworkTypes.AssignerRegularity.MasterSoloSafe
            };

        #endregion Static readonly

        #region Fields

        /// <summary>
        /// Supplies the label text through UncheckAction and raises the path label event.
        /// TestDockingPane also passes it the supported regularities.
        /// </summary>
        private readonly EmulatorTreeAspectToken uriCache;

        /// <summary>
        /// Cache of "Path Select" nodes, one per regularity. Exit writes it; DeployBuilder relabels
        /// it and UncheckEmulator reads it.
        /// </summary>
        private readonly Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode> queryLength
            = new Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode>();

        /// <summary>
        /// "Channel View" branch, built once by EnableControl and reused on every later call.
        /// </summary>
        private PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode cancelCount;

        /// <summary>
        /// "Input Select" node from the latest EnableControl call. It stays null until then, and
        /// DeployBuilder checks for null before using it.
        /// </summary>
        private PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode reasonEnabled;

        #endregion Fields

        #region Constructor

        public ProjectQueueAspectToken(EmulatorTreeAspectToken queryID)
            : base()
        {
            this.uriCache = queryID;
            // Both subscriptions are made here and are never removed in this class, so the
            // instance stays attached to the tree event and to the shared viewer's event.
            this.NavigateSolution();
            this.SaveOptions();
        }

        #endregion Constructor

        #region public void TestDockingPane()

        /// <summary>
        /// Passes the supported regularities to the tree and creates their "Path Select" menu nodes.
        /// </summary>
        public void TestDockingPane()
        {
            // The tree receives the regularities before ListPane builds the nodes. Until this
            // method runs, queryLength is empty and UncheckEmulator returns a node with no
            // children.
            this.uriCache.SortPlugin(cancelList);
            this.ListPane();
        }

        #endregion public void TestDockingPane()

        #region private void SaveOptions()
        #region class ToolbarSerializerAspectToken

        /// <summary>
        /// Forwards path number map changes to the batching loader.
        /// </summary>
        private sealed class ToolbarSerializerAspectToken
        {
            public MenuLoaderAspectToken<PRIRORA.NetworkTypes.AssignerRegularity> queryID;
            /// <summary>
            /// The signature matches an event handler (sender, args). The parameter named queryID
            /// hides the field, so the field must be reached through this.queryID.
            /// </summary>
            public void AttachFile(object queryID, PRIRORA.NetworkTypes.AssignerRegularityEventArgs activeFont)
            {
                // Queues only the regularity. The batch handler later receives these values as an
                // array that can repeat entries.
                this.queryID.SaveStub(activeFont.Regularity);
            }
        }

        #endregion class ToolbarSerializerAspectToken

        /// <summary>
        /// Registers to the process path number map changed event, batches changes approximately every 500ms.
        /// </summary>
        private void SaveOptions()
        {
            string mergeID = GetType().Name + ".PathNumberMapChange";
            var function = new ToolbarSerializerAspectToken();
            // The loader is told to call UnregisterOutline with the queued regularities. The
            // holder object exists so the event handler can reach the loader after it is assigned.
            function.queryID = new MenuLoaderAspectToken<PRIRORA.NetworkTypes.AssignerRegularity>(mergeID, pathCache, this.UnregisterOutline, uriHandle);
            // The viewer is a shared singleton, so map changes from any source reach this
            // instance.
            PRIRORA.ViewModel.PathNumMapViewModel.Instance.MapChanged += function.AttachFile;
        }

        /// <param name="queryID">
        /// Array of regularities that changed, may include duplicates.
        /// </param>
        private void UnregisterOutline(PRIRORA.NetworkTypes.AssignerRegularity[] queryID)
        {
            // Removing duplicates means each regularity is rebuilt once per batch, even if it
            // changed many times.
            var blankDir = queryID.Distinct().ToArray();
            if (pathCache.Switch.ShouldTrace(TraceEventType.Information))
            {
                // The count is the raw queue length, duplicates included, while the listed
                // regularities are the distinct set.
                pathCache.TraceEvent(TraceEventType.Information, 0,
                    "Handling {0} batched path number map changes across regularities: {1}.",
                    queryID.Length,
                    ClientAspectToken.ReduceSelection(blankDir, false));
            }
            foreach (var id in blankDir)
            {
                // Exit ignores any regularity that is not in cancelList, so unsupported
                // regularities in the batch do nothing.
                this.Exit(id);
            }
            // Raised once after all rebuilds, not once per regularity.
            this.PrintWindow();
        }

        #endregion private void SaveOptions()

        #region private void NavigateSolution()
        #region class FileServiceAspectToken

        /// <summary>
        /// Forwards path label changes to the batching loader.
        /// </summary>
        private sealed class FileServiceAspectToken
        {
            public MenuLoaderAspectToken<PRIRORA.ViewModel.SoftKeys.PathSpecifierEventArgs> queryID;
            public void AttachFile(object queryID, PRIRORA.ViewModel.SoftKeys.PathSpecifierEventArgs activeFont)
            {
                // Queues the whole event args, because the handler needs both the regularity and
                // the path number.
                this.queryID.SaveStub(activeFont);
            }
        }

        #endregion class FileServiceAspectToken

        /// <summary>
        /// Registers to the path label changed event, batches changes approximately every 500ms.
        /// </summary>
        private void NavigateSolution()
        {
            string mergeID = GetType().Name + ".PathLabelChange";
            var function = new FileServiceAspectToken();
            // ClearStore receives the queued args in arrival order.
            function.queryID = new MenuLoaderAspectToken<PRIRORA.ViewModel.SoftKeys.PathSpecifierEventArgs>(mergeID, pathCache, this.ClearStore, uriHandle);
            this.uriCache.pathCache += function.AttachFile;
        }

        /// <param name="queryID">
        /// Array of changed values, may include duplicates.
        /// </param>
        private void ClearStore(PRIRORA.ViewModel.SoftKeys.PathSpecifierEventArgs[] queryID)
        {
            // Unlike UnregisterOutline, this traces without first checking the switch level.
            pathCache.TraceEvent(TraceEventType.Information, 0,
                "Handling {0} batched path label changes.",
                queryID.Length);
            // No duplicates are removed. Every change is applied in order, so the last label
            // queued for a path is the one that remains.
            foreach (var args in queryID)
            {
                // Only existing nodes are relabeled. No menu structure is rebuilt here.
                this.DeployBuilder(args.Regularity, args.Regular);
            }
            this.PrintWindow();
        }

        #endregion private void NavigateSolution()

        #region private void DeployBuilder(PRIRORA.NetworkTypes.AssignerRegularity regularity, int activeFont)

        /// <summary>
        /// Updates specific equipment display names in response to a changed path label.
        /// </summary>
        private void DeployBuilder(PRIRORA.NetworkTypes.AssignerRegularity queryID, int activeFont)
        {
            string mergeID = this.uriCache.UncheckAction(queryID, activeFont);

            PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode pathMeta;
            // The regularity may have no cached node, for example before TestDockingPane runs or
            // when it is outside cancelList. In that case only the input-select update below can
            // apply.
            if (this.queryLength.TryGetValue(queryID, out pathMeta))
            {
                pathMeta.UpdatePathSelectDisplayName(activeFont, mergeID);
            }

            // Only the two regularities shown under "Input Select" are relabeled there, and only
            // after EnableControl has built that node.
            if (syncObjectDisposed.Contains(queryID)
                && this.reasonEnabled != null)
            {
                this.reasonEnabled.UpdateInputSelectDisplayName(queryID, activeFont, mergeID);
            }
        }

        #endregion private void DeployBuilder(PRIRORA.NetworkTypes.AssignerRegularity regularity, int activeFont)

        #region private string UpdateServer(PRIRORA.NetworkTypes.AssignerRegularity regularity, int activeFont, int pathDisplayNumber)

        /// <summary>
        /// Generates appropriate display text for a single path select path label.
        /// </summary>
        private string UpdateServer(PRIRORA.NetworkTypes.AssignerRegularity queryID, int activeFont, int sessionCache)
        {
            // The tree can return null when a path has no label, as the fallback below shows.
            string mergeID = this.uriCache.UncheckAction(queryID, activeFont);

            // Here sessionCache is the parameter, the display number, which hides the constant of
            // the same name. For display number 7 with no label, the text is "7".
            mergeID = mergeID ?? sessionCache.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return mergeID;
        }

        #endregion private string UpdateServer(PRIRORA.NetworkTypes.AssignerRegularity regularity, int activeFont, int pathDisplayNumber)

        #region public PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode EnableControl()

        /// <summary>
        /// Fetches the "Path Functions" container.
        /// </summary>
        public PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode EnableControl()
        {
            var pathMenu = CheckForm("Path Functions");
            // Each call builds a new "Input Select" node and replaces the field. Later label
            // changes update only the node from the latest call.
            this.reasonEnabled = CheckForm("Input Select");
            foreach (var menuNode in syncObjectDisposed.Select(this.CleanStub))
            {
                this.reasonEnabled.AddChild(menuNode);
            }
            pathMenu.AddChild(this.reasonEnabled);

            // Built only on the first call. Every later "Path Functions" node gets the same
            // "Channel View" instance as a child.
            this.cancelCount = this.cancelCount ?? ReplaceDeployment();
            pathMenu.AddChild(this.cancelCount);

            return pathMenu;
        }

        /// <summary>
        /// Generates the menu branch for a specific path number map viewer equipment regularity.
        /// </summary>
        private PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode CleanStub(PRIRORA.NetworkTypes.AssignerRegularity queryID)
        {
            var reasonType = PRIRORA.NetworkTypes.AssignerRegularityHelper.LongLabel(queryID);
            var strictCheck = CheckForm(reasonType);

            #region Path select label path functions

            // Looked up by each visible display number to find the value passed with the menu
            // items.
            var blankDir = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(queryID);
            // The list order fixes the order of items and range groups. An empty list gives a
            // branch with no groups.
            var textMatch = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(queryID);

            // Steps through the list in chunks of sessionCache, the constant 12 in this scope.
            // Each chunk becomes one range submenu.
            for (int idx = textMatch.Count, indexInHome = 0; indexInHome < idx; indexInHome += sessionCache)
            {
                int advancedEnd = indexInHome + sessionCache;

                // Range bounds are one-based and inclusive. The chunk starting at index 12 covers
                // "13-24".
                int afterPath = indexInHome + 1;
                // Clamps the last chunk to the list length. With 30 paths, the last range is
                // "25-30", not "25-36".
                int stream = Math.Min(idx, advancedEnd);
                var args = afterPath + "-" + stream;

                var queryType = CheckForm(args);

                for (int originX = afterPath; originX <= stream; originX++)
                {
                    // The position is one-based, so one is subtracted to read the display number
                    // at that place in the list.
                    int regular = textMatch[originX - 1];
                    int mimeModule = blankDir[regular];

                    // Each path's node is captioned with its label, or with its display number
                    // when it has no label.
                    var controllerViewModel = this.UpdateServer(queryID, mimeModule, regular);
                    var compareList = CheckForm(controllerViewModel);

                    // Adds one child per entry in session, with the same regularity, value and
                    // caption on each.
                    foreach (var kvp in session)
                    {
                        compareList.AddChild(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(kvp.Key, kvp.Value, queryID, mimeModule, displayNumber: 0, location: PRIRORA.NetworkTypes.AssignerFunctionLocation.LastToken, enabled: true, dynamicUniqueDisplaydName: controllerViewModel)));
                    }

                    queryType.AddChild(compareList);
                }

                strictCheck.AddChild(queryType);
            }
            #endregion Path select label path functions

            return strictCheck;
        }

        #region menus
        
        /// <summary>
        /// Generates the default "Channel View" menu branch.
        /// </summary>
        private static PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode ReplaceDeployment()
        {
            #region Channel View

            // Static and independent of instance state. Its items all use the PathSelect
            // regularity with zero values and Touch location.
            var uriFlag = CheckForm("Channel View");

            #region Routing

            var moduleProperties = CheckForm("Routing");
            // Dictionary enumeration order sets the item order here. The same holds for the
            // processing items below.
            foreach (var kvp in previousHandler)
            {
                moduleProperties.AddChild(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(kvp.Key, kvp.Value, PRIRORA.NetworkTypes.AssignerRegularity.PathSelect, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Touch)));
            }
            uriFlag.AddChild(moduleProperties);

            #endregion Routing

            #region Processing

            var rootPath = CheckForm("Processing");
            foreach (var kvp in activePropStore)
            {
                rootPath.AddChild(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(kvp.Key, kvp.Value, PRIRORA.NetworkTypes.AssignerRegularity.PathSelect, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Touch)));
            }
            uriFlag.AddChild(rootPath);

            #endregion Processing

            return uriFlag;
            #endregion Channel View
        }

        #endregion menus

        #endregion public PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode EnableControl()

        #region public PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode UncheckEmulator()

        /// <summary>
        /// Creates a "Path Select" menu node and adds children for each regularity. 
        /// </summary>
        /// <remarks>
        /// Regularities are added if <see cref="ProjectQueueAspectToken.Exit(PRIRORA.NetworkTypes.AssignerRegularity)"/> 
        /// previously specified a menu node with children for that regularity.
        /// </remarks>
        public PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode UncheckEmulator()
        {
            var regularityMenu = VectorTokenAspectToken.CheckForm("Path Select");
            PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode userType;
            // The order of cancelList sets the child order. Regularities without a cached node, or
            // whose node has no children because no path is visible, are left out.
            foreach (var x in cancelList)
            {
                if (this.queryLength.TryGetValue(x, out userType)
                    && userType.Children.Count > 0)
                {
                    // Adds the cached instance itself. After a later rebuild the cache holds a new
                    // node, so a menu fetched earlier keeps the old node until this method is
                    // called again.
                    regularityMenu.AddChild(userType);
                }
            }
            return regularityMenu;
        }

        #endregion public PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode UncheckEmulator()

        #region private void ListPane()

        /// <summary>
        /// Creates a "Path Select" menu node for all path number map viewer equipment regularities with a function.
        /// </summary>
        private void ListPane()
        {
            // Builds every supported regularity. Map-change batches rebuild only the regularities
            // that changed.
            foreach (var x in cancelList)
            {
                this.Exit(x);
            }
        }

        #endregion private void ListPane()

        #region private void Exit(PRIRORA.NetworkTypes.AssignerRegularity regularity)

        /// <summary>
        /// Creates (or recreates) a "Path Select" menu node for a specified regularity.
        /// </summary>
        private void Exit(PRIRORA.NetworkTypes.AssignerRegularity queryID)
        {
            // Batched map changes can name any regularity, so this guard keeps the cache limited
            // to cancelList.
            if (!cancelList.Contains(queryID))
            {
                return;
            }

            #region Path select label path functions

            var reasonType = PRIRORA.NetworkTypes.AssignerRegularityHelper.LongLabel(queryID);
            var strictCheck = VectorTokenAspectToken.CheckForm(reasonType);

            // Same range grouping as CleanStub, but each path is a single item rather than a
            // submenu of input items.
            var blankDir = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(queryID);
            var textMatch = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(queryID);

            for (int idx = textMatch.Count, indexInHome = 0; indexInHome < idx; indexInHome += sessionCache)
            {
                int advancedEnd = indexInHome + sessionCache;

                int afterPath = indexInHome + 1;
                int stream = Math.Min(idx, advancedEnd);
                var args = afterPath + "-" + stream;

                var queryType = VectorTokenAspectToken.CheckForm(args);

                for (int originX = afterPath; originX <= stream; originX++)
                {
                    int regular = textMatch[originX - 1];
                    int mimeModule = blankDir[regular];

                    var controllerViewModel = this.UpdateServer(queryID, mimeModule, regular);

                    // Uses the label as the caption and also as the dynamic display name, with
                    // Touch location and display number 0.
                    var compareList = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(controllerViewModel, "Follow.IsMasterSelectedPath", queryID, mimeModule, displayNumber: 0, location: PRIRORA.NetworkTypes.AssignerFunctionLocation.Touch, enabled: true, dynamicUniqueDisplaydName: controllerViewModel);

                    queryType.AddChild(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuNode(compareList));
                }
                strictCheck.AddChild(queryType);
            }
            #endregion Path select label path functions
            // Indexer assignment replaces the previous node for this regularity, so a rebuild
            // overwrites the cached node instead of adding a second one.
            this.queryLength[queryID] = strictCheck;
        }

        #endregion private void Exit(PRIRORA.NetworkTypes.AssignerRegularity regularity)

        #region private void PrintWindow()

        #region event EventHandler propStoreSet

        /// <summary>
        /// Occurs after a subcollection of the <see cref="ProjectQueueAspectToken.UncheckEmulator"/> 
        /// menu has been adjusted.
        /// </summary>
        public event EventHandler propStoreSet;

        #endregion event EventHandler propStoreSet

        /// <summary>
        /// Notifies <see cref="ProjectQueueAspectToken.UncheckEmulator"/> of changes to its subcollections.
        /// </summary>
        private void PrintWindow()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var mergReceiver = this.propStoreSet;
            if (mergReceiver != null)
            {
                // No detail of what changed is passed. Subscribers are expected to call
                // UncheckEmulator again to get the current nodes.
                mergReceiver(this, EventArgs.Empty);
            }
        }

        #endregion private void PrintWindow()
    }
}
