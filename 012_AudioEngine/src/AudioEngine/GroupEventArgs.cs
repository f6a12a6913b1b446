/*
 * Keeps the state of a de-esser with an input route, a side-chain route, in-state, sample rate,
 * three float parameters and two switches. It follows the same route-switching scheme as the
 * dynamic EQ: currentFilter decides whether the side-chain slot mirrors the input route or uses
 * its own stored value. All addresses are literals. Setters push to even addresses 1504–1518 under
 * the lock on filterInitialized, and SortOptions writes labelled entries to the odd address just
 * above each one, such as in-state at 1504 and 1505. AttachAddin writes its record under 1500.
 */
using System.Linq;

namespace AudioEngine
{
    /// <summary>
    ///     De-Esser
    /// </summary>
    public sealed class GroupEventArgs : AssemblyTree, DirectoryContext, ClientOptions
    {
        #region Constants
        /// <summary>
        /// Value that CheckProject assigns as the sample rate.
        /// </summary>
        public const double idSet = 99999d;
        #endregion

        #region With
        /// <summary>
        /// timerInstance is the input route, idID the side-chain route, nextTimer the sample rate,
        /// and firstTimer, dataCount and parentManager the three float parameters; messageEnabled
        /// and firstCategory are the split and bandpass states.
        /// </summary>
        bool idHandle;
        int timerInstance;
        int idID;
        double nextTimer, firstTimer, dataCount, parentManager;
        bool messageEnabled, firstCategory, currentFilter;
        #endregion

        #region Constructors

        public GroupEventArgs(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, new ContextScope(8, syncObjectCache))
        {
            CheckProject();
        }
        #endregion

        #region Initialisation

        public override void CheckProject()
        {
            // In-state starts true here, unlike the other blocks, which reset it to false.
            idHandle = true;
            timerInstance = ResourceQueue.syncObjectCache;
            idID = ResourceQueue.syncObjectCache;
            nextTimer = idSet;
            firstTimer = 1;
            dataCount = 0;
            parentManager = 0;
            messageEnabled = false;
            firstCategory = false;
            currentFilter = false;
        }
        #endregion

        #region Save
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            lock (filterInitialized)
            {
                // Record order differs from the dynamic EQ: ExitDatabase, both routes, firstName,
                // in-state, sample rate, three floats, two switches.
                int fileEntry = 1500;

                ImageHelper setfun = ImageHelper.PrintStub(fileEntry, 128);
                setfun.ExitActivator(ExitDatabase);
                setfun.ExitActivator(timerInstance);
                // Side-chain slot takes ProcessPath(), so with currentFilter false it repeats the
                // input route.
                setfun.ExitActivator(ProcessPath());
                setfun.UncheckMethod(firstName);
                setfun.UncheckMethod(idHandle);
                setfun.UpdateDisk(nextTimer);
                setfun.NavigateDialog((float)firstTimer);
                setfun.NavigateDialog((float)dataCount);
                setfun.NavigateDialog((float)parentManager);
                setfun.UncheckMethod(messageEnabled);
                setfun.UncheckMethod(firstCategory);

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
        /// Index 0 stores the input route, publishes it at 1506 with index 0, and also republishes
        /// the side-chain slot while it mirrors the input. Index 1 is stored but pushed only when
        /// currentFilter is true. Other indices are ignored.
        /// </summary>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (filterInitialized)
            {
                if (nextPropStore == 0)
                {
                    timerInstance = syncObjectCache;
                    PublishComponent(1506, 0, timerInstance);
                    if (!currentFilter) SortMenu();
                }
                else if (nextPropStore == 1)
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
            int value;
            lock (filterInitialized)
            {
                // Unknown indices return ResourceQueue.syncObjectCache, the same value both routes
                // are reset to.
                if (nextPropStore == 0) value = timerInstance;
                else if (nextPropStore == 1) value = idID;
                else value = ResourceQueue.syncObjectCache;
            }
            return value;
        }


        /// <summary>
        /// Return the address of the value
        /// </summary>
        public override int RemoveProcess(int nextPropStore)
        {
            // Index 0 maps to ResourceQueue.querySet, any other index to ResourceQueue.urlMap.
            int processType = nextPropStore == 0? ResourceQueue.querySet : ResourceQueue.urlMap;
            return processType + ExitDatabase;
        }
        #endregion

        #region Set
        void SortMenu()
        {
            // Uses the same address as the input route, with index 1 for the side-chain slot.
            lock (filterInitialized) { PublishComponent(1506, 1, ProcessPath()); }
        }
        /// <summary>
        /// Path = 0 -> path = send_deEsser_path else path = input_deEsser_gain
        /// </summary>
        int ProcessPath()
        {
            if (!currentFilter) return timerInstance;
            return idID;
        }
        public bool FormatForm
        {
            set
            {
                lock (filterInitialized)
                {
                    idHandle = value;
                    OpenToolbox(1504, idHandle);
                }
            }
        }
        /// <summary>
        /// Explicit interface implementation, reachable only through a ClientOptions reference.
        /// </summary>
        double ClientOptions.UpdateMethod
        {
            set
            {
                lock (filterInitialized)
                { nextTimer = value; ClearNetwork(1518, nextTimer); }
            }
        }
        /// <summary>
        /// Value written by SortOptions under "De-Esser filt normalised angular freq"; the double
        /// is sent as float.
        /// </summary>
        public double SplitWindow
        {
            set
            {
                lock (filterInitialized) { firstTimer = value; CheckCondition(1508, (float)firstTimer); }
            }
        }
        /// <summary>
        /// Written by SortOptions under "De-Esser threshold" at 1511.
        /// </summary>
        public double CleanGroup
        {
            set
            {
                lock (filterInitialized) { dataCount = value; CheckCondition(1510, (float)dataCount); }
            }
        }
        /// <summary>
        /// Written by SortOptions under the same "De-Esser threshold" label, at 1513.
        /// </summary>
        public double NavigateSolution
        {
            set
            {
                lock (filterInitialized) { parentManager = value; CheckCondition(1512, (float)parentManager); }
            }
        }
        /// <summary>
        /// Split state.
        /// </summary>
        public bool PrintConnection
        {
            set
            {
                lock (filterInitialized)
                {
                    messageEnabled = value;
                    OpenToolbox(1514, messageEnabled);
                }
            }
        }
        /// <summary>
        /// Bandpass state.
        /// </summary>
        public bool ViewSymbol
        {
            set
            {
                lock (filterInitialized)
                {
                    firstCategory = value;
                    OpenToolbox(1516, firstCategory);
                }
            }
        }
        public bool PrintStream
        {
            set
            {
                lock (filterInitialized)
                {
                    // Republishes immediately, so the newly chosen route reaches the side-chain
                    // slot without another SelectEditor call.
                    currentFilter = value;
                    SortMenu();
                }
            }
        }
        #endregion
        #endregion

        #region Load
        /// <summary>
        /// Both routes share address 1507 and are told apart by index. Each &amp;&amp; stops
        /// further writes after the first failed helper.
        /// </summary>
        public override bool SortOptions(FormSite nextPropStore)
        {
            bool success = BuildFile(nextPropStore, 1507, "De-Esser input route", 0, 0, timerInstance);
            success = success && BuildFile(nextPropStore, 1507, "De-Esser side-chain route", 1, 1, ProcessPath());
            success = success && JoinLine(nextPropStore, 1503, "De-Esser used", firstName);
            success = success && JoinLine(nextPropStore, 1505, "De-Esser inState", idHandle);
            success = success && JoinXmlFile(nextPropStore, 1519, "De-Esser sample rate", nextTimer);
            success = success && CopyCommand(nextPropStore, 1509, "De-Esser filt normalised angular freq", (float)firstTimer);
            success = success && CopyCommand(nextPropStore, 1511, "De-Esser threshold", (float)dataCount);
            success = success && CopyCommand(nextPropStore, 1513, "De-Esser threshold", (float)parentManager);
            success = success && JoinLine(nextPropStore, 1515, "De-Esser split state", messageEnabled);
            return success && JoinLine(nextPropStore, 1517, "De-Esser bandpass state", firstCategory);
        }
        #endregion
    }
}
