namespace PRIRORA.Assigner
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;
   using System.Threading;

   using PRIRORA.CmdInterp;
   using static PRIRORA.CmdInterp.ResultOutput;

   using NetworkTypes;

   using Severity;

   using UtilsLib;

   /// <summary>Resolver for the proxy function locations.</summary>
   internal class MethodSettingsMemoryResolver
   {
      #region Constructors and Destructors

      /// <summary>Initializes a new instance of the <see cref="MethodSettingsMemoryResolver"/> class.</summary>
      /// <param name="assignerClient">The assigner client interface</param>
      /// <param name="traceSource">The trace filter</param>
      /// <param name="parentCmdLevel">The command level to attach the diagnostics to</param>
      public MethodSettingsMemoryResolver(AssignerLib.AssignerClient assignerClient, SeverityTraceSource traceSource, CmdLevel parentCmdLevel)
      {
         this.assignerClient = assignerClient;
         MethodSettingsMemoryResolver.traceSource = traceSource;
         // The timer is one-shot (period Infinite). The first check runs after InitialExpiryDelay
         // (60000 ms), and each pass then rearms it for ExpiryCheckInterval (10000 ms).
         this.expireTimer = new System.Threading.Timer(this.ExpireTimerCallback, this, MethodSettingsMemoryResolver.InitialExpiryDelay, Timeout.Infinite);
         this.BuildCommands(parentCmdLevel);
      }

      #endregion

      #region Methods and Operators

      /// <summary>Method to count the proxy functions which are not assigned.</summary>
      /// <returns>The number of unassigned proxy functions</returns>
      private int CountUnassignedFunctions()
      {
         lock (this.functionListLock)
         {
            return this.proxyFunctionList.Count(e => e != null && e.UpdatePartitionAndJoinDirectory == 0);
         }
      }

      /// <summary>Method to disable the input timeout of the client.</summary>
      public void UncheckFunction()
      {
         this.assignerClient.DisableInputtimout();
      }

      /// <summary>Method to re-enable the input timeout of the client after a delay.</summary>
      public void AttachIcon()
      {
         this.assignerClient.EnableInputTimoutAfterDelay();
      }

      /// <summary>Method to find a proxy function, creating it (and its remote control) when not known.</summary>
      /// <param name="functionId">The function to look up</param>
      /// <returns>The proxy function</returns>
      public ActionDesignerMemoryResolver SearchRegistry(FunctionId functionId)
      {
         Stopwatch stopwatch = Stopwatch.StartNew();
         ActionDesignerMemoryResolver proxyFunction;
         int functionHandle;

         lock (this.functionListLock)
         {
            this.proxyFunctionDictionary.TryGetValue(functionId.HashU64, out proxyFunction);
            if (proxyFunction != null)
            {
               stopwatch.Stop();
               Interlocked.Add(ref this.localFindTicks, stopwatch.ElapsedTicks);
               Interlocked.Increment(ref this.numLocalFinds);
               return proxyFunction;
            }

            // Re-use a spare list location when there is one
            bool reuseIndex = false;
            if (this.spareIndexQueue.Count == 0)
            {
               // Function handles are 1-based: handle = list index + 1. With 5 list entries and no
               // spares, the new handle is 6 and goes at index 5.
               functionHandle = this.proxyFunctionList.Count + 1;
            }
            else
            {
               // The spare queue stores zero-based indexes, so 1 is added to get the handle. A
               // dequeued index 2 gives handle 3, which overwrites slot 2.
               functionHandle = this.spareIndexQueue.Dequeue() + 1;
               reuseIndex = true;
            }

            proxyFunction = new ActionDesignerMemoryResolver(functionId, functionHandle, this);
            if (reuseIndex)
            {
               this.proxyFunctionList[functionHandle - 1] = proxyFunction;
            }
            else
            {
               this.proxyFunctionList.Add(proxyFunction);
            }

            // The function is entered in both the list and the dictionary while the lock is held,
            // so a concurrent caller for the same id finds it and does not create a duplicate.
            this.proxyFunctionDictionary.Add(functionId.HashU64, proxyFunction);
         }

         // The remote call is made outside the lock, so a slow server does not block other
         // lookups. If it fails, the error is only logged and the proxy stays cached without a
         // control.
         try
         {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "FindServerFunction: calling CreateProxyControl");
            this.assignerClient.CreateProxyControlBatch(functionHandle, functionId);
         }
         catch (Exception e)
         {
            traceSource.TraceEvent(TraceEventType.Error, 0, "FindServerFunction: failed calling CreateProxy: {0}.", e.Message);
         }

         stopwatch.Stop();
         Interlocked.Add(ref this.remoteFindTicks, stopwatch.ElapsedTicks);
         Interlocked.Increment(ref this.numRemoteFinds);
         return proxyFunction;
      }

      /// <summary>Method to record an assignment and send it to the remote server.</summary>
      /// <param name="controlId">The control to assign</param>
      /// <param name="functionId">The function to assign to the control</param>
      /// <param name="functionLocation">The location of the function</param>
      internal void DeleteImage(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
      {
         // The assignment is recorded before it is sent, so SortControl can resend every
         // assignment after a reconnect. A repeated control id overwrites its function and
         // location rather than adding a second entry.
         lock (this.assignments)
         {
            RemoteAssignment assignment;
            if (this.assignments.TryGetValue(controlId.HashU64, out assignment))
            {
               assignment.FunctionId = functionId;
               assignment.FunctionLocation = functionLocation;
            }
            else
            {
               this.assignments.Add(controlId.HashU64, new RemoteAssignment(controlId, functionId, functionLocation));
            }
         }

         this.assignerClient.MakeAssignmentBatch(functionId, functionLocation, controlId);
      }

      /// <summary>Method to find a proxy function by its function handle.</summary>
      /// <param name="functionHandle">The function handle (list index + 1)</param>
      /// <returns>The proxy function or null when not found</returns>
      internal ActionDesignerMemoryResolver ReduceMethod(int functionHandle)
      {
         ActionDesignerMemoryResolver proxyFunction = null;
         lock (this.functionListLock)
         {
            // Valid handles run from 1 to the list length. Handle 0, negative handles and handles
            // past the end are logged, and null is returned.
            if (functionHandle >= 1 && functionHandle <= this.proxyFunctionList.Count)
            {
               if (this.proxyFunctionList[functionHandle - 1] != null)
               {
                  proxyFunction = this.proxyFunctionList[functionHandle - 1];
               }
               else
               {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "FindServerProxyFunction: Function for functionHandle {0} was NULL.", functionHandle);
               }
            }
            else
            {
               traceSource.TraceEvent(
                  TraceEventType.Error,
                  0,
                  "FindServerProxyFunction: Called with out-of-range functionHandle {0} proxy list length is {1}",
                  functionHandle,
                  this.proxyFunctionList.Count);
            }
         }

         return proxyFunction;
      }

      /// <summary>Method to purge the proxy functions which are not assigned.</summary>
      private void PurgeProxyFunctionsWithNoControls()
      {
         traceSource.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Purging functions without controls...");
         int purgedCache = 0;
         int purgedList;

         lock (this.functionListLock)
         {
            // Remove all empty and unassigned proxy functions
            purgedList = this.proxyFunctionList.RemoveAll(
                             e => e == null || e.UpdatePartitionAndJoinDirectory == 0);
            // ToList takes a copy, because entries cannot be removed from a dictionary while it is
            // being enumerated.
            foreach (KeyValuePair<ulong, ActionDesignerMemoryResolver> pair in this.proxyFunctionDictionary
                                                                                .Where(e => e.Value.UpdatePartitionAndJoinDirectory == 0)
                                                                                .ToList())
            {
               ++purgedCache;
               this.proxyFunctionDictionary.Remove(pair.Key);
            }

            // Update the list index for any moved functions
            for (int index = 0; index < this.proxyFunctionList.Count; ++index)
            {
               // Each survivor is given its new handle (index + 1) to match its compacted
               // position. A function at index 4 that moves to index 1 gets handle 2.
               this.proxyFunctionList[index].IncreaseSolutionAndJoinDirectory(index + 1);
            }

            // Clear the spare index queue, we should have no spares now
            this.spareIndexQueue.Clear();
         }

         traceSource.TraceEvent(TraceEventType.Information, 0, "PurgeProxyFunctionsWithNoControls: Removed {0} from list {1} from dictionary.", purgedList, purgedCache);
      }

      /// <summary>Method to list all assignments made on a remote server.</summary>
      private void ListRemoteAssignments()
      {
         lock (this.assignments)
         {
            foreach (KeyValuePair<UInt64, RemoteAssignment> assignment in this.assignments)
            {
               assignment.Value.CopyResource();
            }
         }
      }

      /// <summary>Method to unset all control associations for all proxy functions (when connection broken)</summary>
      /// <param name="resetAssignments">Flag to purge all unassigned functions</param>
      internal void FreeEmulator(bool resetAssignments)
      {
         try
         {
            // Signal that we should stop allocating new functions and wait for outstanding notes to complete.
            lock (this.expireThreadLock)
            {
               this.blockExpiry = true;
            }
            while (this.expireThread != null)
            {
               Thread.Sleep(100);
            }

            // Now clear all control handles (wait until all response threads have returned)
            // Lock access until we have completed to ensure a response on another thread does
            // not find a spurious control in the list which will be cleared just below!
            if (resetAssignments)
            {
               this.PurgeProxyFunctionsWithNoControls();
            }

            lock (this.functionListLock)
            {
               // Null slots are skipped. They are spare locations left by expired functions.
               foreach (ActionDesignerMemoryResolver function in this.proxyFunctionList)
               {
                  function?.DisconnectContextAndJoinDirectory();
               }
            }

            lock (this.considerForExpiry)
            {
               this.considerForExpiry.Clear();
            }

            lock (this.expiringFunctions)
            {
               this.expiringFunctions.Clear();
            }
         }
         catch (Exception e)
         {
            traceSource.TraceEvent(TraceEventType.Error, 0, "ClearControlHandlesForAllFunctions: Got exception {0}", e);
         }
         finally
         {
            // The finally block always re-enables expiry, even when clearing throws.
            this.blockExpiry = false;
         }
      }

      /// <summary>Method to re-create controls at the server end for all functions</summary>
      /// <param name="useAsyncFuncCreation">
      /// True when we should use a one-way function control creation and not wait for completion
      /// </param>
      /// <param name="mapControlHandles">True when we should wait for the asynchronously created controls to connect</param>
      /// <param name="numFunctionsAttempted">Number of functions to attempt to re-create</param>
      /// <returns>true when all proxy controls were consistent on return</returns>
      /// <remarks>For use when we lose connection with a server so we need to re-sync all functions</remarks>
      internal bool CloseStub(bool useAsyncFuncCreation, bool mapControlHandles, out int numFunctionsAttempted)
      {
         int startTime = Environment.TickCount;
         bool ok = true;
         try
         {
            // Signal that we should stop allocating new functions and wait for outstanding notes to complete.
            lock (this.expireThreadLock)
            {
               this.blockExpiry = true;
            }
            while (this.expireThread != null)
            {
               Thread.Sleep(100);
            }

            // Re-allocate controls for each function, or clear the control handle
            traceSource.TraceEvent(
               TraceEventType.Information,
               0,
               "RecreateProxyControlsForAllFunctions: Recreating proxy controls for {0} proxy functions for location {1}",
               this.proxyFunctionList.Count,
               this.assignerClient.ServerLocationFromClient);

            // Take copy of the function list to avoid deadlocking.
            // Locking a dictionary and just modifying entries is fine...
            List<ActionDesignerMemoryResolver> functionList;
            lock (this.functionListLock)
            {
               // The list is copied so that remote calls, which may be slow, are made without
               // holding functionListLock. Reply handlers on other threads take that lock.
               functionList = new List<ActionDesignerMemoryResolver>(this.proxyFunctionList);
            }

            // Recreate proxy controls
            int totalCalls = 0;
            foreach (ActionDesignerMemoryResolver function in functionList)
            {
               if (function != null)
               {
                  int proxyControlHandle = -1;
                  try
                  {
                     if (traceSource.Switch.ShouldTrace(TraceEventType.Warning) && function.ProcessMemoryAndJoinDirectory != -1)
                     {
                        traceSource.TraceEvent(
                           TraceEventType.Warning,
                           0,
                           "RecreateProxyControlsForAllFunctions: function {0} at location {1} has unexpectedly valid control handle {2}",
                           function,
                           this.assignerClient.ServerLocationFromClient,
                           function.ProcessMemoryAndJoinDirectory);
                     }

                     // Must still unmap control handle else another thread may map a control and set
                     // the function handle before we do, when we get the reply we have already
                     // unmapped controlhandle/function pair
                     function.DisconnectContextAndJoinDirectory();

                     if (useAsyncFuncCreation)
                     {
                        this.assignerClient.CreateProxyControlBatch(function.NavigateConditionAndJoinDirectory, new FunctionId(function.Id));
                        // The post-increment means the pause happens on calls 1, 101, 201 and so
                        // on. Each pause is 20 ms, which spaces out the one-way requests.
                        if (totalCalls++ % 100 == 0)
                        {
                           Thread.Sleep(20);
                        }
                     }
                     else
                     {
                        proxyControlHandle = this.assignerClient.CreateProxyControl(function.NavigateConditionAndJoinDirectory, new FunctionId(function.Id));
                     }
                  }
                  catch (Exception e)
                  {
                     ok = false;
                     traceSource.TraceEvent(TraceEventType.Error, 0, "RecreateProxyControlsForAllFunctions: Encountered exception {0}", e);
                     // The first exception stops the whole loop. The remaining functions are not
                     // attempted, and ok is false.
                     break;
                  }

                  // Only the in-line path returns a handle. -1 is taken as failure.
                  if (!useAsyncFuncCreation && proxyControlHandle == -1)
                  {
                     traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "RecreateProxyControlsForAllFunctions: Failed to recreate proxy control for function {0} at location {1}",
                        function,
                        this.assignerClient.ServerLocationFromClient);
                  }
               }
            }

            // return the number of functions attempted
            numFunctionsAttempted = functionList.Count;

            // Wait for all functions to come online on remote server
            if (useAsyncFuncCreation && mapControlHandles && (functionList.Count > 0) && ok)
            {
               ok = this.WaitForProxyFunctionsToConnect(functionList, MethodSettingsMemoryResolver.MaxReconnectWaitTime, true);
            }
         }
         finally
         {
            // Clear the block flag to allow new allocations
            this.blockExpiry = false;
         }

         traceSource.TraceEvent(
            TraceEventType.Information,
            0,
            "RecreateProxyControlsForAllFunctions: Recreating proxy controls for all proxy functions for location {0} completed {1} after {2}",
            this.assignerClient.ServerLocationFromClient,
            ok ? "OK" : "with WCF exceptions",
            Environment.TickCount - startTime);
         return ok;
      }

      /// <summary>Method to wait for all functions on list to be controlled (the server)</summary>
      /// <param name="functionList">The list of functions where we are looking for controls</param>
      /// <param name="maxWaitTime">The maximum time to wait before giving up in ms</param>
      /// <param name="requireAllOnline">True to stop waiting as soon as the count no longer changes between two samples.</param>
      /// <returns>true when all functions have controls</returns>
      private bool WaitForProxyFunctionsToConnect(List<ActionDesignerMemoryResolver> functionList, int maxWaitTime, bool requireAllOnline)
      {
         // wait until no change between two samples...
         int lastNumConnectedFunctions = 0;
         int startWaitTime = Environment.TickCount;
         // Samples are taken every 1000 ms, so a 30000 ms limit allows about 30 samples. Comparing
         // against TickCount assumes the counter does not wrap during the wait.
         while ((Environment.TickCount < startWaitTime + maxWaitTime))
         {
            // Get the current number of functions still waiting
            int thisNumConnectedFunctions = functionList.Count(functionItem => functionItem?.OrderDatabaseAndJoinDirectory() ?? false);
            // With requireAllOnline, waiting also stops as soon as two samples in a row give the
            // same count.
            if (thisNumConnectedFunctions == 0 || (thisNumConnectedFunctions == lastNumConnectedFunctions && requireAllOnline))
            {
               break;
            }

            lastNumConnectedFunctions = thisNumConnectedFunctions;
            Thread.Sleep(1000);
         }

         // Check for disconnects
         int disconnected = functionList.Count(e => e?.OrderDatabaseAndJoinDirectory() ?? false);
         if (disconnected > 0)
         {
            traceSource.TraceEvent(
               TraceEventType.Error,
               0,
               "WaitForProxyFunctionsToConnect: Failed to reconnect {0} of {1} proxy functions at location {2} after {3}ms.",
               disconnected,
               functionList.Count,
               this.assignerClient.ServerLocationFromClient,
               Environment.TickCount - startWaitTime);
         }

         return disconnected == 0;
      }

      /// <summary>
      /// Wait for controls to be re-opened, return true if ok or false if there was a failure to update all
      /// controls by <paramref name="maxWaitTime"/> ms since this is asynchronous.
      /// </summary>
      /// <param name="maxWaitTime">The timeout in ms</param>
      /// <returns>True if ok, false for timeout</returns>
      public bool ReduceDomain(int maxWaitTime)
      {
         // Take copy of the function list to avoid deadlocking.
         // Locking a dictionary and just modifying entries is fine...
         List<ActionDesignerMemoryResolver> functionList;
         lock (this.functionListLock)
         {
            functionList = new List<ActionDesignerMemoryResolver>(this.proxyFunctionList);
         }

         // requireAllOnline is false, so this waits until the count reaches zero or maxWaitTime
         // runs out.
         return this.WaitForProxyFunctionsToConnect(functionList, maxWaitTime, false);
      }

      /// <summary>
      /// Method to recreate the proxy control for a single function at the remote server.
      /// </summary>
      /// <param name="functionId">The remote function</param>
      internal void DetachDisk(FunctionId functionId)
      {
         ActionDesignerMemoryResolver proxyFunction;

         lock (this.functionListLock)
         {
            this.proxyFunctionDictionary.TryGetValue(functionId.HashU64, out proxyFunction);
         }

         if (proxyFunction != null)
         {
            // We found it
            UtilsLib.PriroraAssert.Assert(proxyFunction.Id.DetailsAreEqual(functionId), "RecreateProxyControlsForThisFunction: Found the wrong proxy function. Hash collision?");

            // Recreate the proxy control
            if (proxyFunction.ProcessMemoryAndJoinDirectory != -1)
            {
               traceSource.TraceEvent(
                  TraceEventType.Warning,
                  0,
                  "RecreateProxyControlsForThisFunction: Asked to recreate proxy control for a function {0} at location {1} which I already have a control handle for.",
                  proxyFunction,
                  this.assignerClient.ServerLocationFromClient);
            }

            int proxyControlHandle;
            try
            {
               proxyControlHandle = this.assignerClient.CreateProxyControl(proxyFunction.NavigateConditionAndJoinDirectory, new FunctionId(proxyFunction.Id));
            }
            catch (Exception)
            {
               proxyControlHandle = -1;
            }

            if (proxyControlHandle == -1)
            {
               traceSource.TraceEvent(
                  TraceEventType.Error,
                  0,
                  "RecreateProxyControlsForThisFunction: Failed to recreate proxy control for function {0} at location {1}",
                  proxyFunction,
                  this.assignerClient.ServerLocationFromClient);
            }
         }
      }

      /// <summary>Method to Remake assignments on a remote server</summary>
      internal void SortControl()
      {
         traceSource.TraceEvent(
            TraceEventType.Information,
            0,
            "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for...",
            this.assignerClient.ServerLocationFromClient);

         // Resend all assignments to remote
         Dictionary<ulong, RemoteAssignment> tempAssignmentlist;
         lock (this.assignments)
         {
            // The assignments are copied so that DeleteImage can take the assignments lock again
            // for each entry.
            tempAssignmentlist = new Dictionary<ulong, RemoteAssignment>(this.assignments);
         }

         foreach (KeyValuePair<ulong, RemoteAssignment> assignment in tempAssignmentlist)
         {
            this.DeleteImage(assignment.Value.ControlId, assignment.Value.FunctionId, assignment.Value.FunctionLocation);
         }

         traceSource.TraceEvent(
            TraceEventType.Information,
            0,
            "RemakeRemoteAssignments: Asking location {0} to remake assignments we asked for completed.",
            this.assignerClient.ServerLocationFromClient);
      }

      /// <summary>Callback made from timer instance to delete timed-out proxy functions.</summary>
      /// <param name="state">The timer state (unused)</param>
      private void ExpireTimerCallback(object state)
      {
         try
         {
            ThreadManager.AddAndSetDebugName("ExpireTimerCallback");

            // Do nothing if we are re-creating proxy controls
            if (!this.blockExpiry)
            {
               lock (this.expireThreadLock)
               {
                  // Create expiry thread ONLY if not already running
                  if (this.blockExpiry)
                  {
                     this.expireTimer.Change(MethodSettingsMemoryResolver.ExpiryCheckInterval, Timeout.Infinite);
                  }
                  else if (this.expireThread == null)
                  {
                     // On a different thread so as to leave the timer free for the next period
                     this.expireThread = new Thread(this.FindTemplate) { Name = "Proxy Function Expiry", Priority = ThreadPriority.Lowest };
                     ThreadManager.Add(this.expireThread);
                     this.expireThread.Start();
                  }
                  else
                  {
                     traceSource.TraceEvent(TraceEventType.Error, 0, "Expire thread already running!");
                  }
               }
            }
            else
            {
               // Reschedule CheckExpiry after a pause if we were blocked from running...
               this.expireTimer.Change(MethodSettingsMemoryResolver.ExpiryCheckInterval, Timeout.Infinite);
            }
         }
         catch (Exception e)
         {
            traceSource.TraceEvent(TraceEventType.Error, 0, "ExpireTimerCallback failed with {0}", e);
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

      /// <summary>Mark up proxy function as having no controls and place in timeout wheel</summary>
      /// <param name="proxyFunction">The proxy function to timeout</param>
      public void ShowPackage(ActionDesignerMemoryResolver proxyFunction)
      {
         // Add to proxy function expire list as it has no outstanding controls;
         lock (this.considerForExpiry)
         {
            // Any control means it is valid since controls live or die before the function!
            if ((proxyFunction.ProcessMemoryAndJoinDirectory != -1) && (!this.considerForExpiry.ContainsKey(proxyFunction.Id.HashU64)))
            {
               this.considerForExpiry.Add(proxyFunction.Id.HashU64, new ProxyFunctionTimeout(proxyFunction));
            }
         }
      }

      /// <summary>Mark up proxy function as in use by removing from timeout wheel</summary>
      /// <param name="proxyFunction">The proxy function to timeout</param>
      public void DeleteAction(ActionDesignerMemoryResolver proxyFunction)
      {
         // Remove from proxy function expire list as it is in use;
         lock (this.considerForExpiry)
         {
            // Removing the entry also makes any snapshot taken in FindTemplate skip this function,
            // because the live map no longer has it.
            this.considerForExpiry.Remove(proxyFunction.Id.HashU64);
         }
      }

      /// <summary>Expire thread to delete any expired proxy functions...</summary>
      public void FindTemplate()
      {
         try
         {
            ThreadManager.Add();

            // Take a copy of the outstanding proxy calls to expire to avoid dead lock...
            List<ProxyFunctionTimeout> proxiesToExpire = new List<ProxyFunctionTimeout>();
            lock (this.considerForExpiry)
            {
               // Each snapshot entry is a new wrapper carrying the original AddTicks, so later
               // changes to the live map do not affect this pass, and the age check below still
               // uses the time the function was first considered.
               proxiesToExpire.AddRange(this.considerForExpiry.Select(pair => new ProxyFunctionTimeout(pair.Value.ProxyFunction) { AddTicks = pair.Value.AddTicks }));
            }

            if (proxiesToExpire.Count > 0)
            {
               traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: {0} proxy functions in expire list.", proxiesToExpire.Count);
            }

            // Iterate over each proxy and expire it if still in expire list...
            foreach (ProxyFunctionTimeout proxyFunction in proxiesToExpire.OrderBy(e => e.AddTicks))
            {
               // We want the last 10 seconds of functions as a default so we can re-use proxy functions in case of rapid request/response cycles
               if (Environment.TickCount - proxyFunction.AddTicks <= MethodSettingsMemoryResolver.MinConsiderForExpiryTime)
               {
                  break;
               }

               // Check expire time has not changed and remove from dictionary before queueing (avoid atomic transaction)
               lock (this.functionListLock)
               {
                  lock (this.considerForExpiry)
                  {
                     ProxyFunctionTimeout lastProxyFunction;
                     if (this.considerForExpiry.TryGetValue(proxyFunction.ProxyFunction.Id.HashU64, out lastProxyFunction))
                     {
                        // If the function was removed and added again after the snapshot, it has a
                        // new wrapper with a later AddTicks. The mismatch then leaves the newer
                        // entry alone.
                        if (proxyFunction.AddTicks == lastProxyFunction.AddTicks)
                        {
                           // remove from functionlist dictionary for main lookup function
                           this.proxyFunctionDictionary.Remove(proxyFunction.ProxyFunction.Id.HashU64);

                           // add to local queue
                           lock (this.expiringFunctions)
                           {
                              // The queue time is restamped here, so a function waits a second
                              // MinConsiderForExpiryTime in expiringFunctions before the server is
                              // asked to expire it. That makes about 20 s unused in total.
                              proxyFunction.AddTicks = Environment.TickCount;
                              this.expiringFunctions.Enqueue(proxyFunction);
                           }

                           // remove from considered
                           this.considerForExpiry.Remove(proxyFunction.ProxyFunction.Id.HashU64);
                        }
                        else
                        {
                           traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Add ticks was different...");
                        }
                     }
                     else
                     {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Function was no longer in consider map.");
                     }
                  }
               }
            }

            // continually process the expired functions until we hit one which should be alive again.
            bool expiredOne;
            int numExpired = 0;
            do
            {
               ProxyFunctionTimeout proxyFunction;

               lock (this.expiringFunctions)
               {
                  proxyFunction = this.expiringFunctions.Count > 0 ? this.expiringFunctions.Peek() : null;
                  // The queue is FIFO and every entry gets the same delay, so only the head needs
                  // checking. A null head makes the comparison false, which ends the loop.
                  proxyFunction = Environment.TickCount - proxyFunction?.AddTicks > MethodSettingsMemoryResolver.MinConsiderForExpiryTime ? this.expiringFunctions.Dequeue() : null;
                  expiredOne = proxyFunction != null;
               }

               if (proxyFunction != null)
               {
                  // Double check nothing changed...
                  if (proxyFunction.ProxyFunction.UpdatePartitionAndJoinDirectory == 0)
                  {
                     // Destroy server function and remove from duff function index list...
                     if (this.assignerClient.ServiceVersion >= 4)
                     {
                        this.assignerClient.ExpireProxyControlBatch(proxyFunction.ProxyFunction.ProcessMemoryAndJoinDirectory, proxyFunction.ProxyFunction.NavigateConditionAndJoinDirectory, proxyFunction.ProxyFunction.Id);
                        proxyFunction.ProxyFunction.UnregisterPageAndJoinDirectory();
                     }
                     else
                     {
                        this.assignerClient.ExpireProxyControlBatch(proxyFunction.ProxyFunction.ProcessMemoryAndJoinDirectory, proxyFunction.ProxyFunction.NavigateConditionAndJoinDirectory, proxyFunction.ProxyFunction.Id);

                        // Remove references to this function...
                        int functionHandle = proxyFunction.ProxyFunction.NavigateConditionAndJoinDirectory;
                        proxyFunction.ProxyFunction.FindBitmapAndJoinDirectory();

                        // Now remove our reference to it.
                        lock (this.functionListLock)
                        {
                           // The handle is list index + 1. The freed zero-based index goes into
                           // spareIndexQueue, so SearchRegistry can reuse it for a new function.
                           this.proxyFunctionList[functionHandle - 1] = null;
                           this.spareIndexQueue.Enqueue(functionHandle - 1);
                        }
                     }

                     ++numExpired;
                  }
                  else
                  {
                     // Ignore - crazy - an assigned function should NEVER get in the expired function list...
                     traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Assigned function in expire queue! {0}", proxyFunction);

                     // Re-insert at back of queue with current time
                     proxyFunction.AddTicks = Environment.TickCount;
                     lock (this.expiringFunctions)
                     {
                        this.expiringFunctions.Enqueue(proxyFunction);
                     }
                  }
               }
            }
            while (expiredOne);

            if (numExpired > 0)
            {
               traceSource.TraceEvent(TraceEventType.Information, 0, "CheckExpiry: Expired {0} proxy functions...", numExpired);
               this.numExpires += numExpired;
            }
         }
         catch (Exception e)
         {
            traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExpiry: Failed {0}", e);
         }
         finally
         {
            // Clearing expireThread under expireThreadLock is what FreeEmulator and CloseStub poll
            // for. It must happen before the timer is rearmed.
            lock (this.expireThreadLock)
            {
               this.expireThread = null;
            }

            // The timer is one-shot and is rearmed only here or in the blocked branch of
            // ExpireTimerCallback. This keeps the expiry pass from overlapping itself.
            this.expireTimer.Change(MethodSettingsMemoryResolver.ExpiryCheckInterval, Timeout.Infinite);
         }
      }

      /// <summary>Method to handle response for expired proxy control</summary>
      /// <param name="functionHandle">The function handle</param>
      /// <param name="controlHandle">The control handle</param>
      public void FreeNetwork(int functionHandle, int controlHandle)
      {
         lock (this.functionListLock)
         {
            // The handle is used as list index + 1; a handle outside the list is logged and ignored.
            if (functionHandle < 1 || functionHandle > this.proxyFunctionList.Count)
            {
               traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Called with out-of-range functionHandle {0} proxy list length is {1}", functionHandle, this.proxyFunctionList.Count);
            }
            else if (this.proxyFunctionList[functionHandle - 1] != null)
            {
               // The slot is freed only if the function is in the expired state and the reply
               // matches both its function handle and its control handle. A stale or mismatched
               // reply leaves the slot in place.
               if (this.proxyFunctionList[functionHandle - 1].TestActionAndJoinDirectory())
               {
                  if (this.proxyFunctionList[functionHandle - 1].CopyRegistryAndJoinDirectory(functionHandle, controlHandle))
                  {
                     this.proxyFunctionList[functionHandle - 1].FindBitmapAndJoinDirectory();

                     // Remove references to this function...
                     this.proxyFunctionList[functionHandle - 1] = null;

                     // Add the spare function list location to the queue
                     this.spareIndexQueue.Enqueue(functionHandle - 1);

                     // for stats
                     ++this.numExpiryReplies;
                  }
                  else
                  {
                     traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function or control handle wrong.");
                  }
               }
               else
               {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} has not expired!", functionHandle);
               }
            }
            else
            {
               // This may occur if the client Dies and then restarts. In that case the server
               // will have still had function location handles pointing to a now "free" block
               // from the clients "point of view"
               traceSource.TraceEvent(TraceEventType.Error, 0, "ServerHasExpiredControlFunction: Function for function handle {0} was null.", functionHandle);
            }
         }
      }

      /// <summary>Method to return the known proxy functions</summary>
      /// <param name="filter">Optional filter to apply</param>
      /// <returns>The proxy functions</returns>
      internal AssignerLib.AssignableFunction[] DisconnectTextFile(Filter<AssignerLib.AssignableFunction> filter)
      {
         lock (this.functionListLock)
         {
            // ToArray runs inside the lock, so callers get a copy rather than a live view of the
            // dictionary.
            IEnumerable<AssignerLib.AssignableFunction> functions = this.proxyFunctionDictionary.Values.AsEnumerable();
            return filter == null ? functions.ToArray() : filter(functions).ToArray();
         }
      }

      /// <summary>Method to build up a command line diagnostic builder (for server)</summary>
      /// <param name="parentCmdLevel">The builder to attach to</param>
      private void BuildCommands(CmdLevel parentCmdLevel)
      {
         CmdLevel cmdLevel = new CmdLevel(this.ViewAction.CommandLevelName, "Assigner client diagnostics");
         cmdLevel.AddCmd(new Cmd("LRass", "List remote assignments", this.ListRemoteAssignments));
         cmdLevel.AddCmd(new Cmd("RRass", "Remake remote assignments", this.RemakeRemoteAssignmentsCmd));
         cmdLevel.AddCmd(new Cmd("RPfuncs", "[async t/f] Reconnect all proxy functions.", this.ReconnectProxyFunctions));
         cmdLevel.AddCmd(new Cmd("ShowRinfo", "Show the remote server info", this.ShowRemoteInfo));
         cmdLevel.AddCmd(new PathOptionsMemoryResolver("LPfuncs", "[options] List proxy functions (case sensitive) Help for options.", null, this).Cmd);

         // Common to client and server
         this.ViewAction.AddTerminalCommands(cmdLevel);

         parentCmdLevel.AddCmd(cmdLevel);
      }

      /// <summary>Command to remake assignments on the remote server</summary>
      private void RemakeRemoteAssignmentsCmd()
      {
         this.SortControl();
      }

      /// <summary>Method to re-create controls at the server end for all functions</summary>
      private void ReconnectProxyFunctions()
      {
         // Get optional string parameter - if true then we should use async function creation
         bool useAsyncFuncCreation = false;
         // The argument is optional. With nothing left on the line, creation is in-line.
         if (!Singleton<Interp>.Instance.EndOfLine())
         {
            useAsyncFuncCreation = Singleton<Interp>.Instance.GetBoolean();
         }

         // Reconnect
         Console.WriteLine("RecreateProxyControlsForAllFunctions {0}", useAsyncFuncCreation ? "asynchronously" : "in-line");
         int startTime = Environment.TickCount;
         // All control handles are cleared first, without purging unassigned functions, so each
         // function is then recreated from a clean state.
         this.FreeEmulator(false);
         int numFunctionCalls;
         bool allOk = this.CloseStub(useAsyncFuncCreation, true, out numFunctionCalls);
         int endTime = Environment.TickCount;
         Console.WriteLine("RecreateProxyControlsForAllFunctions {0} after {1}ms", allOk ? "completed" : "FAILED", endTime - startTime);
         if (allOk)
         {
            // Some statistics
            Console.WriteLine("Reconnected {0} at {1}ms/ProxyControl.", numFunctionCalls, (float)(endTime - startTime) / numFunctionCalls);
         }
      }

      /// <summary>Method to display remote server info</summary>
      private void ShowRemoteInfo()
      {
         Console.WriteLine("Remote server info for {0}", this.ViewAction.CommandLevelName);
         this.ConnectActivity("  ");
      }

      /// <summary>Method to display the internal info of the proxy function cache</summary>
      /// <param name="indent">The prefix for each line</param>
      internal void ConnectActivity(string indent)
      {
         int proxyFunctionDictionaryCount;
         int numListLocations;
         int numListLocationsWithFunction;
         int spareIndexes;
         int numAssignments;
         int considerForExpiryCount;
         int expiringCount;
         int numFindsRemote;
         int numFindsLocal;
         int numGoodRemote;
         int numGoodReply;

         // Copy...
         lock (this.functionListLock)
         {
            proxyFunctionDictionaryCount = this.proxyFunctionDictionary.Count;
            numListLocations = this.proxyFunctionList.Count;
            numListLocationsWithFunction = this.proxyFunctionList.Count(e => e != null);
            spareIndexes = this.spareIndexQueue.Count;
         }

         lock (this.considerForExpiry)
         {
            considerForExpiryCount = this.considerForExpiry.Count;
         }

         lock (this.expiringFunctions)
         {
            expiringCount = this.expiringFunctions.Count;
         }

         lock (this.assignments)
         {
            numAssignments = this.assignments.Count;
         }

         numFindsRemote = this.numRemoteFinds;
         numFindsLocal = this.numLocalFinds;
         numGoodRemote = this.numExpires;
         numGoodReply = this.numExpiryReplies;

         // Now show
         Console.WriteLine("{0}Proxy function dictionary count [{1}]", indent, proxyFunctionDictionaryCount);
         Console.WriteLine("{0}Proxy function list length [{1}]", indent, numListLocations);
         Console.WriteLine("{0}Proxy function list locations which have a function[{1}]", indent, numListLocationsWithFunction);
         Console.WriteLine("{0}Spare index queue count [{1}]", indent, spareIndexes);
         Console.WriteLine("{0}Proxy functions considered for expiry [{1}]", indent, considerForExpiryCount);
         Console.WriteLine("{0}Expiring functions [{1}]", indent, expiringCount);
         Console.WriteLine("{0}Total expiries [{1}] Total expiry replies [{2}]", indent, numGoodRemote, numGoodReply);
         Console.WriteLine("{0}Proxy functions which are not assigned [{1}]", indent, this.CountUnassignedFunctions());
         Console.WriteLine("{0}Number of remote finds [{1}]", indent, numFindsRemote);
         Console.WriteLine("{0}Number of local finds [{1}]", indent, numFindsLocal);
         // Ticks are converted to ms using Stopwatch.Frequency / 1000. At a frequency of
         // 10,000,000, 50,000 ticks make 5 ms. With zero finds, the float division gives NaN.
         Console.WriteLine("{0}Average time for remote find [{1}ms]", indent, this.remoteFindTicks / (Stopwatch.Frequency / 1000.0F) / numFindsRemote);
         Console.WriteLine("{0}Average time for local find [{1}ms]", indent, this.localFindTicks / (Stopwatch.Frequency / 1000.0F) / numFindsLocal);
         Console.WriteLine("{0}Total time for remote finds [{1}ms]", indent, this.remoteFindTicks / (Stopwatch.Frequency / 1000.0F));
         Console.WriteLine("{0}Total time for local finds [{1}ms]", indent, this.localFindTicks / (Stopwatch.Frequency / 1000.0F));
         Console.WriteLine("{0}Remote assignments [{1}]", indent, numAssignments);
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Gets the AssignerClient Interface.
      /// </summary>
      internal AssignerLib.AssignerClient ViewAction
      {
         get
         {
            return this.assignerClient;
         }
      }

      #endregion

      #region Other

      public override string ToString()
      {
         // The counts are read without taking their locks, so they are only approximate.
         return this.ViewAction.CommandLevelName + ": Connected=" + (this.assignerClient.ChangeGroup() ? "Yes" : "No") + " Proxies=" + this.proxyFunctionList.Count + " Assignments=" + this.assignments.Count;
      }

      #endregion

      /// <summary>
      /// This holds the last function and location asked for each control. The control id never
      /// changes, but the other two are overwritten on reassignment.
      /// </summary>
      private class RemoteAssignment
      {
         #region Constructors and Destructors

         public RemoteAssignment(ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
         {
            this.controlId = controlId;
            this.FunctionId = functionId;
            this.FunctionLocation = functionLocation;
         }

         #endregion

         #region Public Properties

         public ControlId ControlId
         {
            get
            {
               return this.controlId;
            }
         }

         public FunctionId FunctionId
         {
            get
            {
               return this.functionId;
            }

            set
            {
               this.functionId = value;
            }
         }

         public AssignerFunctionLocation FunctionLocation
         {
            get
            {
               return this.functionLocation;
            }

            set
            {
               this.functionLocation = value;
            }
         }

         #endregion

         #region Public Methods and Operators

         public void CopyResource()
         {
            Console.WriteLine("[{0}] <-> [{1} {2}]", this.ControlId, this.FunctionId, this.FunctionLocation);
         }

         #endregion

         #region Fields

         /// <summary>The control which has an assignment as key</summary>
         private readonly ControlId controlId;

         /// <summary>The function which has an assignment asked for as value</summary>
         private FunctionId functionId;

         private AssignerFunctionLocation functionLocation;

         #endregion
      }

      /// <summary>
      /// Class to wrap a proxy function with a reference to the time it was added to the considered for expiry map
      /// </summary>
      private class ProxyFunctionTimeout
      {
         #region Constructors and Destructors

         /// <summary>
         /// Initializes a new instance of the <see cref="ProxyFunctionTimeout"/> class.
         /// </summary>
         /// <param name="proxyFunction">The proxy function, the add time is the time of creation</param>
         public ProxyFunctionTimeout(ActionDesignerMemoryResolver proxyFunction)
         {
            this.proxyFunction = proxyFunction;
            // The add time is the creation time, in Environment.TickCount milliseconds.
            // FindTemplate copies the original value over it when it takes a snapshot.
            this.AddTicks = Environment.TickCount;
         }

         #endregion

         #region Public Properties

         /// <summary>Gets the proxy function associated with this timeout</summary>
         public ActionDesignerMemoryResolver ProxyFunction
         {
            get
            {
               return this.proxyFunction;
            }
         }

         /// <summary>Gets or sets the tick count (in ms) at which the function was added</summary>
         public int AddTicks { get; set; }

         #endregion

         #region Public Methods and Operators

         /// <summary>Gets a human-readable string rep of the object</summary>
         /// <returns>The value</returns>
         public override string ToString()
         {
            return "Add Time: " + this.AddTicks + " Function:[" + this.ProxyFunction + "]";
         }

         #endregion

         #region Fields

         /// <summary>The proxy function associated with this timeout</summary>
         private readonly ActionDesignerMemoryResolver proxyFunction;

         #endregion
      }

      #region Constants

      private const int ReconnectScanInterval = 1;

      /// <summary>Max time to wait for re-establishing functions on the server...</summary>
      private const int MaxReconnectWaitTime = 30000;

      /// <summary>The minimum time to keep in the considered for expiry cache.</summary>
      private const int MinConsiderForExpiryTime = 10000;

      /// <summary>The delay before the first expiry check.</summary>
      private const int InitialExpiryDelay = 60000;

      /// <summary>The time between expiry checks.</summary>
      private const int ExpiryCheckInterval = 10000;

      #endregion

      #region Fields

      /// <summary>The ns connected client interface.</summary>
      private readonly AssignerLib.AssignerClient assignerClient;

      /// <summary>The proxy function list (actual functions).</summary>
      /// <remarks>
      /// Entries are marked as empty/null when a function expires and the location is re-used when required.
      /// </remarks>
      private readonly List<ActionDesignerMemoryResolver> proxyFunctionList = new List<ActionDesignerMemoryResolver>();

      /// <summary>The proxy function dictionary (for quick lookup by FunctionId).</summary>
      private readonly Dictionary<UInt64, ActionDesignerMemoryResolver> proxyFunctionDictionary = new Dictionary<UInt64, ActionDesignerMemoryResolver>();

      /// <summary>The spare function index queue (free entries in the proxy function list).</summary>
      private readonly Queue<int> spareIndexQueue = new Queue<int>();

      /// <summary>The assignment map: a mapping of control to function for all outstanding assignments</summary>
      private readonly Dictionary<UInt64, RemoteAssignment> assignments = new Dictionary<UInt64, RemoteAssignment>();

      /// <summary>The proxy functions which are being expired</summary>
      /// <remarks>The timeouts must all be the same to ensure the queue is sorted!!</remarks>
      private readonly Queue<ProxyFunctionTimeout> expiringFunctions = new Queue<ProxyFunctionTimeout>();

      /// <summary>The proxy functions which are not assigned - we hang around for a bit before deleting them</summary>
      private readonly Dictionary<UInt64, ProxyFunctionTimeout> considerForExpiry = new Dictionary<UInt64, ProxyFunctionTimeout>();

      /// <summary>Lock object for controlling access to the *list* but not the contents of the function for thread-safety</summary>
      private readonly object functionListLock = new object();

      private readonly object expireThreadLock = new object();

      /// <summary>The proxy function expire wheel timer.</summary>
      private readonly System.Threading.Timer expireTimer;

      /// <summary>The thread to check for expiries</summary>
      private Thread expireThread;

      private bool blockExpiry;

      // Statistics section

      /// <summary>The total stopwatch ticks spent on remote finds.</summary>
      private long remoteFindTicks;

      /// <summary>The total stopwatch ticks spent on local finds.</summary>
      private long localFindTicks;

      /// <summary>The total number of expired proxy functions.</summary>
      private int numExpires;

      /// <summary>The number of remote finds executed</summary>
      private int numRemoteFinds;

      /// <summary>The number of local finds executed</summary>
      private int numLocalFinds;

      /// <summary>The number of expiry replies from the server.</summary>
      private int numExpiryReplies;

      #endregion

      #region Static Fields

      /// <summary>The trace filter.</summary>
      private static SeverityTraceSource traceSource;

      #endregion
   }
}
