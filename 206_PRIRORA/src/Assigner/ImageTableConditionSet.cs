namespace PRIRORA.Assigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Server-instance-specific function table for the client.
    /// </summary>
    internal class ImageTableConditionSet
    {
        #region Constants

        /// <summary>
        /// The lease time for remote function references.
        /// </summary>
        private const int wrapperLength = 1;

        /// <summary>
        /// Time to wait for proxy functions to reconnect.
        /// </summary>
        private const int wrapperAvailable = 30000;

        /// <summary>
        /// When not expiring, this is the number of ticks between expiry checks.
        /// </summary>
        private const int nextHandler = 10000;

        /// <summary>
        /// Time to wait before the first expiry check.
        /// </summary>
        private const int nextMessage = 60000;

        /// <summary>
        /// Time a function must wait in the expiry lists before it is moved on.
        /// </summary>
        private const int activeOutput = 10000;
        #endregion

        #region Member Variables
        /// <summary>
        /// The parent AssignerClient
        /// </summary>
        private readonly AssignerClient parentNode;

        private readonly object childContainer = new object();

        /// <summary>
        /// The proxy functions for local references indexed by proxy function handle - Assigner handle index.
        /// </summary>
        private readonly List<MemoryQueueConditionSet> currentPropStore = new List<MemoryQueueConditionSet>();

        /// <summary>
        /// The proxy functions for local references indexed by complex key - referenced function key of server source, location pair.
        /// ProxyFunctionKey -> ProxyFunction.
        /// </summary>
        private readonly Dictionary<ulong, MemoryQueueConditionSet> variable = new Dictionary<ulong, MemoryQueueConditionSet>();

        /// <summary>
        /// Queue of spare proxy function handles
        /// </summary>
        private readonly Queue<int> childWindow = new Queue<int>();

        /// <summary>
        /// Proxy function/control assignments.
        /// </summary>
        private readonly Dictionary<ulong, DomainContextConditionSet> nameHeader = new Dictionary<ulong, DomainContextConditionSet>();

        /// <summary>
        /// Functions waiting to expire.
        /// </summary>
        private readonly Queue<WindowCollectionConditionSet> queryToken = new Queue<WindowCollectionConditionSet>();

        /// <summary>
        /// Functions that are on the expire queue.
        /// </summary>
        private readonly Dictionary<ulong, WindowCollectionConditionSet> windowHandle = new Dictionary<ulong, WindowCollectionConditionSet>();

        /// <summary>
        /// Used to lock the expire processing thread creation.
        /// </summary>
        private readonly object currentGenerator = new object();

        private long logCount;

        private long lockHeader;

        private int idPosition;

        private int activeCategory;

        /// <summary>
        /// Timer for the next expiry cycle.
        /// </summary>
        private readonly Timer nextVariable;

        /// <summary>
        /// Thread which checks for proxy functions which have recently expired
        /// We will only have one thread beavering away at this...
        /// </summary>
        private Thread fontHeader;

        /// <summary>
        /// Closing down
        /// </summary>
        private bool firstUrl;

        /// <summary>
        /// Number expired.
        /// </summary>
        private int optionsList;

        /// <summary>
        /// Number of expiry messages sent
        /// </summary>
        private int generatorCollection;

        /// <summary>
        /// Severity trace source to use
        /// </summary>
        private static SeverityTraceSource syncObjectInitialized;

        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the ImageTableConditionSet class.
        /// </summary>
        /// <param name="wrapperLength">
        /// The Assigner client instance which maintains the level of point indirection...
        /// </param>
        /// <param name="wrapperAvailable">
        /// Trace to what we are doing.
        /// </param>
        /// <param name="nextHandler">
        /// Command level to operate at.
        /// </param>
        public ImageTableConditionSet(AssignerClient wrapperLength, SeverityTraceSource wrapperAvailable, CmdLevel nextHandler)
        {
            this.parentNode = wrapperLength;
            // The trace source is static, so every instance traces to the one passed to the most
            // recently constructed table.
            syncObjectInitialized = wrapperAvailable;
            // A one-shot timer whose first expiry check comes nextMessage (60000 ms) after
            // construction. After that, the expiry thread re-arms it each time.
            this.nextVariable = new Timer(this.ConnectPane, this, ImageTableConditionSet.nextMessage, Timeout.Infinite);

            this.CloseSymbol(nextHandler);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the parent assigner client
        /// </summary>
        internal AssignerClient QuotePartition
        {
            get
            {
                return this.parentNode;
            }
        }
        #endregion

        #region Member Functions

        /// <summary>
        /// Number of proxy functions which are not assigned.
        /// </summary>
        /// <returns>
        /// Number of proxy functions which are not assigned.
        /// </returns>
        private int UncheckComponent()
        {
            lock (this.childContainer)
            {
                // Freed slots are null and are left out of this count.
                return this.currentPropStore.Count(wrapperLength => (wrapperLength != null) && (wrapperLength.ProcessPane == 0));
            }
        }

        /// <summary>
        /// Tell the client that they should contact the assigner.
        /// </summary>
        public void UnregisterPane()
        {
            this.parentNode.DisableInputtimout();
        }

        /// <summary>
        /// Inform the client to stop contacting us.
        /// </summary>
        public void SortResource()
        {
            this.parentNode.EnableInputTimoutAfterDelay();
        }

        /// <summary>
        /// Find or create a proxy function for the specified function id.
        /// </summary>
        /// <param name="wrapperLength">
        /// Reference to function to find or create a proxy for.
        /// </param>
        /// <returns>
        /// Proxy function.
        /// </returns>
        public MemoryQueueConditionSet FindServer(FunctionId wrapperLength)
        {
            Stopwatch memberVariable = Stopwatch.StartNew();
            MemoryQueueConditionSet memberVariable1;

            int memberVariable2;
            // The lookup, the handle allocation and the dictionary add all happen under one lock.
            // This stops two callers asking for the same FunctionId from both creating a proxy,
            // which would make the second Add throw on the duplicate key.
            lock (this.childContainer)
            {
                this.variable.TryGetValue(wrapperLength.HashU64, out memberVariable1);

                if (memberVariable1 != null)
                {
                    memberVariable.Stop();
                    // Elapsed times are kept in Stopwatch ticks, not milliseconds. SplitClient
                    // converts them by dividing by Frequency/1000.
                    Interlocked.Add(ref this.lockHeader, memberVariable.ElapsedTicks);
                    Interlocked.Increment(ref this.activeCategory);

                    return memberVariable1;
                }

                bool memberVariable3 = false;

                // Check for spare functions...
                if (this.childWindow.Count == 0)
                {
                    // There is no spare handle, so the table grows. Handles are 1-based, so with 5
                    // entries the new handle is 6 and Add puts it at index 5, which keeps the rule
                    // slot = handle - 1.
                    memberVariable2 = this.currentPropStore.Count + 1;
                }
                else
                {
                    // The spare queue holds zero-based slot indexes, so 1 is added to get the
                    // handle. For example, a spare slot of 3 gives handle 4, and that handle is
                    // written back into slot 3 below.
                    memberVariable2 = this.childWindow.Dequeue() + 1;
                    memberVariable3 = true;
                }

                memberVariable1 = new MemoryQueueConditionSet(wrapperLength, memberVariable2, this);

                if (memberVariable3)
                {
                    // Recycle functions, put them in the spare spaces... I don't think other code uses Count thankfully...
                    this.currentPropStore[memberVariable2 - 1] = memberVariable1;
                }
                else
                {
                    this.currentPropStore.Add(memberVariable1);
                }

                // Here, we add the function. When we open a window it will be removed. This will either be by the expire thread
                // or because we are successful in creating and maintaining the specified function or because an expire reply comes in
                // after we do the LA for it... Or the server is lost.
                // If we can not create and maintain the specified function we may do an RPC with the assigner for other instances.
                // If we had to do this we would not open a window for this function.
                this.variable.Add(wrapperLength.HashU64, memberVariable1);
            }

            // The server call runs outside the table lock, so a slow or failing call never blocks
            // other finds. A failure is only traced, and the new proxy stays in the table and is
            // still returned.
            try
            {
                syncObjectInitialized.TraceEvent(TraceEventType.Verbose, 0, "FindServerFunction: calling CreateProxyControl");

                // Get the Assigner to set up all assignments we have for us.
                this.parentNode.CreateProxyControlBatch(memberVariable2, wrapperLength);
            }
            catch (Exception memberVariable4)
            {
                syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", memberVariable4.Message);
            }

            memberVariable.Stop();
            // This path is counted as a "remote find" even if the server call above failed.
            Interlocked.Add(ref this.logCount, memberVariable.ElapsedTicks);
            Interlocked.Increment(ref this.idPosition);

            return memberVariable1;
        }

        /// <summary>
        /// Inform the server about the controlHandle for a proxy function. This
        /// will result in the server contacting this level of indirection
        /// asking for the results for the specified function and informing 
        /// this level of indirection of the result.
        /// </summary>
        /// <param name="wrapperLength">
        /// Controlhandle to which the functions should be bound.
        /// </param>
        /// <param name="wrapperAvailable">
        /// Client side function.
        /// </param>
        /// <param name="nextHandler">
        /// Server side function.
        /// </param>
        internal void CloseTextFile(ControlId wrapperLength, FunctionId wrapperAvailable, AssignerFunctionLocation nextHandler)
        {
            // nameHeader has its own lock. The record is added or updated before the server is
            // asked, so SelectActivity can replay it even if the server call throws.
            lock (this.nameHeader)
            {
                DomainContextConditionSet memberVariable;

                // A second assignment to the same control replaces the function and location.
                // There is only one record per ControlId hash.
                if (this.nameHeader.TryGetValue(wrapperLength.HashU64, out memberVariable))
                {
                    memberVariable.FunctionId = wrapperAvailable;
                    memberVariable.FunctionLocation = nextHandler;
                }
                else
                {
                    this.nameHeader.Add(wrapperLength.HashU64, new DomainContextConditionSet(wrapperLength, wrapperAvailable, nextHandler));
                }
            }

            this.parentNode.MakeAssignmentBatch(wrapperAvailable, nextHandler, wrapperLength);
        }

        /// <summary>
        /// Return whether the proxy still exists.
        /// </summary>
        /// <param name="wrapperLength">
        /// Control handle prefaced remote reference function handle.
        /// </param>
        /// <returns>
        /// Function if found, otherwise null.
        /// </returns>
        internal MemoryQueueConditionSet ViewPage(int wrapperLength)
        {
            MemoryQueueConditionSet memberVariable = null;

            lock (this.childContainer)
            {
                // Valid handles run from 1 to the list length. Anything outside that range, or a
                // freed (null) slot, is traced and returns null.
                if ((wrapperLength >= 1) && (wrapperLength <= this.currentPropStore.Count))
                {
                    if (this.currentPropStore[wrapperLength - 1] != null)
                    {
                        memberVariable = this.currentPropStore[wrapperLength - 1];
                    }
                    else
                    {
                        syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: Function for functionHandle {0} was NULL.", wrapperLength);
                    }
                }
                else
                {
                    syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", wrapperLength, this.currentPropStore.Count);
                }
            }

            return memberVariable;
        }

        /// <summary>
        /// Destroy control handles for all proxy functions currently assigned. This is done 
        /// on the assumption that when we are called the Assigner will not be available to service
        /// requests we might have had to make assignments for us - we would run slow and/or get 
        /// into weird states trying to make those assignments.
        /// </summary>
        /// <param name="wrapperLength">
        /// Whether to purge proxy functions without controls first.
        /// </param>
        internal void SplitPackage(bool wrapperLength)
        {
            try
            {
                // Stop the expiry thread polling...
                lock (this.currentGenerator)
                {
                    this.firstUrl = true;
                }

                // If we have a proxy expiry thread running let it complete before we 
                // continue... It should let go of any locks...
                while (this.fontHeader != null)
                {
                    // Yield for awhile
                    Thread.Sleep(100);
                }

                // When set, proxies with no assignments are removed first, so only assigned
                // proxies have their control handles disposed below.
                if (wrapperLength)
                {
                    this.UncheckImage();
                }

                // Purge any control handles 
                lock (this.childContainer)
                {
                    foreach (MemoryQueueConditionSet memberVariable in this.currentPropStore)
                    {
                        if (memberVariable != null)
                        {
                            memberVariable.DisposeConfig();
                        }
                    }
                }

                // Purge any expiring functions...
                lock (this.windowHandle)
                {
                    this.windowHandle.Clear();
                }

                lock (this.queryToken)
                {
                    this.queryToken.Clear();
                }
            } 
            catch (Exception memberVariable)
            {
                syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "ClearControlHandlesForAllFunctions: Got exception {0}", memberVariable);
            }
            finally
            {
                // firstUrl is cleared in finally, so expiry checking resumes even if disposal
                // threw.
                this.firstUrl = false;
            }
        }

        /// <summary>
        /// Removal of spare proxy functions
        /// </summary>
        private void UncheckImage()
        {
            syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");

            // Remove proxy functions which have no controls...
            int memberVariable = 0;
            int memberVariable1;

            lock (this.childContainer)
            {
                // RemoveAll compacts the list, which shifts the surviving proxies to new indexes.
                // Every handle number after the first removed slot is therefore out of date until
                // the renumbering below.
                memberVariable1 = this.currentPropStore.RemoveAll(wrapperLength => (wrapperLength == null) || (wrapperLength.ProcessPane == 0));

                // The dictionary is filtered on its own copy with ToList, because removing while
                // enumerating a Dictionary throws.
                foreach (KeyValuePair<ulong, MemoryQueueConditionSet> memberVariable2 in this.variable.Where(wrapperLength => wrapperLength.Value.ProcessPane == 0).ToList())
                {
                    memberVariable++;
                    this.variable.Remove(memberVariable2.Key);
                }

                // Need to reassign spares...
                for (int i = 0; i < this.currentPropStore.Count; i++)
                {
                    this.currentPropStore[i].OrderAspect(i + 1);
                }

                // The spare indexes refer to the list as it was before compaction and there are no
                // null slots left, so the spare queue is emptied.
                this.childWindow.Clear();
            }

            syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dictionary.", memberVariable1, memberVariable);
        }

        /// <summary>
        /// Inform the Assigner that we want it to make assignments for us for all proxy functions.
        /// </summary>
        /// <param name="wrapperLength">
        /// Whether to make the recreation request asynchronously.
        /// </param>
        /// <param name="wrapperAvailable">
        /// whether to trace and wait for the reconnect.
        /// </param>
        /// <param name="nextHandler">
        /// how many were recreated
        /// </param>
        /// <returns>
        /// True if OK
        /// </returns>
        internal bool UnregisterActivator(bool wrapperLength, bool wrapperAvailable, out int nextHandler)
        {
            // TickCount is a signed int that wraps after about 24.9 days. The elapsed value traced
            // at the end is a plain subtraction of two readings.
            int memberVariable = Environment.TickCount; // Will wrap after ~25 days...
            bool memberVariable1 = true; 
            
            try
            {
                // Stop the expiry thread polling...
                lock (this.currentGenerator)
                {
                    this.firstUrl = true;
                }

                // If we have a proxy expiry thread running let it complete before we 
                // continue... It should let go of any locks...
                while (this.fontHeader != null)
                {
                    // Yield for awhile
                    Thread.Sleep(100);
                }

                syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}", this.currentPropStore.Count, this.parentNode.ServerLocationFromClient);

                List<MemoryQueueConditionSet> memberVariable2;

                lock (this.childContainer)
                {
                    // Copy it to avoid lock overload and 
                    // deadlock side-effects through CreateProxyControl...
                    memberVariable2 = new List<MemoryQueueConditionSet>(this.currentPropStore);
                }

                int memberVariable3 = 0;
                foreach (MemoryQueueConditionSet memberVariable4 in memberVariable2)
                {
                    if (memberVariable4 != null)
                    {
                        int memberVariable5 = -1;

                        try
                        {
                            if (syncObjectInitialized.Switch.ShouldTrace(TraceEventType.Warning) && (memberVariable4.CleanTeltanex != -1))
                            {
                                syncObjectInitialized.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}", memberVariable4, this.parentNode.ServerLocationFromClient, memberVariable4.CleanTeltanex);
                            }

                            // Put us in expected mode
                            memberVariable4.DisposeConfig();

                            if (wrapperLength)
                            {
                                this.parentNode.CreateProxyControlBatch(memberVariable4.SplitBitmap, new FunctionId(memberVariable4.Id));

                                // The post-increment means the 20 ms pause happens on the 1st,
                                // 101st, 201st and later batched requests. That is roughly one
                                // pause per 100 requests.
                                if (memberVariable3++ % 100 == 0)
                                {
                                    // Delay so as not to flood the Assigner
                                    Thread.Sleep(20);
                                }
                            }
                            else
                            {
                                memberVariable5 = this.parentNode.CreateProxyControl(memberVariable4.SplitBitmap, new FunctionId(memberVariable4.Id));
                            }
                        }
                        catch (Exception memberVariable6)
                        {
                            // Don't flood with errors if we have a comms failure
                            memberVariable1 = false;

                            syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Encountered exception {0}", memberVariable6);
                            // The first exception stops the whole pass; the remaining proxies are
                            // not attempted. It also marks the result as failed, which skips the
                            // wait for reconnection below.
                            break;
                        }

                        // Only an in-line create returns a handle. A return of -1 from
                        // CreateProxyControl means the control was not made.
                        if (!wrapperLength && (memberVariable5 == -1))
                        {
                            syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}", memberVariable4, this.parentNode.ServerLocationFromClient);
                        }
                    }
                }

                // The count is the snapshot size, including null slots, not the number of
                // successful creates.
                nextHandler = memberVariable2.Count;

                // Batched requests complete later, so the method waits up to wrapperAvailable
                // (30000 ms) for the proxies to connect. Only that case is waited for, and only
                // when tracing was asked for and nothing threw.
                if (wrapperLength && wrapperAvailable && (memberVariable2.Count > 0) && memberVariable1)
                {
                    this.RebuildQueue(memberVariable2, ImageTableConditionSet.wrapperAvailable, false);
                }
            }
            finally
            {
                this.firstUrl = false;
            }

            syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}", this.parentNode.ServerLocationFromClient, memberVariable1 ? "OK" : "with WCF exceptions", Environment.TickCount - memberVariable);

            return memberVariable1;
        }

        /// <summary>
        /// Wait approximately wrapperAvailable ticks or until all the functions in the list are connected.
        /// </summary>
        /// <param name="wrapperLength">
        /// List (copy) of proxy functions to wait for.
        /// </param>
        /// <param name="wrapperAvailable">
        /// Approximate number of ticks to wait.
        /// </param>
        /// <param name="nextHandler">
        /// If we are to return after a wait whether to return immediately if none have reconnected this time...
        /// </param>
        /// <returns>
        /// True if all the specified functions reconnected within the timeout.
        /// </returns>
        private bool RebuildQueue(List<MemoryQueueConditionSet> wrapperLength, int wrapperAvailable, bool nextHandler)
        {
            int memberVariable = 0;
            int memberVariable1 = Environment.TickCount;
            int memberVariable2;

            // Wait the specified time, checking every second if all have reconnected...
            while ((Environment.TickCount - memberVariable1) < wrapperAvailable)
            {
                // The loop ends when no proxy in the list reports ConnectAction. If nextHandler is
                // set, it also ends when the count has not changed since the previous one-second
                // check.
                int currentValue = wrapperLength.Count(item => (item != null) && item.ConnectAction());

                // Everyone has reconnected...
                if ((currentValue == 0) || ((currentValue == memberVariable) && nextHandler))
                {
                    break;
                }

                memberVariable = currentValue;

                // Sleep a second here...
                Thread.Sleep(1000);
            }

            // The count is taken again after the loop, so a timeout that happens just as the last
            // proxy connects still reports success.
            memberVariable2 = wrapperLength.Count(item => (item != null) && item.ConnectAction());

            if (memberVariable2 > 0)
            {
                syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "WaitForProxyFunctionsToConnect: Failed to reconnect {0} of {1} proxy functions at location {2} after {3}ms.", memberVariable2, wrapperLength.Count, this.parentNode.ServerLocationFromClient, Environment.TickCount - memberVariable1);
            }

            return memberVariable2 == 0;
        }

        /// <summary>
        /// Wait approximately wrapperLength ticks or until all the proxy functions are connected.
        /// </summary>
        /// <param name="wrapperLength">
        /// Approximate number of ticks to wait.
        /// </param>
        /// <returns>
        /// True if all the functions were connected.
        /// </returns>
        public bool RebuildQueue(int wrapperLength)
        {
            List<MemoryQueueConditionSet> memberVariable;

            lock (this.childContainer)
            {
                // Copy so we don't hang up the function table
                memberVariable = new List<MemoryQueueConditionSet>(this.currentPropStore);
            }

            return this.RebuildQueue(memberVariable, wrapperLength, false);
        }

        /// <summary>
        /// Recreate the control handle in the Assigner for this proxy function id
        /// </summary>
        /// <param name="wrapperLength">
        /// Id for function we want reestablished as a proxy.
        /// </param>
        internal void DisposeNode(FunctionId wrapperLength)
        {
            MemoryQueueConditionSet memberVariable;

            lock (this.childContainer)
            {
                this.variable.TryGetValue(wrapperLength.HashU64, out memberVariable);
            }

            if (memberVariable != null)
            {
                // Proxies are keyed by a 64-bit hash, so the full FunctionId is compared here to
                // catch two ids that hash the same.
                PriroraAssert.Assert(memberVariable.Id.DetailsAreEqual(wrapperLength), "RecreateProxyControlsForThisFunction: Found the wrong proxy function. Hash collision?");

                if (memberVariable.CleanTeltanex != -1)
                {
                    syncObjectInitialized.TraceEvent(TraceEventType.Warning, 0, "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.", memberVariable, this.parentNode.ServerLocationFromClient);
                }

                int memberVariable1;

                // A communication failure is folded into the -1 result, so it is traced like any
                // other failed create and not thrown.
                try
                {
                    memberVariable1 = this.parentNode.CreateProxyControl(memberVariable.SplitBitmap, new FunctionId(memberVariable.Id));
                }
                catch (Exception)
                {
                    memberVariable1 = -1;
                }

                if (memberVariable1 == -1)
                {
                    syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}", memberVariable, this.parentNode.ServerLocationFromClient);
                }
            }
        }

        /// <summary>
        /// Inform the assigner that we would like it to reassign any functions maintained on
        /// behalf of this level of indirection.
        /// </summary>
        internal void SelectActivity()
        {
            syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...", this.parentNode.ServerLocationFromClient);

            Dictionary<ulong, DomainContextConditionSet> memberVariable;

            lock (this.nameHeader)
            {
                // This copies the assignments before replaying them. CloseTextFile locks
                // nameHeader again and writes to it, which would break enumeration of the live
                // dictionary.
                memberVariable = new Dictionary<ulong, DomainContextConditionSet>(this.nameHeader);
            }

            syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: There are {0} remote assignments for {1}...", memberVariable.Count, this.parentNode.ServerLocationFromClient);

            foreach (KeyValuePair<ulong, DomainContextConditionSet> memberVariable1 in memberVariable)
            {
                this.CloseTextFile(memberVariable1.Value.ControlId, memberVariable1.Value.FunctionId, memberVariable1.Value.FunctionLocation);
            }

            syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.", this.parentNode.ServerLocationFromClient);
        }

        #endregion

        #region Expiry
        /// <summary>
        /// Handle another expire timer callback - note this function is reentrant and all
        /// sorts of pretty things happen while execution is sorting things. It is critical that
        /// expiry does not happen out of sequence and that expiry wait on delete and dispose etc.
        /// </summary>
        /// <param name="wrapperLength">
        /// The arg.
        /// </param>
        private void ConnectPane(object wrapperLength)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ExpireTimerCallback");

                // While SplitPackage or UnregisterActivator is running (firstUrl true), no thread
                // is started. The timer is simply pushed back 10 s so that checking resumes
                // afterwards.
                if (!this.firstUrl)
                {
                    lock (this.currentGenerator)
                    {
                        if (this.firstUrl)
                        {
                            this.nextVariable.Change(ImageTableConditionSet.nextHandler, Timeout.Infinite);
                        }
                        else if (this.fontHeader == null)
                        {
                            // Off we run just one expire thread...
                            this.fontHeader = new Thread(this.IncreaseMethod)
                                                             {
                                                                 Name = "Proxy Function Expiry",
                                                                 Priority = ThreadPriority.Lowest
                                                             };
                            ThreadManager.Add(this.fontHeader);
                            this.fontHeader.Start();
                        }
                        else
                        {
                            // This should not happen while the timer is one-shot and only re-armed
                            // at the end of the thread.
                            syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "Expire thread already running!");
                        }
                    }
                }
                else
                {
                    this.nextVariable.Change(ImageTableConditionSet.nextHandler, Timeout.Infinite);
                }
            }
            catch (Exception memberVariable)
            {
                syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "ExpireTimerCallback failed with {0}", memberVariable);

                // The exception is rethrown only when the process is configured to terminate on
                // unhandled exceptions. Otherwise it is only traced.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Indicate to the expiry mechanisms that the function has gone.
        /// </summary>
        /// <param name="wrapperLength">
        /// Function which is gone.
        /// </param>
        public void AttachDisk(MemoryQueueConditionSet wrapperLength)
        {
            // A proxy is considered for expiry only if it holds a control handle (CleanTeltanex !=
            // -1). Adding it again while it is already tracked keeps the original AddTicks, so
            // repeated reports do not delay its expiry.
            lock (this.windowHandle)
            {
                if ((wrapperLength.CleanTeltanex != -1) && !this.windowHandle.ContainsKey(wrapperLength.Id.HashU64))
                {
                    this.windowHandle.Add(wrapperLength.Id.HashU64, new WindowCollectionConditionSet(wrapperLength));
                }
            }
        }

        /// <summary>
        /// Remove the specified proxy from tracking - e.g. controlwindow present/absent messages have
        /// arrived that indicate the control is again present!
        /// </summary>
        /// <param name="wrapperLength">
        /// Function to remove from the organising dictionary.
        /// </param>
        public void CleanContext(MemoryQueueConditionSet wrapperLength)
        {
            lock (this.windowHandle)
            {
                // Removing an entry that is not present does nothing. The proxy then has to go
                // through AttachDisk again before it can expire.
                this.windowHandle.Remove(wrapperLength.Id.HashU64);
            }
        }

        /// <summary>
        /// Main processing for ExpireTimerCallback which is expected to run in its own Thread. (<see cref="fontHeader"/>)
        /// It checks the list of functions described by wrappers published by <see>
        ///     <cref>CreateProxyControl</cref>
        /// </see>
        /// after a delay to see if they are still there, and for those that are re-adds them to the expire queue
        /// for 10 seconds (<see cref="activeOutput"/>). 
        /// After this they are removed from the expiry queue. This only happens for the oldest ones IF the
        /// functions have expired from the function table.
        /// </summary>
        private void IncreaseMethod()
        {
            List<WindowCollectionConditionSet> wrapperLength;

            try
            {
                ThreadManager.Add();

                wrapperLength = new List<WindowCollectionConditionSet>();

                // The snapshot copies each entry with its original AddTicks, so the older-than
                // check and the unchanged check below both use the time the function was first
                // considered.
                lock (this.windowHandle)
                {
                    wrapperLength.AddRange(from wrapperAvailable in this.windowHandle select new WindowCollectionConditionSet(wrapperAvailable.Value.ProxyFunction) { AddTicks = wrapperAvailable.Value.AddTicks });
                }

                if (wrapperLength.Count > 0)
                {
                    syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: {0} proxy functions in expire list.", wrapperLength.Count);
                }

                // Sort for the oldest first
                foreach (WindowCollectionConditionSet wrapperAvailable in wrapperLength.OrderBy(item => item.AddTicks))
                {
                    if ((wrapperAvailable.AddTicks + ImageTableConditionSet.activeOutput) >= Environment.TickCount)
                    {
                        // This will expire when we go round again e.g. next 10 seconds...
                        break;
                    }

                    // The lock order is childContainer, then windowHandle, then queryToken. Other
                    // code that takes more than one of these locks has to keep the same order, or
                    // it can deadlock with this thread.
                    lock (this.childContainer)
                    {
                        lock (this.windowHandle)
                        {
                            WindowCollectionConditionSet memberVariable1;

                            this.windowHandle.TryGetValue(wrapperAvailable.ProxyFunction.Id.HashU64, out memberVariable1);

                            if (memberVariable1 != null)
                            {
                                // The AddTicks value copied into the snapshot must still match the
                                // live entry. If the function was removed and added back through
                                // CleanContext and AttachDisk while the lock was released, its
                                // ticks differ and it is not expired in this pass.
                                if (wrapperAvailable.AddTicks == memberVariable1.AddTicks)
                                {
                                    // Has not changed so move to expired queue
                                    this.variable.Remove(wrapperAvailable.ProxyFunction.Id.HashU64);

                                    lock (this.queryToken)
                                    {
                                        // The entry is restamped as it enters the second stage, so
                                        // it waits another activeOutput (10000 ms) in queryToken
                                        // before expiry messages are sent. In total that is at
                                        // least 20 s after AttachDisk.
                                        wrapperAvailable.AddTicks = Environment.TickCount;
                                        this.queryToken.Enqueue(wrapperAvailable);
                                    }

                                    // Remove it from tracking
                                    this.windowHandle.Remove(wrapperAvailable.ProxyFunction.Id.HashU64);
                                }
                                else
                                {
                                    syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Add ticks was different...");
                                }
                            }
                            else
                            {
                                syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Function was no longer in consider map.");
                            }
                        }
                    }
                }

                // Now see if there are any functions which have been tagged as expired long enough
                // such that we do the lease timout...
                int memberVariable2 = 0;

                bool memberVariable3;

                do
                {
                    WindowCollectionConditionSet memberVariable4;

                    lock (this.queryToken)
                    {
                        // queryToken is filled in order of restamped ticks, so only the head needs
                        // checking. Once the head is too young, the loop stops.
                        memberVariable4 = (this.queryToken.Count > 0) ? this.queryToken.Peek() : null;

                        if (memberVariable4 != null)
                        {
                            // If it has expired...
                            memberVariable4 = (Environment.TickCount - memberVariable4.AddTicks) > ImageTableConditionSet.activeOutput ? this.queryToken.Dequeue() : null;
                        }

                        memberVariable3 = memberVariable4 != null;
                    }

                    if (memberVariable4 != null)
                    {
                        // Only a proxy with no assignments (ProcessPane == 0) is expired. One that
                        // has been assigned again is put back at the tail with fresh ticks
                        // instead.
                        if (memberVariable4.ProxyFunction.ProcessPane == 0)
                        {
                            // Servers of ServiceVersion 4 or higher keep the proxy in its slot and
                            // only reset it with EditView. Older servers also release the slot: it
                            // is set to null and its index goes on the spare queue for FindServer
                            // to reuse.
                            if (this.parentNode.ServiceVersion >= 4)
                            {
                                // Batch the function destruction...
                                this.parentNode.ExpireProxyControlBatch(memberVariable4.ProxyFunction.CleanTeltanex, memberVariable4.ProxyFunction.SplitBitmap, memberVariable4.ProxyFunction.Id);

                                // Reset the control handle as it has expired...
                                memberVariable4.ProxyFunction.EditView();
                            }
                            else
                            {
                                // Tell the assigner function to get rid of the assignments we have for it...
                                this.parentNode.ExpireProxyControlBatch(memberVariable4.ProxyFunction.CleanTeltanex, memberVariable4.ProxyFunction.SplitBitmap, memberVariable4.ProxyFunction.Id);

                                // Function is expired, remove the ProxyFunction from the managed set of proxy functions!
                                int nextHandler = memberVariable4.ProxyFunction.SplitBitmap;

                                // Reset the control handle as it has expired...
                                memberVariable4.ProxyFunction.ListToolbar();

                                lock (this.childContainer)
                                {
                                    this.currentPropStore[nextHandler - 1] = null;
                                    this.childWindow.Enqueue(nextHandler - 1);
                                }
                            }

                            memberVariable2++;
                        }
                        else
                        {
                            syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Assigned function in expire queue! {0}", memberVariable4);
                            // The requeued entry has fresh ticks, so the head check above leaves
                            // it alone in this pass. That stops the do-while from spinning on it.
                            memberVariable4.AddTicks = Environment.TickCount;
                            lock (this.queryToken)
                            {
                                // Put it back on the expire list
                                this.queryToken.Enqueue(memberVariable4);
                            }
                        }
                    }
                }
                while (memberVariable3);

                if (memberVariable2 > 0)
                {
                    syncObjectInitialized.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Expired {0} proxy functions...", memberVariable2);

                    // Record it
                    this.optionsList += memberVariable2;
                }
            }
            catch (Exception memberVariable5)
            {
                syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Failed {0}", memberVariable5);
            }
            finally
            {
                // fontHeader is cleared under the same lock that ConnectPane uses to create the
                // thread. This is what allows exactly one expiry thread per timer cycle.
                lock (this.currentGenerator)
                {
                    // We will allow a new expire thread at the next timer callback...
                    this.fontHeader = null;
                }

                // Set it to go off in 10 seconds, we'll work out if here is something needing expiry next time...
                this.nextVariable.Change(ImageTableConditionSet.nextHandler, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Expire one specific function again.
        /// </summary>
        /// <param name="wrapperLength">
        /// Function handle.
        /// </param>
        /// <param name="wrapperAvailable">
        /// Hash code value
        /// </param>
        public void RegisterRegistry(int wrapperLength, int wrapperAvailable)
        {
            // Claim the proxy function
            lock (this.childContainer)
            {
                // The handle is 1-based and indexes slot handle - 1. A handle outside the list, or
                // a slot that has already been freed, is only traced.
                if (wrapperLength < 1 || wrapperLength > this.currentPropStore.Count)
                {
                    syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", wrapperLength, this.currentPropStore.Count);
                }
                else if (this.currentPropStore[wrapperLength - 1] != null)
                {
                    if (this.currentPropStore[wrapperLength - 1].CheckWindow())
                    {
                        // The server's expiry reply is accepted only when the proxy is in the
                        // expired state and agrees on both the handle and the hash. Only then is
                        // the slot freed for reuse.
                        if (this.currentPropStore[wrapperLength - 1].DisconnectContext(wrapperLength, wrapperAvailable))
                        {
                            this.currentPropStore[wrapperLength - 1].ListToolbar();
                            this.currentPropStore[wrapperLength - 1] = null;
                            this.childWindow.Enqueue(wrapperLength - 1);
                            this.generatorCollection++;
                        }
                        else
                        {
                            syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function or control handle wrong.");
                        }
                    }
                    else
                    {
                        syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} has not expired!", wrapperLength);
                    }
                }
                else
                {
                    syncObjectInitialized.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} was null.", wrapperLength);
                }
            }
        }

        #endregion

        #region Listing
        /// <summary>
        /// Return the specified functions as requested by the sieve. By using a sieve a large 
        /// output is restricted.
        /// </summary>
        /// <param name="wrapperLength">
        /// Function to filter the string with.
        /// </param>
        /// <returns>
        /// Filtered functions.
        /// </returns>
        internal AssignableFunction[] PublishMenuItem(ResultOutput.Filter<AssignableFunction> wrapperLength)
        {
            lock (this.childContainer)
            {
                // This lists proxies reachable by FunctionId, so proxies already in the second
                // expiry stage are not shown. The filter, if given, runs while the table lock is
                // held.
                IEnumerable<AssignableFunction> memberVariable = this.variable.Values.AsEnumerable();
                return (wrapperLength == null) ? memberVariable.ToArray() : wrapperLength(memberVariable).ToArray();
            }
        }

        #endregion

        #region client 

        /// <summary>
        /// Add the commands for this object which are specific to this server instance...
        /// Interpreter commands are not type-sensitive, but they do have a path which
        /// is independent of which level of point indirection we are operating at... The
        /// path includes the destination location so the client can choose which AssignerClient
        /// to use for the interpretation of a command.
        /// </summary>
        /// <param name="wrapperLength">
        /// The level of indirection we are using.
        /// </param>
        private void CloseSymbol(CmdLevel wrapperLength)
        {
            // All diagnostic commands sit under a level named after the parent client. This keeps
            // them apart per server instance when several clients register commands.
            CmdLevel memberVariable = new CmdLevel(this.QuotePartition.CommandLevelName, "Assigner client diagnostics");

            memberVariable.AddCmd(new Cmd("LRass", "List remote assignments", this.SplitBookmark));
            memberVariable.AddCmd(new Cmd("RRass", "Remake remote assignments", this.GenerateAspect));
            memberVariable.AddCmd(new Cmd("RPfuncs", "[async t/f] Reconnect all proxy functions.", this.QuoteMenuItem));
            memberVariable.AddCmd(new Cmd("ShowRinfo", "Show the remote server info", this.EnableLine));
            memberVariable.AddCmd(new PaneTableConditionSet("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);

            // The parent client adds its own commands to the same level before it is attached to
            // the caller's level.
            this.QuotePartition.AddTerminalCommands(memberVariable);

            wrapperLength.AddCmd(memberVariable);
        }

        /// <summary>
        /// Show remote assignments interpretation
        /// </summary>
        private void SplitBookmark()
        {
            lock (this.nameHeader)
            {
                foreach (KeyValuePair<ulong, DomainContextConditionSet> memberVariable in this.nameHeader)
                {
                    memberVariable.Value.AttachDialog();
                }
            }
        }
            
        /// <summary>
        /// Invoke remake remote assignments
        /// </summary>
        private void GenerateAspect()
        {
            this.SelectActivity();
        }

        /// <summary>
        /// Remake local proxies for remote assignments...
        /// </summary>
        private void QuoteMenuItem()
        {
            bool memberVariable = false;

            // The argument is optional. Without it the recreate runs in-line, one synchronous
            // create per proxy.
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                memberVariable = Singleton<Interp>.Instance.GetBoolean();
            }

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", memberVariable ? "asynchronously" : "in-line");

            int memberVariable1 = Environment.TickCount;

            // Existing controls are disposed first without purging, so every proxy, assigned or
            // not, is recreated by the call below.
            this.SplitPackage(false);

            int memberVariable3;
            bool memberVariable2 = this.UnregisterActivator(memberVariable, true, out memberVariable3);

            int memberVariable5 = Environment.TickCount;

            Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", memberVariable2 ? "completed" : "FAILED", memberVariable5 - memberVariable1);

            if (memberVariable2)
            {
                Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", memberVariable3, (memberVariable5 - memberVariable1) / (float)memberVariable3);
            }
        }

        /// <summary>
        /// Show server capabilities etc.
        /// </summary>
        private void EnableLine()
        {
            Console.WriteLine("Remote server info for {0}", this.QuotePartition.CommandLevelName);
            this.SplitClient("  ");
        }

        /// <summary>
        /// List the function details for the functions matching the wrapper.
        /// </summary>
        /// <param name="wrapperLength">
        /// Left column prefix.
        /// </param>
        internal void SplitClient(string wrapperLength)
        {
            int memberVariable;
            int memberVariable1;
            int memberVariable2;
            int memberVariable3;

            int memberVariable4;
            int memberVariable5;
            int memberVariable6;

            lock (this.childContainer)
            {
                memberVariable = this.variable.Count;
                memberVariable1 = this.currentPropStore.Count;
                memberVariable2 = this.currentPropStore.Count(wrapperAvailable => wrapperAvailable != null);
                memberVariable3 = this.childWindow.Count;
            }

            // Each table is counted under its own lock, one after another. The figures may not be
            // consistent with each other if expiry runs in between.
            lock (this.windowHandle)
            {
                memberVariable4 = this.windowHandle.Count;
            }

            lock (this.queryToken)
            {
                memberVariable5 = this.queryToken.Count;
            }

            lock (this.nameHeader)
            {
                memberVariable6 = this.nameHeader.Count;
            }

            Console.WriteLine("{0}Proxy function dictionary count [{1}]", wrapperLength, memberVariable);
            Console.WriteLine("{0}Proxy function list length [{1}]", wrapperLength, memberVariable1);
            Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", wrapperLength, memberVariable2);
            Console.WriteLine("{0}Spare index queue count [{1}]", wrapperLength, memberVariable3);
            Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", wrapperLength, memberVariable4);
            Console.WriteLine("{0}Expiring functions [{1}]", wrapperLength, memberVariable5);
            Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", wrapperLength, this.optionsList, this.generatorCollection);
            Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", wrapperLength, this.UncheckComponent());
            Console.WriteLine("{0}Number of remote finds [{1}]", wrapperLength, this.idPosition);
            Console.WriteLine("{0}Number of local finds [{1}]", wrapperLength, this.activeCategory);
            // Tick totals are divided by ticks per millisecond (Frequency/1000) to get
            // milliseconds, then by the number of finds to get the average.
            Console.WriteLine("{0}Average time for remote find [{1}ms]", wrapperLength, this.logCount / (Stopwatch.Frequency / (float)1000) / this.idPosition);
            Console.WriteLine("{0}Average time for local find [{1}ms]", wrapperLength, this.lockHeader / (Stopwatch.Frequency / (float)1000) / this.activeCategory);
            Console.WriteLine("{0}Total time for remote finds [{1}ms]", wrapperLength, this.logCount / (Stopwatch.Frequency / (float)1000));
            Console.WriteLine("{0}Total time for local finds [{1}ms]", wrapperLength, this.lockHeader / (Stopwatch.Frequency / (float)1000));
            Console.WriteLine("{0}Remote assignments [{1}]", wrapperLength, memberVariable6);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            return this.QuotePartition.CommandLevelName + ": Connected=" + (this.parentNode.UnregisterActivator() ? "Yes" : "No") + " Proxies=" + this.currentPropStore.Count + " Assignments=" + this.nameHeader.Count;
        }
        #endregion

        /// <summary>
        /// Record of one assignment requested through CloseTextFile. It is kept so that
        /// SelectActivity can replay every assignment to the server, for example after the server
        /// has been lost and regained.
        /// </summary>
        private class DomainContextConditionSet
        {
            #region Member Variables
            /// <summary>
            /// Control handle
            /// </summary>
            private readonly ControlId wrapperLength;

            /// <summary>
            /// Server function
            /// </summary>
            private FunctionId wrapperAvailable;

            /// <summary>
            /// Location
            /// </summary>
            private AssignerFunctionLocation nextHandler;
            #endregion

            #region Construction

            /// <summary>
            /// Initializes a new instance of the DomainContextConditionSet class.
            /// </summary>
            /// <param name="wrapperLength">
            /// The id.
            /// </param>
            /// <param name="wrapperAvailable">
            /// The functionId.
            /// </param>
            /// <param name="nextHandler">
            /// The functionLocation.
            /// </param>
            public DomainContextConditionSet(ControlId wrapperLength, FunctionId wrapperAvailable, AssignerFunctionLocation nextHandler)
            {
                this.wrapperLength = wrapperLength;
                this.FunctionId = wrapperAvailable;
                this.FunctionLocation = nextHandler;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets the control id.
            /// </summary>
            public ControlId ControlId
            {
                get
                {
                    return this.wrapperLength;
                }
            }

            /// <summary>
            /// Gets or sets the function id.
            /// </summary>
            public FunctionId FunctionId
            {
                get
                {
                    return this.wrapperAvailable;
                }

                set
                {
                    this.wrapperAvailable = value;
                }
            }

            /// <summary>
            /// Gets or sets the function location.
            /// </summary>
            public AssignerFunctionLocation FunctionLocation
            {
                get
                {
                    return this.nextHandler;
                }

                set
                {
                    this.nextHandler = value;
                }
            }

            #endregion

            #region Member Functions
            /// <summary>
            /// Put the contents of an assignment VIA Console out
            /// </summary>
            public void AttachDialog()
            {
                Console.WriteLine("[{0}] <-> [{1} {2}]", this.ControlId, this.FunctionId, this.FunctionLocation);
            }
            #endregion
        }

        /// <summary>
        /// Expiry (proxy function removal/reset) mechanism - used to remove proxy functions in an orderly fashion.
        /// </summary>
        private class WindowCollectionConditionSet
        {
            #region Member Variables

            /// <summary>
            /// Value of AddTickCount when the function was last declared to be due for expiry.
            /// </summary>
            private int wrapperAvailable;

            /// <summary>
            /// Function being expired
            /// </summary>
            private readonly MemoryQueueConditionSet wrapperLength;
            #endregion

            #region Construction

            /// <summary>
            /// Initializes a new instance of the WindowCollectionConditionSet class.
            /// </summary>
            /// <param name="wrapperLength">
            /// Expiry proxy function.
            /// </param>
            public WindowCollectionConditionSet(MemoryQueueConditionSet wrapperLength)
            {
                // AddTicks starts at construction time. The expiry thread later restamps it when
                // the entry moves into the second stage.
                this.wrapperLength = wrapperLength;
                this.AddTicks = Environment.TickCount;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets the proxy function  - debug only.
            /// </summary>
            public MemoryQueueConditionSet ProxyFunction
            {
                get
                {
                    return this.wrapperLength;
                }
            }

            /// <summary>
            /// Gets or sets the time to wait before we start taking this function as expired.
            /// </summary>
            public int AddTicks
            {
                get
                {
                    return this.wrapperAvailable;
                }

                set
                {
                    this.wrapperAvailable = value;
                }
            }
            #endregion

            #region Member Functions
            /// <summary>
            /// Convert to string.
            /// </summary>
            /// <returns>
            /// String value.
            /// </returns>
            public override string ToString()
            {
                return "Add Time: " + this.AddTicks + " Function:[" + this.ProxyFunction + "]";
            }
            #endregion
        }
    }
}
