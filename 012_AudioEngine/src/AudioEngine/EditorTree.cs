/*
 * Keeps the settings of a 16-channel auto gain plugin. Each channel has an input route, an
 * in-state flag, a mute flag and a pre gain; the plugin as a whole has an in-state flag, a sample
 * rate, a post gain and a used-channel count. The static LoadProcess builds the channel scopes
 * passed to the base constructor. The constructor then allocates the four arrays and has
 * CheckProject fill them. Indexed setters take a channel from 0 to 15, store under the
 * filterInitialized lock and report with codes from 4204 to 4218. AttachAddin packs the state into
 * snapshot 4200; SortOptions reports it field by field.
 */
using System.Collections.Generic;

using IocpService;
using Logging;
using MessageInterface;
using ServiceLocator;
using Utilities;

using DirectoryContext = Utilities.DirectoryContext;
using ClientOptions = Utilities.ClientOptions;

namespace AudioEngine
{
    /// <summary>
    /// An Auto Gain plug in receiving audio from multiple channels and applying
    /// configurable gain arithmetic to each.
    /// </summary>
    public class EditorTree : AssemblyTree, DirectoryContext, ClientOptions
    {
        /// <summary>
        /// Default for nextTimer, the value SortOptions labels sample rate.
        /// </summary>
        public const double idSet = 99999.0;
        /// <summary>
        /// The channel count. It sizes all four arrays and the scope list, gives the
        /// RemoveCondition and CheckFunction results, and is fontHandle's default. Changing it also
        /// changes the snapshot size computed in AttachAddin.
        /// </summary>
        public const int cancelLength = 16;

        /// <summary>
        /// Message code that SelectEditor uses to report a channel's input route.
        /// </summary>
        private readonly int firstKeywords;
        /// <summary>
        /// Base offset for RemoveProcess, taken from ResourceQueue.rootTimer in the constructor.
        /// </summary>
        private readonly int outputLength;
        
        private int fontHandle;
        private bool idHandle;
        private double nextTimer;
        private int[] timerInstance;
        private bool[] previousValues;
        private bool[] activeUrl;
        private float[] wrapperHeader;
        private float containerAvailable;

        /// <summary>
        /// The base constructor runs first, so its scope list has to come from a static method. The
        /// arrays are allocated before CheckProject because CheckProject loops over their lengths
        /// and would throw on a null array.
        /// </summary>
        public EditorTree
        (
            ComponentSerializer nextPropStore,
            int syncObjectCache
        ) : base(nextPropStore, syncObjectCache, LoadProcess(syncObjectCache))
        {
            this.firstKeywords = 4208;
            this.outputLength = ResourceQueue.rootTimer;

            this.timerInstance = new int[EditorTree.cancelLength];
            this.previousValues = new bool[EditorTree.cancelLength];
            this.activeUrl = new bool[EditorTree.cancelLength];
            this.wrapperHeader = new float[EditorTree.cancelLength];

            this.CheckProject();
        }

        /// <summary>
        /// Gives each of the 16 channels a ContextScope with 14 and a number from a block of 16
        /// owned by this instance. With syncObjectCache 2, n is 32 and the scopes get 32 to 47, so
        /// instances with neighbouring values never share a number.
        /// </summary>
        private static List<ContextScope> LoadProcess(int nextPropStore)
        {
            List<ContextScope> e = new List<ContextScope>();

            int n = nextPropStore * EditorTree.cancelLength;
            
            for (int o = 0; o < EditorTree.cancelLength; o++)
            {
                e.Add(new ContextScope(14, n + o));
            }

            return e;
        }

        /// <summary>
        /// Resets without sending anything: the used-channel count goes back to 16, the global and
        /// per-channel flags to false, every route to ResourceQueue.syncObjectCache, and every gain
        /// to 0.0.
        /// </summary>
        public override void CheckProject()
        {
            this.fontHandle = EditorTree.cancelLength;
            this.idHandle = false;
            this.nextTimer = EditorTree.idSet;

            for (int i = 0; i < this.timerInstance.Length; i++)
            {
                this.timerInstance[i] = ResourceQueue.syncObjectCache;
            }

            for (int i = 0; i < this.previousValues.Length; i++)
            {
                this.previousValues[i] = false;
            }

            for (int i = 0; i < this.activeUrl.Length; i++)
            {
                this.activeUrl[i] = false;
            }

            for (int i = 0; i < this.wrapperHeader.Length; i++)
            {
                this.wrapperHeader[i] = 0.0F;
            }

            this.containerAvailable = 0.0f;
        }

        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            lock (this.filterInitialized)
            {
                /* Write the Snapshot ID. */
                ImageHelper e = ImageHelper.PrintStub(4200, 14 + (this.timerInstance.Length * 4) + this.previousValues.Length + this.activeUrl.Length + (this.wrapperHeader.Length * 4) + 8);
                // A reader must follow this order: ExitDatabase, firstName, the in-state flag and
                // the sample rate; then 16 routes, 16 in-state flags, 16 mute flags and 16 pre
                // gains; then post gain, with the used-channel count last. This differs from the
                // SortOptions order, so a change to one does not carry over to the other.
                e.ExitActivator(this.ExitDatabase);
                e.UncheckMethod(this.firstName);
                e.UncheckMethod(this.idHandle);
                e.UpdateDisk(this.nextTimer);
                for (int n = 0; n < this.timerInstance.Length; n++)
                {
                    e.ExitActivator(this.timerInstance[n]);
                }
                for (int n = 0; n < this.previousValues.Length; n++)
                {
                    e.UncheckMethod(this.previousValues[n]);
                }
                for (int n = 0; n < this.activeUrl.Length; n++)
                {
                    e.UncheckMethod(this.activeUrl[n]);
                }
                for (int n = 0; n < this.wrapperHeader.Length; n++)
                {
                    e.NavigateDialog(this.wrapperHeader[n]);
                }
                e.NavigateDialog(this.containerAvailable);
                e.ExitActivator(this.fontHandle);

                /* Package the Snapshot for sending. */
                nextPropStore.RemoveResource(e, false);
            }
        }

        /// <summary>
        /// Both counts equal the channel total, and RemoveProcess multiplies by CheckFunction to
        /// give each instance its own block of 16.
        /// </summary>
        public override int RemoveCondition
        {
            get
            {
                return EditorTree.cancelLength;
            }
        }

        public override int CheckFunction
        {
            get
            {
                return EditorTree.cancelLength;
            }
        }

        /// <summary>
        /// nextPropStore is the channel, 0 to 15; any other value throws IndexOutOfRangeException
        /// before anything is stored or sent. The value sent is read back from the array, so it is
        /// the one just stored.
        /// </summary>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (this.filterInitialized)
            {
                this.timerInstance[nextPropStore] = syncObjectCache;
                
                this.PublishComponent(this.firstKeywords, nextPropStore, this.timerInstance[nextPropStore]);
            }
        }

        /// <summary>
        /// Reads the channel's route inside the lock and returns it after the lock is released; the
        /// same 0 to 15 range as SelectEditor applies.
        /// </summary>
        public override int DisconnectPath(int nextPropStore)
        {
            int n;

            lock (this.filterInitialized)
            {
                n = this.timerInstance[nextPropStore];
            }

            return n;
        }

        /// <summary>
        /// Worked case: with ExitDatabase 3 and channel 5 the result is ResourceQueue.rootTimer +
        /// 16 * 3 + 5, that is rootTimer + 53, so consecutive ExitDatabase values give adjacent
        /// blocks of 16.
        /// </summary>
        public override int RemoveProcess(int nextPropStore)
        {
            return this.outputLength + (this.CheckFunction * this.ExitDatabase) + nextPropStore;
        }

        /// <summary>
        /// Global in-state flag, code 4206.
        /// </summary>
        public bool FormatForm
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.idHandle = value;
                    this.OpenToolbox(4206, this.idHandle);
                }
            }
        }

        /// <summary>
        /// Reachable only through a ClientOptions reference; stores the sample rate and sends it
        /// with code 4214.
        /// </summary>
        double ClientOptions.UpdateMethod
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.nextTimer = value;
                    this.ClearNetwork(4214, this.nextTimer);
                }
            }
        }

        /// <summary>
        /// Used-channel count, code 4204. The value is stored and sent as given, while the arrays
        /// stay at 16 entries.
        /// </summary>
        public int EditWindow
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.fontHandle = value;                    
                    this.ClearStore(4204, this.fontHandle);
                }
            }
        }

        /// <summary>
        /// Per-channel in-state flag, code 4210, sent with the channel index so the receiver knows
        /// which entry changed.
        /// </summary>
        public void GenerateAspect(int nextPropStore, bool syncObjectCache)
        {
            lock (this.filterInitialized)
            {
                this.previousValues[nextPropStore] = syncObjectCache;
                
                this.OrderBuilder(4210, nextPropStore,
                                                this.previousValues[nextPropStore]);
            }
        }

        /// <summary>
        /// Per-channel mute flag; it shares OrderBuilder with GenerateAspect and differs from it
        /// only by code 4212.
        /// </summary>
        public void DisableAddin(int nextPropStore, bool syncObjectCache)
        {
            lock (this.filterInitialized)
            {
                this.activeUrl[nextPropStore] = syncObjectCache;

                this.OrderBuilder(4212, nextPropStore,
                                                this.activeUrl[nextPropStore]);
            }
        }

        /// <summary>
        /// Per-channel pre gain, code 4216; as in the other indexed setters, an index outside 0 to
        /// 15 throws before any state changes.
        /// </summary>
        public void FindResource(int nextPropStore, float syncObjectCache)
        {
            lock (this.filterInitialized)
            {
                this.wrapperHeader[nextPropStore] = syncObjectCache;
                
                this.EditStub(4216, nextPropStore,
                                        this.wrapperHeader[nextPropStore]);
            }
        }

        /// <summary>
        /// Post gain, code 4218.
        /// </summary>
        public float LoadServer
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.containerAvailable = value;

                    this.CheckCondition(4218,
                        this.containerAvailable);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first false and returns false, skipping the rest.
        /// Per-channel entries pass the index twice and share one code per kind, so all 16 route
        /// entries go out under 4209 and differ only by index.
        /// </summary>
        public override bool SortOptions(FormSite nextPropStore)
        {
            bool e = true;

            e = e && this.JoinLine(nextPropStore, 4203, "Auto Gain used", this.firstName);
            e = e && this.RebuildTemplate(nextPropStore, 4205, "Auto Gain numUsedChans", this.fontHandle);
            e = e && this.JoinLine(nextPropStore, 4207, "Auto Gain inState", this.idHandle);
            e = e && this.JoinXmlFile(nextPropStore, 4215, "Auto Gain sample rate", this.nextTimer);

            for (int n = 0; n < this.timerInstance.Length; n++)
            {
                e = e && this.BuildFile(nextPropStore, 4209, "Auto Gain input route", n, n, this.timerInstance[n]);
            }
            for (int n = 0; n < this.previousValues.Length; n++)
            {
                e = e && this.BuildXmlFile(nextPropStore, 4211, "Auto Gain channel inState", n, n, this.previousValues[n]);
            }
            for (int n = 0; n < this.activeUrl.Length; n++)
            {
                e = e && this.BuildXmlFile(nextPropStore, 4213, "Auto Gain channel mute", n, n, this.activeUrl[n]);
            }
            for (int n = 0; n < this.wrapperHeader.Length; n++)
            {
                e = e && this.QuoteMethod(nextPropStore, 4217, "Auto Gain pre gain", n, n, this.wrapperHeader[n]);
            }

            e = e && this.CopyCommand(nextPropStore, 4219, "Auto Gain post gain", this.containerAvailable);

            return e;
        }
    }
}
