using System;
using System.Diagnostics;
using System.Threading;
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using Thread = System.Threading.Thread;

#pragma warning disable 1570 //  XML comment has badly formed XML
#pragma warning disable 1572 //  XML comment has a param tag, but there is no parameter by that name
#pragma warning disable 1573 //  Parameter has no matching param tag in the XML comment (but other parameters do)

namespace EventManagement
{
    /// <summary>
    ///     This derived class implements a check that an rule (taking a message) is not firing
    ///     too fast, since firing one basically turns on a big thread architecture, which if running
    ///     the rule, could thrash the entire server.
    ///     Midi controller with 40+ pots is a good example of what to avoid.  Using
    ///     a fader input is much better, as they produce smoother continuous changes, and lower overall
    ///     message rates.
    /// </summary>
    public abstract class CommandFactoryRegistryTree : ProcessStreamRegistryTree
    {
        /// <summary>
        ///     The maximum number of times a rule can fire in the EventTimeout time period.
        /// </summary>
        private const int MaxFire = 50;

        /// <summary>
        /// MaxDepth and MaxPoll are not read in this class.
        /// </summary>
        private const int MaxDepth = 4;

        private const int MaxPoll = 50;

        /// <summary>
        ///     The time (in ms) the monitor thread waits for a signal.
        /// </summary>
        private const int EventTimeout = 1000;

        // current fire count.
        private int lastOptions;

        // whether we are in throttled mode where the rule is restricted from firing.
        private bool nextWrapper;

        // timestamp (in ms) of the last decrement of the fire count.
        private ulong rootWrapper;
        /// <summary>
        /// Timestamp of the previous call, used to time how long the source has been quiet while
        /// throttled.
        /// </summary>
        private ulong childId;

        // whether we want the thread to stop running.
        private bool outputInstance;

        // lock guarding the fire count.
        private readonly object outputList = new object();
        /// <summary>
        /// Signalled by ResolveDirectory and consumed by the monitor thread. Because it
        /// auto-resets, several signals before a wait count as one.
        /// </summary>
        private readonly AutoResetEvent activeVariable = new AutoResetEvent(false);
        private static readonly SeverityTraceSource lockSet = new SeverityTraceSource("EventSourceHost", true);

        #region Instance life.

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="eventSource">The logical server number to which to connect this rule's source.</param>
        /// <param name="mnemonic">The logical control number to which to connect this rule's source.</param>
        protected CommandFactoryRegistryTree(int eventSource, int mnemonic) : base(eventSource, mnemonic)
        {
            // start the thread that checks the fire rate of the rule.

            Thread thread = new Thread(MonitorProcess);
            // A background thread lets the process exit even if FindMenu is never called.
            thread.IsBackground = true;
            thread.Name = "EventSourceHost Source Status Changed Thread";

            Utils.StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();
        }

        /// <see cref="ProcessStreamRegistryTree.FindMenu" />
        public override void FindMenu()
        {
            // The monitor loop checks this flag and exits within one EventTimeout wait of it being
            // set.
            outputInstance = true;
            base.FindMenu();
        }

        #endregion

        #region Derived only methods
        /// <summary>
        ///     Helper Method - computes the affected Event name and (server,control) pair
        ///     for internal use only.  Is called by BatchBuildProject().
        /// </summary>
        /// <param name="eventName">The Name of the offending Event.</param>
        /// <param name="sourceName">The (Server,Control) pair of the source of the offending rule.</param>
        private void CleanPane(out string Eventname, out string sourcename)
        {
            // Used only to build the warning and trace text. The control number is shown 1-based,
            // or "-" when it is unknown.
            SymbolRegistryTree ruleSource = Singleton<EventManager>.Instance.ChangeEditorAndTestStream(urlList);

            int? controlNumber = ruleSource.SourceManager.SplitStore(cancelInitialized);

            Eventname = ruleSource.ExtractBuilder;
            sourcename = (controlNumber.HasValue ? (controlNumber + 1).ToString() : "-");
        }

        /// <summary>
        ///     Checks source to see if it is firing too often. If it is, takes appropriate action.
        /// </summary>
        private void BatchBuildProject()
        {
            // Time in milliseconds, used for both the leak rate and the quiet-time check.
            ulong windowsTime = Utils.DialogScopeStubLoader.ConnectWindow;

            if (!nextWrapper)
            {
                lock (outputList)
                {
                    ++lastOptions;

                    // Divide windowsTime difference between last call and this call by
                    // pre-determined interval for decrement. If interval not yet up, the
                    // divisor will be zero and we ignore it and continue working with current value.
                    ulong deltaTime = windowsTime - rootWrapper;
                    // The count leaks at MaxFire per EventTimeout, that is 50 per 1000 ms, one per
                    // 20 ms. Example: 45 ms since the last decrement gives 45*50/1000 = 2. The
                    // time mark is only moved on when at least one is removed, so short gaps add
                    // up.
                    int decrement = (int) (deltaTime*MaxFire/EventTimeout);
                    if (decrement > 0)
                    {
                        lastOptions -= decrement;
                        rootWrapper = windowsTime;
                    }

                    // The count never goes below zero, even after a long silence.
                    lastOptions = Math.Max(lastOptions, 0);
                }

                // Throttling begins once the count goes over 50, meaning more than about 50 fires
                // per second sustained beyond the leak.
                if (lastOptions > MaxFire)
                {
                    // While throttled, the count is not updated.
                    nextWrapper = true;

                    CleanPane(out string Eventname, out string sourcename);
                    StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(
                        new WarningMsgEventArgs("Event \"" + Eventname + "\", Source " + sourcename + " firing too often and now being restricted.", 15));

                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information,
                                     0,
                                     "EventSourceHost:CheckStatusChangeRate throttling input from source {0} for Event {1} as it's firing too often.",
                                     sourcename,
                                     Eventname);
                }
            }
            else
            {
                // Throttling ends only after more than 1000 ms with no fire at all. Any fire
                // during throttling restarts this wait, because childId is updated on every call.
                ulong delay = windowsTime - childId;
                if (delay > EventTimeout)
                {
                    nextWrapper = false;

                    CleanPane(out string Eventname, out string sourcename);

                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information,
                                     0,
                                     "EventSourceHost:CheckStatusChangeRate cancelled throttling of source {0} for Event {1}.",
                                     sourcename,
                                     Eventname);
                }
            }


            // Updated on every call, throttled or not.
            childId = windowsTime;
        }

        /// <summary>
        /// Sealed so that every derived source goes through the rate check before its message is
        /// passed on.
        /// </summary>
        protected sealed override void ResolveDirectory()
        {
            // Called by typed rule, before it passes along it's message via FireSource ActionList.
            BatchBuildProject();

            // soon as this is seton Thraed callback will notice and act.
            activeVariable.Set();
        }

        /// <summary>
        ///     This thread runs until the rule is disposed.  It waits for the event to be
        ///     signalled and then passes the change on to the base class.
        /// </summary>
        private void MonitorProcess()
        {
            Utils.StoreEventArgsStubLoader.QuoteOptions();

            // Exceptions are traced and the loop keeps going, so one failing rule does not stop
            // its monitor.
            while (!outputInstance)
            {
                try
                {
                    // timed wait the event. We timed out, otherwise we'd have been signaled. if we're
                    // doing the other wait then fall through and do a decrement.
                    if (activeVariable.WaitOne(EventTimeout))
                    {
                        // Runs the base behaviour on this thread, away from the thread that fired.
                        base.ResolveDirectory();

                        if (nextWrapper)
                        {
                            // During throttled mode, don't allow more frame updates than 4 times per second.
                            Thread.Sleep(250);
                        }
                    }
                }
                catch (Exception e)
                {
                    lockSet.TraceEvent(TraceEventType.Error,
                                     0,
                                     "Exception thrown in SourceStatusChangedThread: {0}",
                                     e);
                }
            }
        }

        #endregion
        #region Nested classes

        /// <summary>
        /// Protobuf subtype tags 100 to 105 identify the stored record types and must not be
        /// renumbered or reused.
        /// </summary>
        [ProtoContract]
        [ProtoInclude(100, typeof (ViewTreeRegistryTree.ContextServiceRegistryTree))]
        [ProtoInclude(101, typeof (ControlSerializerRegistryTree.ConditionSetRegistryTree))]
        [ProtoInclude(102, typeof (ProcessInvokerRegistryTree.ContextSetRegistryTree))]
        [ProtoInclude(103, typeof (PluginSerializerRegistryTree.MemoryOptionsRegistryTree))]
        [ProtoInclude(104, typeof (ViewSiteRegistryTree.BuilderEditorRegistryTree))]
        [ProtoInclude(105, typeof (ConnectionSerializerRegistryTree.ConditionFactoryRegistryTree))]
        public abstract class DatabaseAttributeRegistryTree : ProcessStreamRegistryTree.MenuItemAttributeRegistryTree
        {
            #region Instance lifetime

            protected DatabaseAttributeRegistryTree()
            {
            }

            /// <see cref="ProcessStreamRegistryTree.MenuItemAttributeRegistryTree.#ctor(System.Int32,System.Int32)" />
            protected DatabaseAttributeRegistryTree(int eventSource, int mnemonic) : base(eventSource, mnemonic)
            {
            }

            #endregion
        }

        #endregion
    }
}
