/*
 * Keeps a three-band settings block plus two input routes, publishes each change through the base
 * class and can replay or list the full state. The constructor builds three ContextScope entries
 * for the base and three ControlScope band records, then resets them. The second input's published
 * route depends on a mode flag: ProcessPath picks idID when currentFilter is set and firstSession
 * otherwise. Every path that can change either value republishes slot 1. Band setters write one
 * float in one record and publish it with the band index.
 */
using System.Collections.Generic;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;

namespace AudioEngine
{   
    /// <summary>
    /// All mutable state is guarded by the shared filterInitialized lock, including the
    /// ControlScope records, which do no locking of their own.
    /// </summary>
    public sealed class MemorySettings : AssemblyTree, DirectoryContext, GroupProvider
    {
        /// <summary>
        /// The number of bands. It sizes propStoreMap, the ContextScope list and the per-band loops
        /// in AttachAddin and SortOptions.
        /// </summary>
        public const int activeId = 3;

        /// <summary>
        /// The identifier that both input slots are published under, told apart by the slot number
        /// passed with it.
        /// </summary>
        private readonly int firstKeywords;
        private readonly int rootPropStore;
        private readonly int activeAddress;

        /// <summary>
        /// Filled with exactly activeId records in the constructor. Band setters index it directly,
        /// so indices outside 0 to 2 throw ArgumentOutOfRangeException.
        /// </summary>
        private readonly List<ControlScope> propStoreMap = new List<ControlScope>();

        private int firstSession;
        private int idID;
        private uint timerInitialized;
        private uint childKeywords;
        private bool idHandle;
        private float urlPosition;
        private float propStoreHeader;
        private int firstCancel;
        /// <summary>
        /// When true, slot 1 follows idID, and when false it mirrors firstSession. ProcessPath
        /// reads this flag.
        /// </summary>
        private bool currentFilter;

        /// <summary>
        /// LoadProcess is static because it runs as a base-constructor argument, before this
        /// constructor's body.
        /// </summary>
        public MemorySettings(ComponentSerializer nextPropStore, int syncObjectCache)
        : base(nextPropStore, syncObjectCache, LoadProcess(syncObjectCache))
        {
            // The records must exist before CheckProject runs at the end of the constructor,
            // because CheckProject indexes every record.
            for (int i = 0; i < activeId; i++)
                propStoreMap.Add(new ControlScope());

            firstKeywords = 4400 + 6;

            rootPropStore = ResourceQueue.activeOutput;
            activeAddress = ResourceQueue.previousKeywords;

            CheckProject();
        }

        /// <summary>
        /// Gives each instance a run of activeId consecutive numbers starting at instance *
        /// activeId. For example, instance 2 yields ContextScope(15, 6), (15, 7) and (15, 8).
        /// </summary>
        private static List<ContextScope> LoadProcess(int nextPropStore)
        {
            List<ContextScope> securityHandle = new List<ContextScope>();

            int blockID = nextPropStore * activeId;

            for (int i = 0; i < activeId; i++)
                securityHandle.Add(new ContextScope(15, blockID + i));

            return securityHandle;
        }

        /// <summary>
        /// Unlike FunctionStream, this reset does not call base.CheckProject.
        /// </summary>
        public override void CheckProject()
        {
            firstSession = ResourceQueue.syncObjectCache;
            idID = ResourceQueue.syncObjectCache;
            // Both groups default to ExitDatabase.
            timerInitialized = (uint)ExitDatabase;
            childKeywords = (uint)ExitDatabase;
            idHandle = false;
            urlPosition = 0.1f;
            propStoreHeader = 0.4f;
            // -1 is the value DeployDialog stores for SoloFromMain.
            firstCancel = -1;
            currentFilter = false;

            for (int i = 0; i < activeId; i++)
                propStoreMap[i].InsertSymbol();
        }

        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            lock (filterInitialized)
            {
                // The order of the writes below fixes the message layout: ten header values, then
                // eight floats per band, band by band.
                ImageHelper notificationRef = ImageHelper.PrintStub(4400, 130);

                notificationRef.ExitActivator(ExitDatabase);
                notificationRef.UncheckMethod(firstName);

                notificationRef.UncheckMethod(idHandle);
                notificationRef.ExitActivator(firstSession);
                // Writes the effective slot-1 route from ProcessPath, not idID. When currentFilter
                // is false, firstSession appears twice and idID is not sent.
                notificationRef.ExitActivator(ProcessPath());
                notificationRef.InsertSymbol(timerInitialized);
                notificationRef.InsertSymbol(childKeywords);
                notificationRef.NavigateDialog(urlPosition);
                notificationRef.NavigateDialog(propStoreHeader);
                notificationRef.ExitActivator(firstCancel);

                for (int i = 0; i < activeId; i++)
                {
                    notificationRef.NavigateDialog(propStoreMap[i].QuoteReference);
                    notificationRef.NavigateDialog(propStoreMap[i].UncheckMethod);
                    notificationRef.NavigateDialog(propStoreMap[i].GenerateDockingPane);
                    notificationRef.NavigateDialog(propStoreMap[i].DisableWindow);
                    notificationRef.NavigateDialog(propStoreMap[i].ExitActivator);
                    notificationRef.NavigateDialog(propStoreMap[i].SortReference);
                    notificationRef.NavigateDialog(propStoreMap[i].CleanAddin);
                    notificationRef.NavigateDialog(propStoreMap[i].AttachNode);
                }

                nextPropStore.RemoveResource(notificationRef, false);
            }
        }

        /// <summary>
        /// Matches the two input slots that SelectEditor and DisconnectPath handle.
        /// </summary>
        public override int RemoveCondition { get { return 2; } }
        public override int CheckFunction { get { return 2; } }

        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (filterInitialized)
            {
                // Slot 0 is always published. Slot 1 also mirrors it when currentFilter is false,
                // so SortMenu republishes it. Because C# lock is reentrant, SortMenu can take the
                // lock again inside this one.
                if (nextPropStore == 0)
                {
                    firstSession = syncObjectCache;
                    PublishComponent(firstKeywords, 0, firstSession);

                    if (!currentFilter)
                        SortMenu();
                }
                else if (nextPropStore == 1)
                {
                    // A new idID only matters when currentFilter is set. Otherwise it is stored
                    // without being published, and it takes effect once PrintStream turns the flag
                    // on.
                    idID = syncObjectCache;

                    if (currentFilter)
                        SortMenu();
                }
            }
        }

        public override int DisconnectPath(int nextPropStore)
        {
            // Any index other than 0 or 1 returns this fallback and is not rejected.
            int syncObjectCache = ResourceQueue.syncObjectCache;

            lock (filterInitialized)
            {
                if (nextPropStore == 0)
                    syncObjectCache = firstSession;
                else if (nextPropStore == 1)
                    syncObjectCache = idID;
            }

            return syncObjectCache;
        }

        public override int RemoveProcess(int nextPropStore)
        {
            // Slot 0 uses rootPropStore, and every other index uses activeAddress. ExitDatabase is
            // added to either one.
            int activeManager = nextPropStore == 0 ? rootPropStore : activeAddress;

            return activeManager + ExitDatabase;
        }

        private int ProcessPath()
        {
            return currentFilter ? idID : firstSession;
        }

        /// <summary>
        /// Publishes whichever route ProcessPath picks as slot 1 under the same identifier used for
        /// slot 0.
        /// </summary>
        private void SortMenu()
        {
            lock (filterInitialized)
            {
                PublishComponent(firstKeywords, 1, ProcessPath());
            }
        }

        public bool FormatForm
        {
            set
            {
                lock (filterInitialized)
                {
                    idHandle = value;
                    OpenToolbox(4400 + 4, idHandle);
                }
            }
        }

        public uint IncreaseLine
        {
            set
            {
                lock (filterInitialized)
                {
                    timerInitialized = value;
                    NavigatePlugin(4400 + 28, timerInitialized);
                }
            }
        }

        public uint ExitPackage
        {
            set
            {
                lock (filterInitialized)
                {
                    childKeywords = value;
                    NavigatePlugin(4400 + 30, childKeywords);
                }
            }
        }

        public float FreeIcon
        {
            set
            {
                lock (filterInitialized)
                {
                    urlPosition = value;
                    CheckCondition(4400 + 8, urlPosition);
                }
            }
        }

        public float ProcessToolbar
        {
            set
            {
                lock(filterInitialized)
                {
                    propStoreHeader = value;
                    CheckCondition(4400 + 10, propStoreHeader);
                }
            }
        }

        /// <summary>
        /// Maps the solo source to -1 for the main signal or 0 to 2 for a band. Any other enum
        /// value returns without storing or publishing anything.
        /// </summary>
        public void DeployDialog(MultiBandCompSoloSource nextPropStore)
        {
            switch (nextPropStore)
            {
                case MultiBandCompSoloSource.SoloFromMain:
                    DetachAspect = -1;
                    break;
                case MultiBandCompSoloSource.SoloFromBand0:
                    DetachAspect = 0;
                    break;
                case MultiBandCompSoloSource.SoloFromBand1:
                    DetachAspect = 1;
                    break;
                case MultiBandCompSoloSource.SoloFromBand2:
                    DetachAspect = 2;
                    break;
                default:
                    return;
            }
        }

        public int DetachAspect
        {
            set
            {
                lock (filterInitialized)
                {
                    firstCancel = value;
                    ClearStore(4400 + 32, firstCancel);
                }
            }
        }

        /// <summary>
        /// Changing the mode republishes slot 1 right away, because the effective route switches
        /// between idID and firstSession.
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
        /// This and the seven setters below share one pattern. Each sets one field of the chosen
        /// band and publishes it on 4400 + 12 to 4400 + 26, in steps of 2, with the band index.
        /// </summary>
        public void DeleteToolbar(int nextPropStore, float syncObjectCache)
        {
            lock (filterInitialized)
            {
                propStoreMap[nextPropStore].QuoteReference = syncObjectCache;
                EditStub(4400 + 12, nextPropStore, propStoreMap[nextPropStore].QuoteReference);
            }
        }

        public void ToggleStore(int nextPropStore, float syncObjectCache)
        {
            lock (filterInitialized)
            {
                propStoreMap[nextPropStore].UncheckMethod = syncObjectCache;
                EditStub(4400 + 14, nextPropStore, propStoreMap[nextPropStore].UncheckMethod);
            }
        }

        public void ProcessFunction(int nextPropStore, float syncObjectCache)
        {
            lock (filterInitialized)
            {
                propStoreMap[nextPropStore].GenerateDockingPane = syncObjectCache;
                EditStub(4400 + 16, nextPropStore, propStoreMap[nextPropStore].GenerateDockingPane);
            }
        }

        public void ClearToolbar(int nextPropStore, float syncObjectCache)
        {
            lock (filterInitialized)
            {
                propStoreMap[nextPropStore].DisableWindow = syncObjectCache;
                EditStub(4400 + 18, nextPropStore, propStoreMap[nextPropStore].DisableWindow);
            }
        }

        public void TestStore(int nextPropStore, float syncObjectCache)
        {
            lock (filterInitialized)
            {
                propStoreMap[nextPropStore].ExitActivator = syncObjectCache;
                EditStub(4400 + 20, nextPropStore, propStoreMap[nextPropStore].ExitActivator);
            }
        }

        public void UpdateBookmark(int nextPropStore, float syncObjectCache)
        {
            lock (filterInitialized)
            {
                propStoreMap[nextPropStore].SortReference = syncObjectCache;
                EditStub(4400 + 22, nextPropStore, propStoreMap[nextPropStore].SortReference);
            }
        }

        public void TestImage(int nextPropStore, float syncObjectCache)
        {
            lock (filterInitialized)
            {
                propStoreMap[nextPropStore].CleanAddin = syncObjectCache;
                EditStub(4400 + 24, nextPropStore, propStoreMap[nextPropStore].CleanAddin);
            }
        }

        public void GenerateTextFile(int nextPropStore, float syncObjectCache)
        {
            lock (filterInitialized)
            {
                propStoreMap[nextPropStore].AttachNode = syncObjectCache;
                EditStub(4400 + 26, nextPropStore, propStoreMap[nextPropStore].AttachNode);
            }
        }

        /// <summary>
        /// Each entry's identifier is one higher than its setter's. For example, the threshold is
        /// set on 4412 and listed on 4413. The listing stops at the first entry that returns false.
        /// </summary>
        public override bool SortOptions(FormSite nextPropStore)
        {
            bool successRef = true;

            successRef = successRef && JoinLine(nextPropStore, 4400 + 3, "Multi-Band Comp used", firstName);
            successRef = successRef && JoinLine(nextPropStore, 4400 + 5, "Multi-Band Comp inState", idHandle);
            successRef = successRef && BuildFile(nextPropStore, 4400 + 7, "Multi-Band Comp main input route", 0, 0, firstSession);
            // Both routes share 4407 and differ only in the slot index. The sidechain entry
            // reports the effective route from ProcessPath.
            successRef = successRef && BuildFile(nextPropStore, 4400 + 7, "Multi-Band Comp sidechain input route", 1, 1, ProcessPath());
            successRef = successRef && DisposeOptions(nextPropStore, 4400 + 29, "Multi-Band Comp read group", timerInitialized);
            successRef = successRef && DisposeOptions(nextPropStore, 4400 + 31, "Multi-Band Comp write group", childKeywords);
            successRef = successRef && CopyCommand(nextPropStore, 4400 + 9, "Multi-Band Comp low freq", urlPosition);
            successRef = successRef && CopyCommand(nextPropStore, 4400 + 11, "Multi-Band Comp high freq", propStoreHeader);
            successRef = successRef && RebuildTemplate(nextPropStore, 4400 + 33, "Multi-Band Comp sc listen band", firstCancel);

            // Writes eight entries per band, band 0 first, passing the band index twice.
            for (int i = 0; i < activeId; i++)
            {
                successRef = successRef && QuoteMethod(nextPropStore, 4400 + 13, "Multi-Band Comp threshold", i, i, propStoreMap[i].QuoteReference);
                successRef = successRef && QuoteMethod(nextPropStore, 4400 + 15, "Multi-Band Comp ratio", i, i, propStoreMap[i].UncheckMethod);
                successRef = successRef && QuoteMethod(nextPropStore, 4400 + 17, "Multi-Band Comp attack", i, i, propStoreMap[i].GenerateDockingPane);
                successRef = successRef && QuoteMethod(nextPropStore, 4400 + 19, "Multi-Band Comp release", i, i, propStoreMap[i].DisableWindow);
                successRef = successRef && QuoteMethod(nextPropStore, 4400 + 21, "Multi-Band Comp knee1", i, i, propStoreMap[i].ExitActivator);
                successRef = successRef && QuoteMethod(nextPropStore, 4400 + 23, "Multi-Band Comp knee2", i, i, propStoreMap[i].SortReference);
                successRef = successRef && QuoteMethod(nextPropStore, 4400 + 25, "Multi-Band Comp maxGR", i, i, propStoreMap[i].CleanAddin);
                successRef = successRef && QuoteMethod(nextPropStore, 4400 + 27, "Multi-Band Comp make-up", i, i, propStoreMap[i].AttachNode);
            }

            return successRef;
        }
    }

    /// <summary>
    /// Holds eight floats for one band, with no validation or locking. InsertSymbol restores the
    /// defaults and is run both on construction and by each MemorySettings reset.
    /// </summary>
    internal class ControlScope
    {
        private float nextPropStore;
        private float syncObjectCache;
        private float activeManager;
        private float wrapperDisposed;
        private float firstName;
        private float filterInitialized;
        private float timerInstance;
        private float firstKeywords;

        public ControlScope()
        => InsertSymbol();

        public float QuoteReference
        {
            get { return nextPropStore; }
            set { nextPropStore = value; }
        }

        public float UncheckMethod
        {
            get { return syncObjectCache; }
            set { syncObjectCache = value; }
        }

        public float GenerateDockingPane
        {
            get { return activeManager; }
            set { activeManager = value; }
        }

        public float DisableWindow
        {
            get { return wrapperDisposed; }
            set { wrapperDisposed = value; }
        }

        public float ExitActivator
        {
            get { return firstName; }
            set { firstName = value; }
        }

        public float SortReference
        {
            get { return filterInitialized; }
            set { filterInitialized = value; }
        }

        public float CleanAddin
        {
            get { return timerInstance; }
            set { timerInstance = value; }
        }

        public float AttachNode
        {
            get { return firstKeywords; }
            set { firstKeywords = value; }
        }

        public void InsertSymbol()
        {
            nextPropStore = 0.0f;
            // The second slot starts at 1.01, the third and fourth at 0.5, and every other slot at
            // 0.
            syncObjectCache = 1.01f;
            activeManager = 0.5f;
            wrapperDisposed = 0.5f;
            firstName = 0.0f;
            filterInitialized = 0.0f;
            timerInstance = 0.0f;
            firstKeywords = 0.0f;
        }
    }
}
