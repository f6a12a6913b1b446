/*
 * Keeps the parameters of a multi-band processor and pushes each change onward: one TeltanexToken
 * per band holds that band's seven values, while fields on the class hold the input route,
 * side-chain route, in-state, sample rate and listen mode. Each setter updates its cached field
 * under the lock on filterInitialized, then forwards the value through a base-class call. That
 * call is keyed by the syncObjectCache member of the matching ActivitySet. AttachAddin packs every
 * value into an ImageHelper record in a fixed order. SortOptions writes them out under text
 * labels, using each ActivitySet's nextPropStore member as the address. The constructor must
 * create the bands before calling CheckProject, because the reset walks the band list.
 */
using OpenHardwareMonitor.Collections;
using OpenHardwareMonitor.Hardware;
using System.Collections.Generic;
using System.Linq;

namespace AudioEngine
{
    /// <summary>
    /// Multi-band processor: one TeltanexToken per band, plus input and side-chain routes, a sample
    /// rate and a listen mode shared by all bands.
    /// </summary>
    public abstract class ContextContext : AssemblyTree, DirectoryContext, ClientOptions
    {
        /// <summary>
        /// Band list: its Count is activeId, and the per-band setters index straight into it, so a
        /// band index outside 0..Count-1 throws ArgumentOutOfRangeException from the List indexer.
        /// </summary>
        readonly List<TeltanexToken> handlerSet = new List<TeltanexToken>();
        /// <summary>
        /// Value that CheckProject puts into nextTimer, which SortOptions writes under the
        /// "sampleRate" label.
        /// </summary>
        public const double nextValues = 99999d;

        #region Set addresses

        /// <summary>
        /// Pairs two addresses for one parameter: nextPropStore is used when SortOptions writes the
        /// value under its label, syncObjectCache when a setter pushes a live value.
        /// </summary>
        protected struct ActivitySet
        {
            /// <summary>
            /// Both members are public and mutable, but the fields below are readonly, so copies
            /// held by ContextContext never change after construction.
            /// </summary>
            public int nextPropStore, syncObjectCache;


            public ActivitySet(int nextPropStore, int syncObjectCache)
            {
                this.nextPropStore = nextPropStore;
                this.syncObjectCache = syncObjectCache;
            }
        }

        /// <summary>
        /// Record identifier passed to ImageHelper.PrintStub in AttachAddin.
        /// </summary>
        readonly int syncObjectAvailable;
        /// <summary>
        /// Address pairs keyed to SortOptions labels: colorToken "used", version "inState",
        /// versionDisposed both routes (told apart by index), messagePosition "sampleRate",
        /// addressMap "scListen", optionsHeader "type", lockHandle "w0", propStoreDisposed "Q",
        /// userDataDisposed "gain", syncObjectInitialized "threshold", keywordsCount "slope",
        /// logCount "attack", colorCount "release".
        /// </summary>
        readonly ActivitySet colorToken, version, versionDisposed, addressMap, lockHandle,
            propStoreDisposed, syncObjectInitialized, keywordsCount, logCount, colorCount, userDataDisposed,
            optionsHeader, messagePosition;
        /// <summary>
        /// Base addresses returned by RemoveProcess (plus ExitDatabase): outputLength for data item
        /// 0, activeAddress for every other index.
        /// </summary>
        readonly int outputLength, activeAddress;
        #endregion

        #region Constructor

        /// <summary>
        /// Several parameter names equal field names but feed different fields (parameter
        /// outputLength goes to version, parameter syncObjectAvailable to keywordsCount), so the
        /// "this." prefixes in the body are what keeps the assignments apart. wrapperDisposed is
        /// the band count.
        /// </summary>
        protected ContextContext
            (
                ComponentSerializer nextPropStore,
                int syncObjectCache,
                int activeManager,
                int wrapperDisposed,
                int firstName,
                int filterInitialized,
                int timerInstance,
                ActivitySet firstKeywords,
                ActivitySet outputLength,
                ActivitySet handlerDisposed,
                ActivitySet lastUri,
                ActivitySet idHandle,
                ActivitySet nextLock,
                ActivitySet line,
                ActivitySet syncObjectAvailable,
                ActivitySet queryInstance,
                ActivitySet userDataToken,
                ActivitySet lastReason,
                ActivitySet namesInstance,
                ActivitySet lastWrapper
            )
            : base(nextPropStore, syncObjectCache, UncheckView(activeManager, syncObjectCache, wrapperDisposed))
        {
            // Creates one band per count; with a count of zero the per-band loops in AttachAddin
            // and SortOptions write nothing. The braced block that follows is a plain scope, not
            // the loop body.
            for (int _set = 0; _set < wrapperDisposed; _set++) handlerSet.Add(new TeltanexToken());
            {
                this.outputLength = firstName;

                this.activeAddress = filterInitialized;
                this.syncObjectAvailable = timerInstance;
                this.colorToken = firstKeywords;
                this.version = outputLength;
                this.versionDisposed = handlerDisposed;
                this.addressMap = lastUri;
                this.lockHandle = idHandle;
                this.propStoreDisposed = nextLock;
                this.syncObjectInitialized = line;
                this.keywordsCount = syncObjectAvailable;
                this.logCount = queryInstance;
                this.colorCount = userDataToken;
                this.userDataDisposed = lastReason;
                this.optionsHeader = namesInstance;
                this.messagePosition = lastWrapper;
            }
            // Runs after the bands exist, so the reset calls QuoteReference on every band.
            CheckProject();
        }
        /// <summary>
        /// Number of bands held by this processor.
        /// </summary>
        public int activeId { get { return handlerSet.Count; } }
        /// <summary>
        /// Builds one ContextScope per band, numbered consecutively from syncObjectCache times the
        /// band count. Called with (activeManager, syncObjectCache, band count): for
        /// syncObjectCache 2 and 3 bands, rule is 6 and the scopes get 6, 7 and 8. Zero bands give
        /// an empty list.
        /// </summary>
        static List<ContextScope> UncheckView(int nextPropStore, int syncObjectCache, int activeManager)
        {
            List<ContextScope> idEvent = new List<ContextScope>();
            int rule = syncObjectCache * activeManager;
            for (int _scope = 0; _scope < activeManager; _scope++)
                idEvent.Add(new ContextScope(nextPropStore, rule + _scope));
            return idEvent;
        }
        #endregion

        #region Initialisation

        /// <summary>
        /// defaultFormType and defaultFormType2 are the data-item indices for the input route and
        /// the side-chain route; ecDef and active2 are the index arguments PublishComponent
        /// receives for those two routes.
        /// </summary>
        const int defaultFormType = 0, defaultFormType2 = 1, ecDef = 0, active2 = 1;
        /// <summary>
        /// idHandle is the in-state, firstSession the input route, idID the side-chain route,
        /// nextTimer the sample rate, categoryMap the listen mode. currentFilter chooses which
        /// route ProcessPath reports for the side-chain slot.
        /// </summary>
        bool idHandle;
        int firstSession, idID;
        double nextTimer;
        int categoryMap;
        bool currentFilter;

        /// <summary>
        ///     SetParameters sets all parameter variables to initial values, stored as channel's default values
        /// </summary>
        public sealed override void CheckProject()
        {
            idHandle = false;
            // Both routes reset to ResourceQueue.syncObjectCache, the same value DisconnectPath
            // returns for an unknown index.
            firstSession = ResourceQueue.syncObjectCache;
            idID = ResourceQueue.syncObjectCache;
            // sample rate
            nextTimer = nextValues;
            categoryMap = 0;
            currentFilter = false;
            foreach (TeltanexToken proc in handlerSet)
                proc.QuoteReference();
        }
        #endregion

        #region Save
        /// <summary>
        ///     Saves the current parameter values to the instrument settings
        /// </summary>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            // All setters and getters take this same lock. Monitor locks are reentrant, so
            // SortMenu can take it again while SelectEditor or PrintStream already holds it.
            lock (filterInitialized)
            {
                int fileEntry = syncObjectAvailable;

                // Fields are written in a fixed order (ExitDatabase, firstName, in-state, input
                // route, side-chain slot, sample rate, listen mode, then seven values per band),
                // and any reader must consume them in that order.
                ImageHelper setfun = ImageHelper.PrintStub(fileEntry, 154);
                setfun.ExitActivator(ExitDatabase);
                setfun.UncheckMethod(firstName);
                setfun.UncheckMethod(idHandle);
                setfun.ExitActivator(firstSession);
                // Writes ProcessPath(), not idID: with currentFilter false the side-chain slot
                // holds a copy of the input route.
                setfun.ExitActivator(ProcessPath());
                setfun.UpdateDisk(nextTimer);
                setfun.ExitActivator(categoryMap);
                foreach (TeltanexToken band in handlerSet)
                {
                    setfun.ExitActivator(band.UncheckMethod);
                    // Band values are doubles held internally but are narrowed to float in the
                    // record.
                    setfun.NavigateDialog((float)band.GenerateDockingPane);
                    setfun.NavigateDialog((float)band.DisableWindow);
                    setfun.NavigateDialog((float)band.SortReference);
                    setfun.NavigateDialog((float)band.CleanAddin);
                    setfun.NavigateDialog((float)band.AttachNode);
                    setfun.NavigateDialog((float)band.InsertSymbol);
                    setfun.NavigateDialog((float)band.ExitActivator);
                }
                nextPropStore.RemoveResource(setfun, false);
            }
        }
        #endregion

        #region Access

        /// <summary>
        ///     ValueCount returns the number of data available from the passocated scope.
        /// </summary>
        override public int RemoveCondition { get { return 2; } }

        /// <summary>
        ///     DataCount returns the number of instruments available from the passocated scope.
        /// </summary>
        override public int CheckFunction { get { return 2; } }

        #region Get

        /// <summary>
        /// Index 0 stores and publishes the input route; while currentFilter is false the
        /// side-chain slot mirrors it, so SortMenu republishes too. Index 1 is stored but published
        /// only when currentFilter is true. Example: with currentFilter false, SelectEditor(1, 5)
        /// leaves idID at 5 unsent until PrintStream is set to true. Other indices are ignored.
        /// </summary>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (filterInitialized)
            {
                if (nextPropStore == defaultFormType)
                {
                    firstSession = syncObjectCache;
                    PublishComponent(versionDisposed.syncObjectCache, ecDef, firstSession);
                    if (!currentFilter) SortMenu();
                }
                else if (nextPropStore == defaultFormType2)
                {
                    idID = syncObjectCache;
                    if (currentFilter) SortMenu();
                }
            }
        }
        /// <summary>
        ///     Returns the value of the given data item.
        /// </summary>
        public override int DisconnectPath(int nextPropStore)
        {
            // Fallback for any index other than 0 or 1. Index 1 returns the stored idID even when
            // ProcessPath would report the input route.
            int value = ResourceQueue.syncObjectCache;
            lock (filterInitialized)
            {
                if (nextPropStore == defaultFormType)
                {
                    value = firstSession;
                }
                else if (nextPropStore == defaultFormType2)
                {
                    value = idID;
                }
            }
            return value;
        }


        /// <summary>
        /// Return the address of the value
        /// </summary>
        public override int RemoveProcess(int nextPropStore)
        {
            // Any index other than 0, including out-of-range ones, maps to activeAddress.
            int processType = nextPropStore == defaultFormType ? outputLength : activeAddress;
            return processType + ExitDatabase;
        }
        #endregion

        #region Set
        void SortMenu()
        {
            // Publishes whichever route ProcessPath selects under index active2, at the same
            // address the input route uses under ecDef.
            lock (filterInitialized) { PublishComponent(versionDisposed.syncObjectCache, active2, ProcessPath()); }
        }
        /// <summary>
        /// Path = 0 -> path = send_dynEQ_path else path = input_dynEQ_gain
        /// </summary>
        int ProcessPath()
        {
            // With currentFilter false the side-chain route follows the input route; with it true
            // the separately stored idID is used.
            if (!currentFilter) return firstSession;
            return idID;
        }
        public bool FormatForm
        {
            set
            {
                lock (filterInitialized)
                {
                    idHandle = value;
                    OpenToolbox(version.syncObjectCache, idHandle);
                }
            }
        }
        /// <summary>
        /// Explicit interface implementation, so this setter is reachable only through a
        /// ClientOptions reference.
        /// </summary>
        double ClientOptions.UpdateMethod
        {
            set
            {
                lock (filterInitialized)
                { nextTimer = value; ClearNetwork(messagePosition.syncObjectCache, nextTimer); }
            }
        }
        public int RemoveControl
        {
            set
            {
                lock (filterInitialized)
                { categoryMap = value; ClearStore(addressMap.syncObjectCache, categoryMap); }
            }
        }
        /// <summary>
        /// Switching the flag republishes the side-chain slot at once, so the selected route takes
        /// effect without another SelectEditor call.
        /// </summary>
        public bool PrintStream
        {
            set
            {
                lock (filterInitialized)
                {
                    currentFilter = value;
                    SortMenu();
                }
            }
        }
        /// <summary>
        /// Sets band nextPropStore's "type" value. This goes through PublishComponent with the band
        /// index as its index argument, while the other band setters use EditStub with a float.
        /// </summary>
        public void EnableEmulator(int nextPropStore, int syncObjectCache)
        {
            lock (filterInitialized)
            {
                handlerSet[nextPropStore].UncheckMethod = syncObjectCache;
                PublishComponent(optionsHeader.syncObjectCache, nextPropStore, syncObjectCache);
            }
        }
        /// <summary>
        /// Band "w0" value; the double is kept in the band but sent as float.
        /// </summary>
        public void NavigateIcon(int nextPropStore, double syncObjectCache)
        {
            lock (filterInitialized)
            {
                handlerSet[nextPropStore].GenerateDockingPane = syncObjectCache;
                EditStub(lockHandle.syncObjectCache, nextPropStore, (float)syncObjectCache);
            }
        }
        /// <summary>
        /// Band "Q" value.
        /// </summary>
        public void ViewAssistant(int nextPropStore, double syncObjectCache)
        {
            lock (filterInitialized)
            {
                handlerSet[nextPropStore].DisableWindow = syncObjectCache;
                EditStub(propStoreDisposed.syncObjectCache, nextPropStore, (float)syncObjectCache);
            }
        }
        /// <summary>
        /// Band "gain" value.
        /// </summary>
        public void ChangePackage(int nextPropStore, double syncObjectCache)
        {
            lock (filterInitialized)
            {
                handlerSet[nextPropStore].ExitActivator = syncObjectCache;
                EditStub(userDataDisposed.syncObjectCache, nextPropStore, (float)syncObjectCache);
            }
        }
        /// <summary>
        /// Band "threshold" value.
        /// </summary>
        public void DeleteToolbar(int nextPropStore, double syncObjectCache)
        {
            lock (filterInitialized)
            {
                handlerSet[nextPropStore].SortReference = syncObjectCache;
                EditStub(syncObjectInitialized.syncObjectCache, nextPropStore, (float)syncObjectCache);
            }
        }
        /// <summary>
        /// Band "slope" value.
        /// </summary>
        public void ShowReference(int nextPropStore, double syncObjectCache)
        {
            lock (filterInitialized)
            {
                handlerSet[nextPropStore].CleanAddin = syncObjectCache;
                EditStub(keywordsCount.syncObjectCache, nextPropStore, (float)syncObjectCache);
            }
        }
        /// <summary>
        /// Band "attack" value.
        /// </summary>
        public void ProcessFunction(int nextPropStore, double syncObjectCache)
        {
            lock (filterInitialized)
            {
                handlerSet[nextPropStore].AttachNode = syncObjectCache;
                EditStub(logCount.syncObjectCache, nextPropStore, (float)syncObjectCache);
            }
        }
        /// <summary>
        /// Band "release" value.
        /// </summary>
        public void ClearToolbar(int nextPropStore, double syncObjectCache)
        {
            lock (filterInitialized)
            {
                handlerSet[nextPropStore].InsertSymbol = syncObjectCache;
                EditStub(colorCount.syncObjectCache, nextPropStore, (float)syncObjectCache);
            }
        }
        #endregion
        #endregion

        #region Load
        /// <summary>
        /// Labels are prefixed with the band count: for four bands the first label is "4-band
        /// Dynamic EQ used". Each &amp;&amp; stops at the first helper that returns false, so later
        /// entries are then not written.
        /// </summary>
        public override bool SortOptions(FormSite nextPropStore)
        {
            // if one of the statements fails then returned success will be false
            string path = activeId + "-band Dynamic EQ ";
            bool success = JoinLine(nextPropStore, colorToken.nextPropStore, path + "used", firstName);
            success = success && JoinLine(nextPropStore, version.nextPropStore, path + "inState", idHandle);
            success = success && BuildFile(nextPropStore, versionDisposed.nextPropStore, path + "inputRoute", defaultFormType, defaultFormType, firstSession);
            // Both routes share one address and are told apart by index. The side-chain entry
            // takes ProcessPath(), so it matches the record AttachAddin writes.
            success = success && BuildFile(nextPropStore, versionDisposed.nextPropStore, path + "scInputRoute", defaultFormType2, defaultFormType2, ProcessPath());
            success = success && JoinXmlFile(nextPropStore, messagePosition.nextPropStore, path + "sampleRate", nextTimer);
            success = success && RebuildTemplate(nextPropStore, addressMap.nextPropStore, path + "scListen", categoryMap);
            // now search and try to load any bands data
            for (int _set = 0; _set < activeId; _set++)
            {
                // Every band uses the same label text; the band index, passed twice, is what keeps
                // each band's entries apart.
                success = success && BuildFile(nextPropStore, optionsHeader.nextPropStore, path + "type", _set, _set, handlerSet[_set].UncheckMethod);
                success = success && QuoteMethod(nextPropStore, lockHandle.nextPropStore, path + "w0", _set, _set, (float)handlerSet[_set].GenerateDockingPane);
                success = success && QuoteMethod(nextPropStore, propStoreDisposed.nextPropStore, path + "Q", _set, _set, (float)handlerSet[_set].DisableWindow);
                success = success && QuoteMethod(nextPropStore, userDataDisposed.nextPropStore, path + "gain", _set, _set, (float)handlerSet[_set].ExitActivator);
                success = success && QuoteMethod(nextPropStore, syncObjectInitialized.nextPropStore, path + "threshold", _set, _set, (float)handlerSet[_set].SortReference);
                success = success && QuoteMethod(nextPropStore, keywordsCount.nextPropStore, path + "slope", _set, _set, (float)handlerSet[_set].CleanAddin);
                success = success && QuoteMethod(nextPropStore, logCount.nextPropStore, path + "attack", _set, _set, (float)handlerSet[_set].AttachNode);
                success = success && QuoteMethod(nextPropStore, colorCount.nextPropStore, path + "release", _set, _set, (float)handlerSet[_set].InsertSymbol);
            }
            return success;
        }
        #endregion
    }
}
