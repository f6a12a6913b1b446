/*
 * Keeps three input routes and three gains for an adder plugin, indexed 0, 1 and 2. Routes change
 * through SelectEditor, which the InsertSolution and ViewLine setters call for indexes 1 and 2.
 * Gains change through three double setters. Both kinds store under the filterInitialized lock and
 * then report with codes 1002 and 1004 plus the index. AttachAddin writes all three route-gain
 * pairs into snapshot 1000, and SortOptions reports them with codes 1003 and 1005.
 */
using Utilities;
using ServiceLocator;
using Logging;
using MessageInterface;

using DirectoryContext = Utilities.DirectoryContext;
using ClientOptions = Utilities.ClientOptions;

namespace AudioEngine
{
    /// <summary>
    /// An adder plugin can return the sum of two audio streams.
    /// </summary>
    public class RegistryTree : MemoryEventArgs
    {
        /// <summary>
        /// Route for index 0; queryMap and nameID hold indexes 1 and 2.
        /// </summary>
        private int timerInstance;
        private int queryMap;
        private int nameID;
        /// <summary>
        /// Gain for index 0, with firstLock and wrapperCount for 1 and 2. Each is kept as a double,
        /// but every snapshot, notification and SortOptions call casts it to float.
        /// </summary>
        private double userDataInitialized;
        private double firstLock;
        private double wrapperCount;

        public RegistryTree
        (
            ComponentSerializer nextPropStore,
            int syncObjectCache
        ) : base(nextPropStore, syncObjectCache)
        {
            this.CheckProject();
        }
        /// <summary>
        /// Run from the constructor: sets the routes to ResourceQueue.syncObjectCache and the gains
        /// to 0, without the lock and without notifications.
        /// </summary>
        public override void CheckProject()
        {
            this.timerInstance = ResourceQueue.syncObjectCache;
            this.queryMap = ResourceQueue.syncObjectCache;
            this.nameID = ResourceQueue.syncObjectCache;
            this.userDataInitialized = 0;
            this.firstLock = 0;
            this.wrapperCount = 0;
        }

        /// <summary>
        /// CheckFunction reports 1, while RemoveCondition reports 3, matching the three route
        /// indexes that SelectEditor and DisconnectPath accept.
        /// </summary>
        public override int CheckFunction
        {
            get
            {
                return 1;
            }
        }

        public override int RemoveCondition
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// The result depends only on ResourceQueue.queryInstance and wrapperDisposed, so every
        /// index gives the same value.
        /// </summary>
        public override int RemoveProcess(int nextPropStore)
        {
            return ResourceQueue.queryInstance + this.wrapperDisposed;
        }

        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            lock (this.filterInitialized)
            {
                /* Write the Snapshot ID. */
                ImageHelper e = ImageHelper.PrintStub(1000, 128);
                e.ExitActivator(this.ExitDatabase);

                // After ExitDatabase, the snapshot holds three entries of index, route and float
                // gain, in index order; reading it back means reading these three groups in turn.
                e.ExitActivator(0);
                e.ExitActivator(this.timerInstance);
                e.NavigateDialog((float)this.userDataInitialized);

                e.ExitActivator(1);
                e.ExitActivator(this.queryMap);
                e.NavigateDialog((float)this.firstLock);

                e.ExitActivator(2);
                e.ExitActivator(this.nameID);
                e.NavigateDialog((float)this.wrapperCount);

                /* Package the Snapshot for sending. */
                nextPropStore.RemoveResource(e, false);
            }
        }

        /// <summary>
        /// An index outside 0 to 2 falls through every branch: nothing is stored, nothing is sent
        /// and no error is raised.
        /// </summary>
        public override void SelectEditor(int nextPropStore, int syncObjectCache)
        {
            lock (this.filterInitialized)
            {
                if (nextPropStore == 0)
                {
                    this.timerInstance = syncObjectCache;
                    this.PublishComponent(1002, 0, this.timerInstance);
                }
                else if (nextPropStore == 1)
                {
                    this.queryMap = syncObjectCache;
                    this.PublishComponent(1002, 1, this.queryMap);
                }
                else if (nextPropStore == 2)
                {
                    this.nameID = syncObjectCache;
                    this.PublishComponent(1002, 2, this.nameID);
                }
            }
        }

        /// <summary>
        /// Starts from ResourceQueue.syncObjectCache, the same default CheckProject uses, so an
        /// unknown index returns that value.
        /// </summary>
        public override int DisconnectPath(int nextPropStore)
        {
            int syncObjectCache = ResourceQueue.syncObjectCache;

            lock (this.filterInitialized)
            {
                if (nextPropStore == 0)
                {
                    syncObjectCache = this.timerInstance;
                }
                else if (nextPropStore == 1)
                {
                    syncObjectCache = this.queryMap;
                }
                else if (nextPropStore == 2)
                {
                    syncObjectCache = this.nameID;
                }
            }

            return syncObjectCache;
        }
        /// <summary>
        /// Route for index 1. No property sets index 0, which is set only through SelectEditor(0,
        /// value); the lock is taken inside SelectEditor.
        /// </summary>
        public int InsertSolution
        {
            set
            {
                this.SelectEditor(1, value);
            }
        }
        public int ViewLine
        {
            set
            {
                this.SelectEditor(2, value);
            }
        }
        /// <summary>
        /// Gain for index 0. The cast happens after storing, so the field keeps double precision
        /// while the code 1004 notification carries the float.
        /// </summary>
        public double IncreaseTeltanex
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.userDataInitialized = value;

                    this.EditStub(1004, 0,
                                                (float)this.userDataInitialized);
                }
            }
        }
        public double DetachTreeNode
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.firstLock = value;

                    this.EditStub(1004, 1,
                                                (float)this.firstLock);
                }
            }
        }
        public double SortFunction
        {
            set
            {
                lock (this.filterInitialized)
                {
                    this.wrapperCount = value;

                    this.EditStub(1004, 2,
                                                (float)this.wrapperCount);
                }
            }
        }
        public override bool SortOptions(FormSite nextPropStore)
        {
            bool e = true;

            // All three routes share code 1003 and all three gains share 1005; the repeated index
            // argument tells them apart. The chain stops at the first false.
            e = e && this.BuildFile(nextPropStore, 1003, "adder input route", 0, 0, this.timerInstance);
            e = e && this.BuildFile(nextPropStore, 1003, "adder input route B", 1, 1, this.queryMap);
            e = e && this.BuildFile(nextPropStore, 1003, "adder input route C", 2, 2, this.nameID);

            e = e && this.QuoteMethod(nextPropStore, 1005, "adder gain", 0, 0, (float)this.userDataInitialized);
            e = e && this.QuoteMethod(nextPropStore, 1005, "adder gain B", 1, 1, (float)this.firstLock);

            e = e && this.QuoteMethod(nextPropStore, 1005, "adder gain C", 2, 2, (float)this.wrapperCount);

            return e;
        }
    }
}
