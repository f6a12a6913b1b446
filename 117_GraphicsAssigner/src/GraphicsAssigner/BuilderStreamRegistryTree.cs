/*
 * Selects a function group for one control group from two kinds of control input: a source control
 * that reports a regularity and regular number, and a set of switch controls that each map to a
 * function name. The event handlers update shared fields under stateLock and call QueueUpdate.
 * QueueUpdate takes a snapshot of test mode, function name, regularity and regular into a
 * PendingState under pendingLock, then signals an AutoResetEvent. A background thread wakes on
 * that signal and copies the snapshot. It uses the fixed test values while test mode is on, then
 * navigates the control group to the resulting FunctionGroupId. Because the event auto-resets,
 * several updates queued before the thread wakes collapse into one navigation that uses the latest
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class BuilderStreamRegistryTree
    {
        private readonly EventAssignerControl sourceControl;
        private readonly object stateLock = new object();

        private readonly AssignerGroups.RegistryTree controlGroup;
        private readonly object pendingLock = new object();
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
        /// <summary>
        /// Each switch control created in the constructor maps to the value of its categoryID
        /// entry. That value, not the key, becomes selectedFunctionName when the switch fires.
        /// </summary>
        private readonly Dictionary<EventAssignerControl, string> switchFunctions = new Dictionary<EventAssignerControl, string>();
        private AssignerRegularity currentRegularity;
        private int currentRegular;
        private string selectedFunctionName;
        private readonly string testFunctionName;
        private readonly int testRegular;
        private readonly AssignerRegularity testRegularity;
        /// <summary>
        /// Written only inside pendingLock by QueueUpdate, and read by the assign thread only as a
        /// copy taken inside the same lock.
        /// </summary>
        private PendingState pending;
        private bool inTestMode;

        /// <summary>
        /// The last three parameters supply the function name, regularity and regular that replace
        /// live input while test mode is on. If MenuService finds no control group for the id built
        /// from the first four parameters, an ArgumentException is thrown before the thread starts
        /// or any control is assigned.
        /// </summary>
        public BuilderStreamRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, NetworkFunctionId userDataID, Dictionary<string, string> categoryID,
            string keywordsCount, AssignerRegularity queryCache, int containerCollection)
        {
            testFunctionName = keywordsCount;
            testRegularity = queryCache;
            testRegular = containerCollection;

            var controlGroupId = new ControlGroupId(urlList, cancelInitialized, parentVersion, childUrl);
            controlGroup = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);
            if (controlGroup == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("TileSwitchedSelectedPathGroupAssigner: Cannot find control group " + controlGroupId);
            }

            // The thread is started before any control is created or assigned. As a background
            // thread, it does not keep the process alive.
            var thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = string.Format("TileSwitchedSelectedPathGroupAssigner {0} Assign Thread", urlList)
            };
            StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            sourceControl =
                new EventAssignerControl("SwitchGroupAssigner" + userDataID.Name, AssignerRegularity.ControlLogic, 0, 0);
            sourceControl.DisplayChanged += OnSourceChanged;
            // The source control is bound to the userDataID function at that function's own
            // location. Its DisplayChanged events carry the regularity and regular used for
            // navigation.
            Assigner.TheAssigner.AssignById(sourceControl.Id, AssignerControlLocation.LocalLocal, userDataID,
                userDataID.Location);

            foreach (var pair in categoryID)
            {
                var functionName = pair.Key;
                var controlName = functionName + "Control";

                // For an entry "A" → "B", a control named "AControl" is bound to the ControlSwitch
                // function "A". When it reports Success, selectedFunctionName becomes "B".
                var eventAssignerControl = new EventAssignerControl(controlName, AssignerRegularity.ControlLogic, 0, 0);
                switchFunctions.Add(eventAssignerControl, pair.Value);
                eventAssignerControl.DisplayChanged += OnSwitchChanged;

                Assigner.TheAssigner.AssignById(eventAssignerControl.Id, AssignerControlLocation.LocalLocal,
                    new FunctionId(functionName, AssignerRegularity.ControlSwitch, 0, 0),
                    AssignerFunctionLocation.LocalLocal);
            }
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TileSwitchedSelectedPathGroupAssigner", true);

        public bool InTestMode
        {
            get => inTestMode;
            set => inTestMode = value;
        }

        public void ResolveDockingPane(bool urlList)
        {
            // Queues an update only when the flag actually changes, so repeating the current value
            // does nothing.
            if (InTestMode == urlList)
            {
                return;
            }

            InTestMode = urlList;

            QueueUpdate();
        }

        private void OnSourceChanged(object sender, ValueEventArgs e)
        {
            if (!(e is RegularityRegularValueEventArgs v))
            {
                return;
            }

            // Repeats of the values already held are dropped before locking, so they queue no
            // extra navigation.
            if (v.Regularity == currentRegularity && v.Regular == currentRegular) return;

            lock (stateLock)
            {
                currentRegularity = v.Regularity;
                currentRegular = v.Regular;
            }

            QueueUpdate();
        }


        private void OnSwitchChanged(object sender, ValueEventArgs e)
        {
            if (!(e is LedValueEventArgs v))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Received unsupported switch control input type: {0}", e.GetType());
                return;
            }

            // Only a Success status selects a function; every other status is ignored without
            // logging.
            if (v.LedStatus != LedStatus.Success)
            {
                return;
            }

            if (!(sender is EventAssignerControl asEventAssignerControl))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Received switch control input from unknown control type: {0}", sender.GetType());
                return;
            }

            // The lookup is by control instance, so only controls this constructor created and
            // registered can select a function.
            if (!switchFunctions.TryGetValue(asEventAssignerControl, out var name))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Received switch control input from unregistered control {0}", asEventAssignerControl);
                return;
            }

            lock (stateLock)
            {
                selectedFunctionName = name;
            }

            QueueUpdate();
        }

        private void QueueUpdate()
        {
            // All four inputs are copied together, so the thread never sees a function name from
            // one update paired with a regularity from another.
            lock (pendingLock)
            {
                pending.testMode = InTestMode;
                pending.functionName = selectedFunctionName;
                pending.regularity = currentRegularity;
                pending.regular = currentRegular;
            }
            updateEvent.Set();
        }

        private void AssignThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            var state = new PendingState();

            // WaitOne blocks until QueueUpdate signals. It returns true each time, so the loop
            // runs for the life of the process.
            while (updateEvent.WaitOne())
            {
                try
                {

                    lock (pendingLock)
                    {
                        state.CopyFrom(pending);
                    }

                    string functionName;
                    AssignerRegularity assignerRegularity;
                    int regular;
                    // In test mode the live selection is ignored and the constructor's test values
                    // are used instead.
                    if (state.testMode)
                    {
                        functionName = testFunctionName;
                        assignerRegularity = testRegularity;
                        regular = testRegular;
                    }
                    else
                    {
                        functionName = state.functionName;
                        assignerRegularity = state.regularity;
                        regular = state.regular;
                    }

                    // Navigation is skipped until a function name exists and a non-Null source
                    // regularity has arrived. This check reads the snapshot's regularity even in
                    // test mode.
                    if (functionName == null || state.regularity == AssignerRegularity.Null)
                    {
                        continue;
                    }

                    var funcId = new FunctionGroupId(functionName, assignerRegularity, regular, 0);
                    Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroup, funcId);
                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the loop goes back to waiting, so one failed
                    // navigation does not stop later updates.
                    traceSource.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        /// <summary>
        /// Passed by value. CopyFrom overwrites every field, so the thread's copy fully reflects
        /// the latest pending values.
        /// </summary>
        private struct PendingState
        {
            public bool testMode;
            public string functionName;
            public int regular;
            public AssignerRegularity regularity;

            public void CopyFrom(PendingState other)
            {
                testMode = other.testMode;
                functionName = other.functionName;
                regular = other.regular;
                regularity = other.regularity;
            }
        }
    }
}
