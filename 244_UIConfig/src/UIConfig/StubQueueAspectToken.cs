/*
 * Sorts AssignerRegularity values into named groups and answers membership questions through
 * extension predicates such as value.ResolveFile(). Literal groups are filled by the static field
 * initializers. The static constructor then runs ClearTeltanex, which derives further groups by
 * adding GetSlaveRegularity results, taking unions and differences, and filtering with
 * IsSlaveRegularity. Each public predicate is a single HashSet lookup, so all the set work happens
 * once, when the type loads. Order matters: literal sets must exist before the composites that
 * read them, and inside ClearTeltanex each set must be built after the sets it draws from.
 */
namespace PRIRORA.UIConfig {
    using PRIRORA.NetworkTypes;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Set membership helpers for AssignerRegularity values.
    /// </summary>
    public static class StubQueueAspectToken {
        #region Fields

        // Master regularity sets
        private static readonly HashSet<AssignerRegularity> queryID = new HashSet<AssignerRegularity> { AssignerRegularity.ReportPageController };

        /// <summary>
        /// The master kinds that get secondary variants derived in ClearTeltanex. It is the union of
        /// uriHandle and pathCache: 6 + 5 = 11 kinds.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> activeFont = new HashSet<AssignerRegularity> {
            AssignerRegularity.DocumentPropertyController, AssignerRegularity.PasswordDialogController,
            AssignerRegularity.ModifyPasswordController, AssignerRegularity.RegularityClientController,
            AssignerRegularity.StartupController, AssignerRegularity.LoginController,
            AssignerRegularity.ProductDisclaimerController, AssignerRegularity.ShellController,
            AssignerRegularity.ExpLayoutController, AssignerRegularity.Register,
            AssignerRegularity.UpdateController
        };

        /// <summary>
        /// Holds the same single member as queryID and syncObjectDisposed. It is kept separate
        /// because ClearTeltanex subtracts this set from reasonInstance, while queryID is what adds
        /// ReportPageController into reasonInstance.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> sessionCache = new HashSet<AssignerRegularity> { AssignerRegularity.ReportPageController };

        /// <summary>
        /// Together with pathCache, this splits activeFont into two parts. ClearTeltanex pairs each
        /// member here with its GetSlaveRegularity result to build windowToken.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> uriHandle = new HashSet<AssignerRegularity> {
            AssignerRegularity.DocumentPropertyController, AssignerRegularity.PasswordDialogController,
            AssignerRegularity.ModifyPasswordController, AssignerRegularity.RegularityClientController,
            AssignerRegularity.ExpLayoutController, AssignerRegularity.Register
        };

        /// <summary>
        /// This is the other part of activeFont. ClearTeltanex pairs each member with its
        /// GetSlaveRegularity result in the same way as uriHandle.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> pathCache = new HashSet<AssignerRegularity> {
            AssignerRegularity.StartupController, AssignerRegularity.LoginController,
            AssignerRegularity.ProductDisclaimerController, AssignerRegularity.ShellController,
            AssignerRegularity.UpdateController
        };

        /// <summary>
        /// This set and the pair sets below each list masters next to their Slave variants by name.
        /// The composites are unions of them, so changing a pair here changes every predicate built
        /// on it.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> uriCache = new HashSet<AssignerRegularity> {
            AssignerRegularity.DocumentPropertyController, AssignerRegularity.DocumentPropertyControllerSlave,
            AssignerRegularity.StartupController, AssignerRegularity.StartupControllerSlave
        };

        private static readonly HashSet<AssignerRegularity> previousHandler = new HashSet<AssignerRegularity> {
            AssignerRegularity.PasswordDialogController, AssignerRegularity.PasswordDialogControllerSlave,
            AssignerRegularity.LoginController, AssignerRegularity.LoginControllerSlave
        };

        private static readonly HashSet<AssignerRegularity> activePropStore = new HashSet<AssignerRegularity> {
            AssignerRegularity.ModifyPasswordController, AssignerRegularity.ModifyPasswordControllerSlave,
            AssignerRegularity.ProductDisclaimerController, AssignerRegularity.ProductDisclaimerControllerSlave
        };

        private static readonly HashSet<AssignerRegularity> session = new HashSet<AssignerRegularity> {
            AssignerRegularity.RegularityClientController, AssignerRegularity.RegularityClientControllerSlave,
            AssignerRegularity.ShellController, AssignerRegularity.ShellControllerSlave
        };

        private static readonly HashSet<AssignerRegularity> cancelList = new HashSet<AssignerRegularity> {
            AssignerRegularity.ExpLayoutController, AssignerRegularity.ExpLayoutControllerSlave
        };

        private static readonly HashSet<AssignerRegularity> syncObjectDisposed = new HashSet<AssignerRegularity> { AssignerRegularity.ReportPageController };

        private static readonly HashSet<AssignerRegularity> queryLength = new HashSet<AssignerRegularity> {
            AssignerRegularity.UpdateController, AssignerRegularity.UpdateControllerSlave
        };

        private static readonly HashSet<AssignerRegularity> cancelCount = new HashSet<AssignerRegularity> {
            AssignerRegularity.Register, AssignerRegularity.RegisterSlave
        };

        // Composite sets
        private static readonly HashSet<AssignerRegularity> reasonEnabled = new HashSet<AssignerRegularity>(uriCache.Concat(activePropStore).Concat(cancelList));
        /// <summary>
        /// The HashSet constructor enumerates the Concat chain at once, so each composite is a
        /// fixed copy and any value appearing in two sources is stored once.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> propStoreSet = new HashSet<AssignerRegularity>(uriCache.Concat(activePropStore));
        private static readonly HashSet<AssignerRegularity> parentFont = new HashSet<AssignerRegularity>(uriCache.Concat(activePropStore).Concat(previousHandler));

        /// <summary>
        /// Merges seven pair sets, then keeps only values for which IsSlaveRegularity is false, via
        /// PrintNode. For example, StartupController stays only if the helper reports it as not a
        /// slave.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> namesDisposed = new HashSet<AssignerRegularity>(
            uriCache.Concat(activePropStore).Concat(previousHandler).Concat(session).Concat(cancelList).Concat(queryLength).Concat(syncObjectDisposed).Where(PrintNode)
        );

        /// <summary>
        /// Uses the same sources and filter as namesDisposed, except that syncObjectDisposed is
        /// left out. So ReportPageController can pass DisconnectPath but never ToggleToolbox.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> nameHandle = new HashSet<AssignerRegularity>(
            uriCache.Concat(activePropStore).Concat(previousHandler).Concat(session).Concat(cancelList).Concat(queryLength).Where(HideStub)
        );

        /// <summary>
        /// Draws on the same five sources as urlEnabled in ClearTeltanex but applies no
        /// IsSlaveRegularity filter. ConnectView therefore also accepts the Slave members listed in
        /// those sets.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> propStoreLength = new HashSet<AssignerRegularity>(uriCache.Concat(activePropStore).Concat(previousHandler).Concat(session).Concat(syncObjectDisposed));

        /// <summary>
        /// Each of these aliases is its own HashSet copied from a single source set, so a predicate
        /// reading the alias sees the same members as the source.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> firstHandler = new HashSet<AssignerRegularity>(uriCache);
        private static readonly HashSet<AssignerRegularity> currentCaption = new HashSet<AssignerRegularity>(cancelList);
        private static readonly HashSet<AssignerRegularity> categoryLength = new HashSet<AssignerRegularity>(uriCache);
        private static readonly HashSet<AssignerRegularity> dataEnabled = new HashSet<AssignerRegularity>(cancelCount);
        private static readonly HashSet<AssignerRegularity> childSession = new HashSet<AssignerRegularity>(previousHandler);
        private static readonly HashSet<AssignerRegularity> syncObjectSet = new HashSet<AssignerRegularity>(cancelCount);
        private static readonly HashSet<AssignerRegularity> lockMap = new HashSet<AssignerRegularity>(cancelCount);

        // Extended sets
        private static HashSet<AssignerRegularity> logToken;
        /// <summary>
        /// These extended sets stay null until ClearTeltanex assigns them from the static
        /// constructor. Any predicate that reads one of them depends on that call having completed.
        /// </summary>
        private static HashSet<AssignerRegularity> valuesInitialized;
        private static HashSet<AssignerRegularity> reasonInstance;
        private static HashSet<AssignerRegularity> windowAvailable;
        private static HashSet<AssignerRegularity> windowToken;
        private static HashSet<AssignerRegularity> childManager;
        private static HashSet<AssignerRegularity> wrapperInitialized;
        private static HashSet<AssignerRegularity> timerHandle;
        private static HashSet<AssignerRegularity> queryEnabled;
        private static HashSet<AssignerRegularity> urlAvailable;
        private static HashSet<AssignerRegularity> pathID;
        private static HashSet<AssignerRegularity> idHeader;
        private static HashSet<AssignerRegularity> fontID;
        private static HashSet<AssignerRegularity> categoryEnabled;
        private static HashSet<AssignerRegularity> idLength;
        private static HashSet<AssignerRegularity> previousWrapper;
        private static HashSet<AssignerRegularity> urlEnabled;
        private static HashSet<AssignerRegularity> reasonCount;
        private static HashSet<AssignerRegularity> messageToken;
        private static HashSet<AssignerRegularity> currentNode;
        private static HashSet<AssignerRegularity> rootNames;
        private static HashSet<AssignerRegularity> parentKeywords;
        private static HashSet<AssignerRegularity> lockCache;
        private static HashSet<AssignerRegularity> activeNames;
        private static HashSet<AssignerRegularity> fontCache;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The static field initializers above run in textual order before this constructor body,
        /// so every master and composite set is already filled when ClearTeltanex reads them. Moving
        /// a composite field above a set it draws from would make it read null at type load.
        /// </summary>
        static StubQueueAspectToken() {
            // This must finish before any property or predicate that reads an extended set is
            // used. The runtime guarantees it by running the static constructor before the type's
            // first member access.
            ClearTeltanex();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Each property returns the backing HashSet itself, typed as IEnumerable, so callers
        /// enumerate the live set rather than a copy.
        /// </summary>
        public static IEnumerable<AssignerRegularity> ExtractPackage { get { return reasonInstance; } }
        public static IEnumerable<AssignerRegularity> CleanDockingPane { get { return valuesInitialized; } }
        public static IEnumerable<AssignerRegularity> SplitFunction { get { return lockCache; } }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Reads valuesInitialized through the CleanDockingPane property, which gives the same
        /// result as checking the field directly.
        /// </summary>
        public static bool ResolveFile(this AssignerRegularity queryID) { return CleanDockingPane.Contains(queryID); }

        /// <summary>
        /// windowAvailable is reasonInstance without ReportPageController. So
        /// ReportPageController.SplitProject() is true while ReportPageController.SearchMenu() is
        /// false.
        /// </summary>
        public static bool SearchMenu(this AssignerRegularity queryID) { return windowAvailable.Contains(queryID); }

        public static bool SplitProject(this AssignerRegularity queryID) { return reasonInstance.Contains(queryID); }

        public static bool FreeMenu(this AssignerRegularity queryID) { return firstHandler.Contains(queryID); }

        public static bool DeployReference(this AssignerRegularity queryID) { return currentCaption.Contains(queryID); }

        public static bool DetachView(this AssignerRegularity queryID) { return categoryLength.Contains(queryID); }

        public static bool EnableAspect(this AssignerRegularity queryID) { return dataEnabled.Contains(queryID); }

        /// <summary>
        /// currentNode is uriCache plus cancelList. For example, ExpLayoutControllerSlave passes
        /// here but fails DetachView, which checks uriCache alone.
        /// </summary>
        public static bool UpdatePath(this AssignerRegularity queryID) { return currentNode.Contains(queryID); }

        public static bool JoinXmlFile(this AssignerRegularity queryID) { return rootNames.Contains(queryID); }

        public static bool CloneAddin(this AssignerRegularity queryID) { return parentKeywords.Contains(queryID); }

        public static bool EditSolution(this AssignerRegularity queryID) { return wrapperInitialized.Contains(queryID); }

        public static bool SelectDirectory(this AssignerRegularity queryID) { return timerHandle.Contains(queryID); }

        public static bool RemoveAssembly(this AssignerRegularity queryID) { return queryEnabled.Contains(queryID); }

        public static bool ConnectTreeNode(this AssignerRegularity queryID) { return urlAvailable.Contains(queryID); }

        public static bool NavigateDirectory(this AssignerRegularity queryID) { return categoryEnabled.Contains(queryID); }

        public static bool ReplaceWindow(this AssignerRegularity queryID) { return pathID.Contains(queryID); }

        public static bool RebuildView(this AssignerRegularity queryID) { return idHeader.Contains(queryID); }

        public static bool ReduceDomain(this AssignerRegularity queryID) { return fontID.Contains(queryID); }

        public static bool RebuildVector(this AssignerRegularity queryID) { return idLength.Contains(queryID); }

        public static bool IncreaseStore(this AssignerRegularity queryID) { return previousWrapper.Contains(queryID); }

        public static bool ExitBuilder(this AssignerRegularity queryID) { return urlEnabled.Contains(queryID); }

        /// <summary>
        /// reasonCount removes Register and RegisterSlave from windowAvailable, then adds
        /// ReportPageController back. As a result, ReportPageController passes here even though
        /// SearchMenu rejects it.
        /// </summary>
        public static bool ExtractGroup(this AssignerRegularity queryID) { return reasonCount.Contains(queryID); }

        public static bool ConnectView(this AssignerRegularity queryID) { return propStoreLength.Contains(queryID); }

        public static bool ReduceTreeNode(this AssignerRegularity queryID) { return childSession.Contains(queryID); }

        /// <summary>
        /// Compares against one value instead of a set. RegisterSlave.SearchClient() is false,
        /// while RegisterSlave.EnableAspect() is true through cancelCount.
        /// </summary>
        public static bool SearchClient(this AssignerRegularity queryID) { return queryID == AssignerRegularity.Register; }

        public static bool DeployTreeNode(this AssignerRegularity queryID) { return syncObjectSet.Contains(queryID); }

        public static bool EditFile(this AssignerRegularity queryID) { return lockMap.Contains(queryID); }

        public static bool HideView(this AssignerRegularity queryID) { return messageToken.Contains(queryID); }

        public static bool CleanCommand(this AssignerRegularity queryID) { return uriCache.Contains(queryID); }

        public static bool SplitProcess(this AssignerRegularity queryID) { return previousHandler.Contains(queryID); }

        public static bool RegisterDisk(this AssignerRegularity queryID) { return activePropStore.Contains(queryID); }

        public static bool JoinClient(this AssignerRegularity queryID) { return session.Contains(queryID); }

        public static bool UpdateBookmark(this AssignerRegularity queryID) { return cancelList.Contains(queryID); }

        public static bool ResolveGroup(this AssignerRegularity queryID) { return syncObjectDisposed.Contains(queryID); }

        public static bool ReplaceDevice(this AssignerRegularity queryID) { return queryLength.Contains(queryID); }

        public static bool DetachAssistant(this AssignerRegularity queryID) { return cancelCount.Contains(queryID); }

        /// <summary>
        /// Inside these extension methods, queryID is the parameter and hides the static field of
        /// the same name. Only ClearTeltanex, which has no such parameter, reads the field.
        /// </summary>
        public static bool CleanAssistant(this AssignerRegularity queryID) { return reasonEnabled.Contains(queryID); }

        public static bool UnregisterResource(this AssignerRegularity queryID) { return propStoreSet.Contains(queryID); }

        public static bool DetachTeltanex(this AssignerRegularity queryID) { return parentFont.Contains(queryID); }

        /// <summary>
        /// The IsSlaveRegularity filter was applied once when namesDisposed was built, so this
        /// lookup does not call the helper again.
        /// </summary>
        public static bool DisconnectPath(this AssignerRegularity queryID) { return namesDisposed.Contains(queryID); }

        public static bool ToggleToolbox(this AssignerRegularity queryID) { return nameHandle.Contains(queryID); }

        public static bool ClearEmulator(this AssignerRegularity queryID) { return lockCache.Contains(queryID); }

        public static bool ViewPane(this AssignerRegularity queryID) { return activeNames.Contains(queryID); }

        public static bool DisposeStore(this AssignerRegularity queryID) { return fontCache.Contains(queryID); }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the extended sets in dependency order. logToken feeds valuesInitialized, which
        /// feeds reasonInstance, which feeds windowAvailable, and windowAvailable feeds most of the
        /// sets after it. Moving an assignment above a set it reads would pass null to the HashSet
        /// constructor and fail at type load.
        /// </summary>
        private static void ClearTeltanex() {
            // Calculate composite sets
            logToken = new HashSet<AssignerRegularity>(activeFont.Select(FreeQueue).Where(FindDisk));

            // valuesInitialized is the 11 activeFont masters plus every derived value that
            // survived the NULL filter.
            valuesInitialized = new HashSet<AssignerRegularity>(activeFont.Concat(logToken));

            // Here queryID is the static set holding ReportPageController, not a parameter. That
            // is how ReportPageController reaches reasonInstance without being in activeFont.
            reasonInstance = new HashSet<AssignerRegularity>(valuesInitialized.Concat(queryID));

            // Subtracting sessionCache takes out exactly the value that the previous step added.
            windowAvailable = new HashSet<AssignerRegularity>(reasonInstance.Except(sessionCache));

            // Unlike logToken, this step applies no NULL filter, so whatever GetSlaveRegularity
            // returns for each uriHandle member is added as it is.
            windowToken = new HashSet<AssignerRegularity>(uriHandle.Concat(uriHandle.Select(ProcessAssembly)));

            childManager = new HashSet<AssignerRegularity>(pathCache.Concat(pathCache.Select(ProcessAction)));

            wrapperInitialized = new HashSet<AssignerRegularity>(windowToken.Concat(queryLength));

            timerHandle = new HashSet<AssignerRegularity>(windowToken);

            queryEnabled = new HashSet<AssignerRegularity>(windowToken.Concat(queryLength));

            urlAvailable = new HashSet<AssignerRegularity>(windowToken.Concat(queryLength));

            categoryEnabled = new HashSet<AssignerRegularity>(windowAvailable);

            // Example: DocumentPropertyController is in windowAvailable through activeFont but is
            // removed by firstHandler. It fails ReplaceWindow and passes RebuildView, because
            // idHeader adds firstHandler back.
            pathID = new HashSet<AssignerRegularity>(windowAvailable.Except(firstHandler).Except(currentCaption));

            // idHeader and idLength end up with the same members, since both are pathID ∪
            // firstHandler; only the order of the Concat differs.
            idHeader = new HashSet<AssignerRegularity>(pathID.Concat(firstHandler));

            fontID = new HashSet<AssignerRegularity>(firstHandler);

            idLength = new HashSet<AssignerRegularity>(firstHandler.Concat(pathID));

            previousWrapper = new HashSet<AssignerRegularity>(idLength.Concat(currentCaption));

            // The excluded pair is written out inline, so it has the same members as cancelCount,
            // but it is not tied to that field.
            reasonCount = new HashSet<AssignerRegularity>(windowAvailable.Except(new[] { AssignerRegularity.Register, AssignerRegularity.RegisterSlave }).Concat(syncObjectDisposed));

            // The three composites all come from uriCache, activePropStore, cancelList and
            // previousHandler, so this union is exactly those four pair sets.
            messageToken = new HashSet<AssignerRegularity>(reasonEnabled.Union(propStoreSet).Union(parentFont));

            currentNode = new HashSet<AssignerRegularity>(categoryLength.Concat(currentCaption));

            rootNames = new HashSet<AssignerRegularity>(cancelCount);

            parentKeywords = new HashSet<AssignerRegularity>(windowAvailable);

            // Keeps only the values in these five sources that IsSlaveRegularity reports as not
            // slave, the filtered counterpart of propStoreLength.
            urlEnabled = new HashSet<AssignerRegularity>(
                uriCache.Concat(previousHandler).Concat(activePropStore).Concat(session).Concat(syncObjectDisposed).Where(GenerateAssistant)
            );

            // lockCache is built before activeNames and fontCache because both are derived from
            // it.
            lockCache =
                new HashSet<AssignerRegularity>(previousHandler.Concat(activePropStore).Concat(session).Where(PrintAspect));

            // Removing session leaves the non-slave members of previousHandler and
            // activePropStore. Example: ShellController passes ClearEmulator but fails ViewPane.
            activeNames = new HashSet<AssignerRegularity>(lockCache.Except(session));

            fontCache = new HashSet<AssignerRegularity>(lockCache.Except(session));
        }

        /// <summary>
        /// PrintNode, HideStub, GenerateAssistant and PrintAspect have identical bodies. Each is
        /// the Where filter for a different set, so changing one affects only the set that uses it.
        /// </summary>
        private static bool PrintNode(this AssignerRegularity queryID) {
            return !AssignerRegularityHelper.IsSlaveRegularity(queryID);
        }

        private static bool HideStub(this AssignerRegularity queryID) {
            return !AssignerRegularityHelper.IsSlaveRegularity(queryID);
        }

        /// <summary>
        /// Feeds logToken. Any master for which the helper returns AssignerRegularity.NULL is then
        /// dropped by FindDisk.
        /// </summary>
        private static AssignerRegularity FreeQueue(this AssignerRegularity queryID) {
            return AssignerRegularityHelper.GetSlaveRegularity(queryID);
        }

        /// <summary>
        /// Drops the NULL results from FreeQueue so that logToken, and the sets built from it,
        /// never receive AssignerRegularity.NULL.
        /// </summary>
        private static bool FindDisk(this AssignerRegularity queryID) {
            return queryID != AssignerRegularity.NULL;
        }

        /// <summary>
        /// Same body as FreeQueue. It is applied to uriHandle members to build windowToken, where
        /// its results are not checked against NULL.
        /// </summary>
        private static AssignerRegularity ProcessAssembly(this AssignerRegularity queryID) {
            return AssignerRegularityHelper.GetSlaveRegularity(queryID);
        }

        private static AssignerRegularity ProcessAction(this AssignerRegularity queryID) {
            return AssignerRegularityHelper.GetSlaveRegularity(queryID);
        }

        private static bool GenerateAssistant(this AssignerRegularity queryID) {
            return !AssignerRegularityHelper.IsSlaveRegularity(queryID);
        }

        private static bool PrintAspect(this AssignerRegularity queryID) {
            return !AssignerRegularityHelper.IsSlaveRegularity(queryID);
        }

        #endregion Private Methods
    }
}
