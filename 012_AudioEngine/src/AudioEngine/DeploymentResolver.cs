/*
 * Holds the settings of a single-input analyser block: input route, in-state, a float offset and
 * an integer speed, each applied through a base-class call. Every address is an offset from
 * firstKeywords (3706). Setters use even addresses (the route at 3706, in-state 3704, offset 3708,
 * speed 3710), and SortOptions uses the odd neighbours (3703, 3707, 3705, 3709, 3711). AttachAddin
 * writes the record under 3700.
 */
namespace AudioEngine
{
    /// <summary>
    ///     Analyser transformation of a single signal.
    /// </summary>
    public sealed class DeploymentResolver : ServerService, DirectoryContext
    {
        #region Constants
        /// <summary>
        /// The constructor passes 320 to TextFileSite as a literal, so changing this constant does
        /// not change what the base receives.
        /// </summary>
        public const int handlerInstance = 320;
        readonly int firstKeywords, outputLength;
        #endregion

        #region Constructors
        public DeploymentResolver(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, new TextFileSite(11, syncObjectCache, 320))
        { firstKeywords = 3706; outputLength = ResourceQueue.variableDisposed; CheckProject(); }
        #endregion

        #region Initialisation
        int timerInstance;
        bool idHandle;
        float propStoreCount;
        int activeData;
        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;
            idHandle = false;
            propStoreCount = 1;
            activeData = 0;
        }
        #endregion

        #region Save
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            lock (filterInitialized)
            {
                // Record identifier 3700, six below the base address.
                int fileEntry = firstKeywords - 6;
                ImageHelper setfun = ImageHelper.PrintStub(fileEntry, 128);
                // Field order: ExitDatabase, firstName, in-state, route, offset, speed; a reader
                // must follow the same order.
                setfun.ExitActivator(ExitDatabase);
                setfun.UncheckMethod(firstName);
                setfun.UncheckMethod(idHandle);
                setfun.ExitActivator(timerInstance);
                setfun.NavigateDialog(propStoreCount);
                setfun.ExitActivator(activeData);

                nextPropStore.RemoveResource(setfun, false);
            }
        }
        #endregion

        #region Access
        public override int RemoveCondition { get { return 1; } }
        public override int CheckFunction { get { return 1; } }
        /// <summary>
        /// The index is ignored: any data item sets the single input route.
        /// </summary>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (filterInitialized)
            {
                timerInstance = syncObjectCache;
                ClearStore(firstKeywords, timerInstance);
            }
        }
        /// <summary>
        /// Also ignores the index and returns the one stored route.
        /// </summary>
        public override int DisconnectPath(int nextPropStore)
        {
            int value;
            lock (filterInitialized) { value = timerInstance; }
            return value;
        }
        /// <summary>
        /// Every index maps to the same address.
        /// </summary>
        public override int RemoveProcess(int nextPropStore) { return outputLength + ExitDatabase; }
        #endregion

        #region Load
        public bool FormatForm
        {
            set
            {
                lock (filterInitialized)
                {
                    idHandle = value;
                    OpenToolbox(firstKeywords - 2, idHandle);
                }
            }
        }
        public float DeployPage
        {
            set
            {
                lock (filterInitialized)
                {
                    propStoreCount = value;
                    CheckCondition(firstKeywords + 2, propStoreCount);
                }
            }
        }
        public int FormatImage
        {
            set
            {
                lock (filterInitialized)
                {
                    activeData = value;
                    ClearStore(firstKeywords + 4, activeData);
                }
            }
        }
        public override bool SortOptions(FormSite nextPropStore)
        {
            // Each && skips the remaining entries once one helper returns false.
            bool success = JoinLine(nextPropStore, firstKeywords - 3, "FFT Analyser used", firstName);
            success = success && RebuildTemplate(nextPropStore, firstKeywords + 1, "FFT Analyser input route", timerInstance);
            success = success && JoinLine(nextPropStore, firstKeywords - 1, "FFT Analyser inState", idHandle);
            success = success && CopyCommand(nextPropStore, firstKeywords + 3, "FFT Offset", propStoreCount);
            return success && RebuildTemplate(nextPropStore, firstKeywords + 5, "FFT Speed", activeData);
        }
        #endregion
    }
}
