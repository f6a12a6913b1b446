/*
 * Three event-source hosts each turn a different input into a current status and save or restore
 * their settings as protobuf mementos and as settings event args. The first hooks a cue's output
 * action by swapping its DoFire delegate. On each fire it sets a pulse status on a pool thread,
 * then forwards the call to the delegate it replaced. The second assigns assigner controls to a
 * network function and reports true while any of them shows an LED that is not off. The third
 * registers a GPI destination with the local trigger registry and maps GPI state changes to status
 * through a configured action and an inversion flag. Update or Build calls Destroy first, so hooks
 * and registrations from the previous settings are removed before new ones are made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using ProtoBuf;

using PRIRORA.Severity;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;

namespace EventManagement
{
    #region StoreTableSymbolSite

    /// <summary>
    /// Host bound to one output action, picked by the pair firstPath and timerDisposed, that sets a
    /// pulse status each time that action fires.
    /// </summary>
    internal class ImageListSymbolSite : EventSourceHost
    {
        // fields

        protected int firstPath = 0;
        /// <summary>
        /// Second half of the lookup key passed to FindOutputAction together with firstPath; both
        /// are replaced only through CloneEmulator.
        /// </summary>
        protected int timerDisposed = 0;
        /// <summary>
        /// Output action whose DoFire is currently replaced by CheckNetwork; null when the lookup
        /// found nothing or after Destroy.
        /// </summary>
        protected OutputAction rootCategory;
        /// <summary>
        /// DoFire delegate the action had before it was hooked; Destroy writes it back, and
        /// DisposeGroup calls it after each real fire so the action keeps its own behaviour.
        /// </summary>
        private OutputAction.DoFireFn syncObjectCache = null;
        /// <summary>
        /// Single delegate to DisposeGroup, built once in the constructor; real fires pass a
        /// session value, test triggers pass null.
        /// </summary>
        private readonly Action<int?> caption;
        /// <summary>
        /// Static trace source shared by all instances, used only to report exceptions caught in
        /// DeployRegistry.
        /// </summary>
        private static readonly SeverityTraceSource dataEnabled = new SeverityTraceSource("CueOutputActionEventSourceHost");

        #region Construction

        public ImageListSymbolSite(int activeSession, int parentLock, SeverityTraceSource optionsCache)
            : base(activeSession, parentLock, optionsCache)
        {
            caption = new Action<int?>(DisposeGroup);
        }


        #endregion // Construction

        #region Implementation of abstract members of EventSource (or its base classes)


        protected override string DebugTracableTypeName
        {
            get { return "CueOutputActionEventSourceHost"; }
        }

        #endregion // Implementation of abstract members of EventSource (or its base classes)

        /// <summary>
        /// Gets the type of Output Action that is Detected
        /// </summary>
        public int ShowProject
        {
            get { return this.firstPath; }
        }

        /// <summary>
        /// Gets the Id of the Output Action that is Detected
        /// </summary>
        public int SplitXmlFile
        {
            get { return this.timerDisposed; }
        }

        /// <summary>
        /// Resolves the key through the EventManager singleton's provider; with no provider it
        /// returns null, so Update hooks nothing and status never changes from fires.
        /// </summary>
        protected OutputAction FormatSymbol()
        {
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(this.firstPath, this.timerDisposed);
            }
            return null;
        }

        #region Implementation of abstract members of EventModuleHost (or its base classes)

        protected override void Update()
        {
            // Destroy must run first: it restores the previously hooked action and clears
            // syncObjectCache, so the capture below sees the action's own delegate, not
            // CheckNetwork.
            Destroy();
            base.Update();

            this.rootCategory = FormatSymbol();
            if (rootCategory != null)
            {
                // After Destroy this is always null, so the check only matters if Update is
                // entered without that reset.
                if (this.syncObjectCache == null)
                {
                    syncObjectCache = this.rootCategory.DoFire;
                }
                // The cue's output action is hooked by replacing its DoFire delegate. Destroy puts
                // the original back and clears it first, so repeated Updates never capture this
                // class's own handler as the original.
                this.rootCategory.DoFire = new OutputAction.DoFireFn(this.CheckNetwork);
            }
        }

        public override void Destroy()
        {
            if (this.rootCategory != null)
            {
                // Puts the saved delegate back before the references are dropped; without this the
                // action would keep calling into a host that is no longer bound to it.
                this.rootCategory.DoFire = this.syncObjectCache;
                this.rootCategory = null;
                this.syncObjectCache = null;
            }
            base.Destroy();
        }

        public override void InvokeTest(bool on)
        {
            // Only the "on" test does anything; it passes null, so a pulse status is set but the
            // real action's delegate is not called.
            if (on)
            {
                this.caption.Invoke(null);
            }
        }

        #endregion // Implementation of abstract members of EventModuleHost (or its base classes)

        /// <summary>
        /// Runs on a pool thread started by DisposeGroup, names the thread for debugging and sets a
        /// pulse status rather than a true/false value.
        /// </summary>
        private void DeployRegistry()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");

                SetCurrentStatus(new EventStatusPulseValueEventArgs());
            }
            catch (Exception e)
            {
                // Exceptions are traced, then rethrown only when the process is set to terminate
                // on unhandled exceptions; otherwise the pulse is lost silently.
                dataEnabled.TraceEvent(TraceEventType.Error, 0, "ThreadCallback: Exception: {0}", e.ToString());
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                // Clears the thread name in every path, including the rethrow, because pool
                // threads are reused.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Replacement for DoFire: takes the same int argument and hands it on as a non-null value
        /// so DisposeGroup forwards it.
        /// </summary>
        private void CheckNetwork(int activeSession)
        {
            this.caption.Invoke(activeSession);
        }

        private void DisposeGroup(int? activeSession)
        {
            // Fire-and-forget: the status pulse runs asynchronously, so it may happen before or
            // after the original delegate below returns.
            Task.Run(this.UncheckBuilder);

            // The original action runs only for real fires that carry a session value and only if
            // a delegate was captured.
            if ((this.syncObjectCache != null) && (activeSession.HasValue))
            {
                this.syncObjectCache(activeSession.Value);
            }
        }

        /// <summary>
        /// Rebinds to a new key; when both values equal the current ones nothing happens, so
        /// repeated configuration with the same cue keeps the existing hook and avoids a redundant
        /// unhook and rehook.
        /// </summary>
        public void CloneEmulator(int activeSession, int parentLock)
        {
            if ((this.firstPath != activeSession) || (this.timerDisposed != parentLock))
            {
                // Unhooks the old action before the key changes, because afterwards FormatSymbol
                // could no longer reach it through the old key.
                Destroy();
                this.firstPath = activeSession;
                this.timerDisposed = parentLock;
                this.UpdateIfAllowed();
            }
        }

        #region Overrides of EventModuleHost

        /// <span class="code-SummaryComment"><summary></span>
        /// Update local members from <c>memento</c>::EventModuleHostMemento.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><param name="memento">Module host memento to configure local components from</param></span>
        /// <span class="code-SummaryComment"><param name="owner">Event configuring this component</param></span>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            // Only this host's own memento type carries the key; other memento types leave the
            // binding unchanged.
            StoreTableSymbolSite memeto = memento as StoreTableSymbolSite;
            if (memeto != null)
            {
                this.CloneEmulator(memeto.CopyForm, memeto.AddOutline);
            }
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Update local members from <c>args</c>::EventModuleSettingsValueEventArgs.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><param name="args">Event-args with updated properties</param></span>
        /// <span class="code-SummaryComment"><param name="owner">Event configuring this component</param></span>
        public override void ConfigureFromEventArgs(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            // CueUniqueId becomes firstPath and OutputActionIndex becomes timerDisposed, the same
            // order the lookup uses.
            PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs memeto = args as PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs;
            if (memeto != null)
            {
                this.CloneEmulator(memeto.CueUniqueId, memeto.OutputActionIndex);
            }
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Returns EventModuleHostMemento of current state.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><returns></span>
        /// Instance of EventModuleHostMemento.
        /// <span class="code-SummaryComment"></returns></span>
        public override EventModuleHostMemento CreateMemento()
        {
            // The memento keeps routing ids, both key values and the ignored-status flag; current
            // status is not saved.
            return new StoreTableSymbolSite(this.m_eventRoutingId, this.m_parentRoutingId,
                                            this.firstPath, this.timerDisposed, this.SourceStatusIsIgnored);
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Returns EventModuleSettingsValueEventArgs of current state.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><returns></span>
        /// Instance of EventModuleSettingsValueEventArgs.
        /// <span class="code-SummaryComment"></returns></span>
        public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId,
                                                                                    this.IsEnabled, this.CurrentStatusBool,
                                                                                    this.firstPath, this.timerDisposed, this.SourceStatusIsIgnored);
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Returns EventModuleSettingsValueEventArgs of current state for duplicating the current memento.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><returns></span>
        /// Instance of EventModuleSettingsValueEventArgs.
        /// <span class="code-SummaryComment"></returns></span>
        public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Duplication sends 0 for both key values, so a duplicated event is not bound to the
            // same output action as this one.
            return new PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId,
                                                                                    this.IsEnabled, this.CurrentStatusBool,
                                                                                    0, 0, this.SourceStatusIsIgnored);
        }

        #endregion

        /// <summary>
        /// Parameterless wrapper so the method group can be passed to Task.Run.
        /// </summary>
        private void UncheckBuilder()
        {
            this.DeployRegistry();
        }

        /// <summary>
        /// Protobuf memento for the output-action key; the member numbers identify the fields in
        /// stored data and must stay fixed for old data to load.
        /// </summary>
        [ProtoContract]
        public class StoreTableSymbolSite : EventSourceHostMemento
        {
#pragma warning disable 169, 414

            [ProtoMember(1)]
            private readonly int versionAvailable;
            [ProtoMember(2)]
            private readonly int previousOptions;
#pragma warning restore 169, 414
            /// <summary>
            /// Parameterless constructor needed for protobuf deserialization; fields then come from
            /// the serialized members.
            /// </summary>
            public StoreTableSymbolSite()
            {
            }

            #region StoreTableSymbolSite Members

            /// <summary>
            /// The first two arguments go to the base as routing ids; the base also receives the
            /// ignored flag and two false flags.
            /// </summary>
            public StoreTableSymbolSite(int activeSession, int parentLock, int optionsCache,
                int managerCollection, bool valuesPosition)
                : base(activeSession, parentLock, valuesPosition, false, false)
            {
                this.versionAvailable = optionsCache;
                this.previousOptions = managerCollection;
            }

            public int CopyForm
            {
                get { return this.versionAvailable; }
            }

            public int AddOutline
            {
                get { return this.previousOptions; }
            }

            #endregion // FunctionEventSourceMemento Members
        }

    }

    #endregion StoreTableSymbolSite

    #region FormLoaderSymbolSite

    /// <summary>
    /// Host that follows one network function through the assigner and reports true while any of
    /// its assigned controls shows an LED that is not off.
    /// </summary>
    internal class StreamTreeSymbolSite : EventSourceHost
    {
        /// <summary>
        /// Used both as the trace type name and as the prefix of each control id, so regular 3
        /// gives the id "FunctionEventSourceHost3".
        /// </summary>
        private const string severityMap = "FunctionEventSourceHost";

        #region Fields
        /// <summary>
        /// Function to follow; null, or None for regularity or location, means Update assigns no
        /// controls.
        /// </summary>
        protected PRIRORA.NetworkTypes.NetworkFunctionId lastUrl = null;
        /// <summary>
        /// Display name, only carried through mementos and settings args.
        /// </summary>
        protected string valuesID = null;
        /// <summary>
        /// When true, Update assigns one control for every regular of the function's regularity
        /// instead of only lastUrl.Regular.
        /// </summary>
        protected bool nameCount = false;

        /// <summary>
        /// Controls created by the last Update; Destroy unsubscribes and releases each and empties
        /// the list.
        /// </summary>
        protected List<PRIRORA.AssignerLib.EventAssignerControl> cancelInitialized = new List<PRIRORA.AssignerLib.EventAssignerControl>();
        /// <summary>
        /// Ids of controls whose LED is currently not off; status is true exactly while this list
        /// is non-empty.
        /// </summary>
        protected List<PRIRORA.NetworkTypes.ControlId> urlMap = new List<PRIRORA.NetworkTypes.ControlId>();

        /// <summary>
        /// Lock object guarding both lists, since display callbacks can arrive while Update or
        /// Destroy is running.
        /// </summary>
        private object lineCache = new Object();
        #endregion // Fields

        #region Construction

        public
        StreamTreeSymbolSite(int activeSession, int parentLock, SeverityTraceSource optionsCache)
            : base(activeSession, parentLock, optionsCache)
        {
        }

        #endregion // Construction

        #region Implementation of abstract members of EventSource (or its base classes)

        protected override string DebugTracableTypeName { get { return severityMap; } }

        #endregion // Implementation of abstract members of EventSource (or its base classes)

        #region Implementation of abstract members of EventModuleHost (or its base classes)

        protected override void Update()
        {
            // Destroy first so controls from the previous function id are unassigned before new
            // ones are added.
            Destroy();
            base.Update();

            lock (this.lineCache)
            {
                // All three conditions are needed; if any fails the host keeps no controls and its
                // status only changes through tests.
                if ((lastUrl != null) && (lastUrl.Regularity != PRIRORA.NetworkTypes.AssignerRegularity.None) && (lastUrl.Location != PRIRORA.NetworkTypes.AssignerFunctionLocation.None))
                {
                    int regular = lastUrl.Regular;

                    IEnumerable<int> regulars;
                    if (!nameCount)
                    {
                        regulars = new[] { regular };
                    }
                    else
                    {
                        regulars = PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(lastUrl.Regularity);
                    }

                    // With one regular this loop runs once using lastUrl itself; with all regulars
                    // each pass builds its own function id.
                    foreach (int otherRegular in regulars)
                    {
                        // The copy keeps name, regularity, index and location and only swaps the
                        // regular, so each control follows one regular of the same function.
                        PRIRORA.NetworkTypes.NetworkFunctionId functionId = nameCount ?
                            new PRIRORA.NetworkTypes.NetworkFunctionId(lastUrl.Name, lastUrl.Regularity, otherRegular, lastUrl.Index, lastUrl.Location) : lastUrl;

                        // The control id combines the prefix, the regular and both routing ids,
                        // which keeps the controls of one host apart.
                        PRIRORA.AssignerLib.EventAssignerControl assignerControl = new PRIRORA.AssignerLib.EventAssignerControl(new PRIRORA.NetworkTypes.ControlId(severityMap + otherRegular.ToString(), PRIRORA.NetworkTypes.AssignerRegularity.SixteenPlusMute, this.m_eventRoutingId, this.m_parentRoutingId));
                        // Delegates to the same method on the same target compare equal, so
                        // Destroy can remove this handler with a new delegate instance.
                        assignerControl.DisplayChanged += new EventHandler<PRIRORA.NetworkTypes.ValueEventArgs>(this.IncreaseAssistant);
                        PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(assignerControl, functionId, lastUrl.Location);
                        this.cancelInitialized.Add(assignerControl);
                    }
                }
            }
        }

        public override void Destroy()
        {
            lock (this.lineCache)
            {
                // Every assigned control is unsubscribed and prepared for destroy, so no stale
                // callback can refill urlMap afterwards.
                foreach (PRIRORA.AssignerLib.EventAssignerControl assignerControl in this.cancelInitialized)
                {
                    assignerControl.DisplayChanged -= new EventHandler<PRIRORA.NetworkTypes.ValueEventArgs>(this.IncreaseAssistant);
                    assignerControl.PrepareForDestroy();
                }
                // The list is emptied but status is not reset here; it changes again on the next
                // display callback or test.
                this.urlMap.Clear();

                this.cancelInitialized.Clear();
            }
            base.Destroy();
        }

        /// <summary>
        /// Sender is either an assigned control or this host itself from InvokeTest; args that are
        /// not LED values count as off.
        /// </summary>
        private void IncreaseAssistant(object activeSession, PRIRORA.NetworkTypes.ValueEventArgs parentLock)
        {
            PRIRORA.NetworkTypes.LedValueEventArgs memeto = parentLock as PRIRORA.NetworkTypes.LedValueEventArgs;
            PRIRORA.AssignerLib.AssignableControl sendagent = activeSession as PRIRORA.AssignerLib.AssignableControl;

            bool state = (memeto != null) && (memeto.LedStatus != PRIRORA.NetworkTypes.LedStatus.Off);

            if (sendagent != null)
            {
                lock (this.lineCache)
                {
                    // Remove then re-add keeps at most one entry per id. Example: two controls on
                    // gives count 2; one turns off, count 1, status stays true; the second turns
                    // off, count 0, status false.
                    this.urlMap.Remove(sendagent.Id);
                    if (state)
                    {
                        this.urlMap.Add(sendagent.Id);
                    }
                    SetCurrentStatus((this.urlMap.Count > 0) ? PRIRORA.NetworkTypes.BoolValueEventArgs.True : PRIRORA.NetworkTypes.BoolValueEventArgs.False);
                }
            }
            else if (activeSession is StreamTreeSymbolSite)
            {
                // The test path skips urlMap and sets status straight from the requested state.
                SetCurrentStatus(state ? PRIRORA.NetworkTypes.BoolValueEventArgs.True : PRIRORA.NetworkTypes.BoolValueEventArgs.False);
            }
        }

        public override void InvokeTest(bool on)
        {
            // Passing this as sender sends the call into the direct test branch of
            // IncreaseAssistant.
            this.IncreaseAssistant(this, (on ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off));
        }

        #endregion // Implementation of abstract members of EventModuleHost (or its base classes)

        #region Overrides of EventModuleHost

        /// <span class="code-SummaryComment"><summary></span>
        /// Update local members from <c>memento</c>::EventModuleHostMemento.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><param name="memento">Module host memento to configure local components from</param></span>
        /// <span class="code-SummaryComment"><param name="owner">Event configuring this component</param></span>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            // Settings are copied from the memento and the controls rebuilt; other memento types
            // change nothing.
            FormLoaderSymbolSite memeto = memento as FormLoaderSymbolSite;
            if (memeto != null)
            {
                this.lastUrl = memeto.FormatGroup;
                this.valuesID = memeto.BatchBuildRegistry;
                this.nameCount = memeto.RebuildStream;

                this.UpdateIfAllowed();
            }
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Update local members from <c>args</c>::EventModuleSettingsValueEventArgs.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><param name="args">Event-args with updated properties</param></span>
        /// <span class="code-SummaryComment"><param name="owner">Event configuring this component</param></span>
        public override void ConfigureFromEventArgs(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            // Same three settings as the memento path, taken from the settings args instead,
            // followed by the same rebuild.
            PRIRORA.NetworkTypes.Events.FunctionEventSourceSettingsValueEventArgs memeto = args as PRIRORA.NetworkTypes.Events.FunctionEventSourceSettingsValueEventArgs;
            if (memeto != null)
            {
                this.lastUrl = memeto.FunctionId;
                this.valuesID = memeto.DisplayName;
                this.nameCount = memeto.IgnoreRegular;

                this.UpdateIfAllowed();
            }
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Returns EventModuleHostMemento of current state.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><returns></span>
        /// Instance of EventModuleHostMemento.
        /// <span class="code-SummaryComment"></returns></span>
        public override EventModuleHostMemento CreateMemento()
        {
            // Also saves the tally flag, which CollateEventArgs passes on as well.
            return new FormLoaderSymbolSite(this.m_eventRoutingId, this.m_parentRoutingId,
                                           this.lastUrl, this.valuesID, this.nameCount, this.SourceStatusIsIgnored, this.SourceIsEventTally);
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Returns EventModuleSettingsValueEventArgs of current state.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><returns></span>
        /// Instance of EventModuleSettingsValueEventArgs.
        /// <span class="code-SummaryComment"></returns></span>
        public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new PRIRORA.NetworkTypes.Events.FunctionEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId,
                                                                                         this.IsEnabled, this.CurrentStatusBool,
                                                                                         this.lastUrl, this.valuesID, this.nameCount, this.SourceStatusIsIgnored, this.SourceIsEventTally);
        }

        #endregion

        /// <summary>
        /// Protobuf memento that stores the function id as its five parts plus display name and the
        /// all-regulars flag; member numbers must stay fixed for stored data.
        /// </summary>
        [ProtoContract]
        public class FormLoaderSymbolSite : EventSourceHostMemento
        {
#pragma warning disable 169, 414
            [ProtoMember(1)]
            private readonly string urlMap;
            [ProtoMember(2)]
            private readonly PRIRORA.NetworkTypes.AssignerRegularity lineCache;
            [ProtoMember(3)]
            private readonly int reasonSet;
            [ProtoMember(4)]
            private readonly int childHandler;
            [ProtoMember(5)]
            private readonly PRIRORA.NetworkTypes.AssignerFunctionLocation childAddress;
            [ProtoMember(6)]
            private readonly string lastCaption;
            [ProtoMember(7)]
            private readonly bool syncObjectCache;
#pragma warning restore 169, 414

            public FormLoaderSymbolSite()
            {
            }

            #region FunctionEventSourceMemento Members

            public FormLoaderSymbolSite(int activeSession, int parentLock, PRIRORA.NetworkTypes.NetworkFunctionId optionsCache,
                                       string managerCollection, bool valuesPosition,
                                       bool firstPath, bool timerDisposed)
                : base(activeSession, parentLock, firstPath, timerDisposed, false)
            {
                // A null function id is stored as a null name with None or 0 for the other parts.
                this.urlMap = optionsCache?.Name;
                this.lineCache = optionsCache?.Regularity ?? PRIRORA.NetworkTypes.AssignerRegularity.None;
                this.reasonSet = optionsCache?.Regular ?? 0;
                this.childHandler = optionsCache?.Index ?? 0;
                this.childAddress = optionsCache?.Location ?? PRIRORA.NetworkTypes.AssignerFunctionLocation.None;
                this.lastCaption = managerCollection;
                this.syncObjectCache = valuesPosition;
            }

            public PRIRORA.NetworkTypes.NetworkFunctionId FormatGroup
            {
                get
                {
                    // A null name stands for a null function id, so a null id survives the round
                    // trip instead of becoming an empty one.
                    if (this.urlMap == null)
                    {
                        return null;
                    }

                    return new PRIRORA.NetworkTypes.NetworkFunctionId(this.urlMap, this.lineCache, this.reasonSet, this.childHandler, this.childAddress);
                }
            }

            public string BatchBuildRegistry
            {
                get { return this.lastCaption; }
            }

            public bool RebuildStream
            {
                get { return this.syncObjectCache; }
            }

            #endregion // FunctionEventSourceMemento Members
        }

    }

    #endregion FormLoaderSymbolSite

    #region OutlineContextSymbolSite

    /// <summary>
    /// Host fed by a GPI input: Build registers a signal destination, and each state change is
    /// turned into status by the action mode and the inversion flag.
    /// </summary>
    internal class ActivityServiceSymbolSite : EventSourceHost
    {
        /// <summary>
        /// Destination created by Build and returned by GetRoutable; null before Build and after
        /// Destroy.
        /// </summary>
        private PRIRORA.GpiIO.GpiSignalDest reasonSet = null;
        /// <span class="code-SummaryComment"><summary></span>
        /// Input action for GPI Event, such as DoStuff state change
        /// <span class="code-SummaryComment"></summary></span>
        private PRIRORA.NetworkTypes.Events.GpiInputAction rootCategory;
        /// <summary>
        /// Inversion flag: when true, the Disabled state counts as the active edge and follow-input
        /// results are negated.
        /// </summary>
        private bool managerCollection;
        /// <summary>
        /// Stopwatch timestamp of the last edge handled by the follow-input branch, used to tell a
        /// short tap from a hold.
        /// </summary>
        private long childHandler;
        /// <summary>
        /// Status saved at that same edge, so a later release can set the opposite of it.
        /// </summary>
        private bool childAddress;
        /// <summary>
        /// Readonly and set to true, so IsRoutable reports true for every instance.
        /// </summary>
        private readonly bool sessionMap = true;

        #region Construction

        /// <summary>
        /// Defaults to toggling on each active edge with no inversion until configuration arrives.
        /// </summary>
        public ActivityServiceSymbolSite(int activeSession, int parentLock, SeverityTraceSource optionsCache)
            : base(activeSession, parentLock, optionsCache)
        {
            this.rootCategory = PRIRORA.NetworkTypes.Events.GpiInputAction.ActivateToDeactivate;
            this.managerCollection = false;
        }

        #endregion // Construction

        #region Implementation of abstract members of EventSource (or its base classes)

        protected override string DebugTracableTypeName { get { return "GpiInputEventSourceHost"; } }

        public override bool IsRoutable { get { return this.sessionMap; } }

        /// <summary>
        /// Returns the current destination, or null when Build has not run.
        /// </summary>
        public override PRIRORA.RoutingEngine.IO.IRoutable GetRoutable()
        {
            return reasonSet;
        }

        public override void Build()
        {
            // Destroy first so an earlier destination is deregistered and unsubscribed before a
            // new one is made.
            Destroy();
            base.Build();

            this.reasonSet = new PRIRORA.GpiIO.GpiSignalDest(this.m_parentRoutingId, 1);
            this.reasonSet.DetectedActivity += new EventHandler<PRIRORA.GpiIO.GpiInputEventArgs>(this.InsertBookmark);
            // Registers a single-destination range keyed by this event's routing id under the
            // trigger slot manager.
            PRIRORA.ConsoleIO.LocalTriggerIORegistry.Instance.RegisterRange(
              new PRIRORA.ConsoleIO.TriggerSlotIORange(PRIRORA.ConsoleIO.SubHostID.TriggerSlotManager, this.m_eventRoutingId)
              { Dests = new PRIRORA.GpiIO.GpiSignalDest[] { reasonSet } });
        }

        public override void Destroy()
        {
            if (this.reasonSet != null)
            {
                // The range is rebuilt the same way as in Build: same key and the same
                // destination.
                PRIRORA.ConsoleIO.LocalTriggerIORegistry.Instance.DeregisterRange(
                  new PRIRORA.ConsoleIO.TriggerSlotIORange(PRIRORA.ConsoleIO.SubHostID.TriggerSlotManager, this.m_eventRoutingId)
                  { Dests = new PRIRORA.GpiIO.GpiSignalDest[] { reasonSet } });
                reasonSet.DetectedActivity -= new EventHandler<PRIRORA.GpiIO.GpiInputEventArgs>(this.InsertBookmark);
                reasonSet = null;
            }

            base.Destroy();
        }

        #endregion // Implementation of abstract members of EventSource (or its base classes)

        /// <summary>
        /// Ignores input whose first GPI cannot connect, works out whether this is an active edge
        /// and whether it came after a hold, then applies the action mode.
        /// </summary>
        private void InsertBookmark(object activeSession, PRIRORA.GpiIO.GpiInputEventArgs parentLock)
        {
            TraceEvent(TraceEventType.Information, 0, "Detected GPI Activity");

            PRIRORA.NetworkTypes.GpioLib.GpiCollection managerCell = ((PRIRORA.TalbeVik.InputActionLib.InputDataEventArgs)parentLock).Data as PRIRORA.NetworkTypes.GpioLib.GpiCollection;
            if (managerCell != null)
            {
                // Only the first GPI of the collection is read; an empty collection changes
                // nothing.
                PRIRORA.NetworkTypes.GpioLib.Gpi versionRegistryStore = managerCell.GpiList.FirstOrDefault();
                if (versionRegistryStore != null)
                {
                    if (versionRegistryStore.Status != PRIRORA.NetworkTypes.GpioLib.Gpi.State.CanNotConnect)
                    {
                        // True for an active edge: Enabled normally, Disabled when inverted; any
                        // other state counts as a release.
                        bool secondsMap = this.managerCollection ? (versionRegistryStore.Status == PRIRORA.NetworkTypes.GpioLib.Gpi.State.Disabled) : (versionRegistryStore.Status == PRIRORA.NetworkTypes.GpioLib.Gpi.State.Enabled);
                        // True for a release that comes later than PressHoldDuration (ms) after
                        // the last handled edge. Example: with 10,000,000 ticks per second and 500
                        // ms, the limit is 5,000,000 ticks.
                        bool addPathsActivityDialog = (!secondsMap && ((Stopwatch.GetTimestamp() - this.childHandler) > (Stopwatch.Frequency * PRIRORA.UtilsLib.MouseTouchSettings.PressHoldDuration / 1000d)));

                        PRIRORA.NetworkTypes.BoolValueEventArgs currentValue = this.CurrentStatus as PRIRORA.NetworkTypes.BoolValueEventArgs;
                        bool shared = (currentValue != null) && currentValue.BoolValue;
                        // Toggle mode flips status on each active edge and keeps it on release.
                        if (this.rootCategory == PRIRORA.NetworkTypes.Events.GpiInputAction.ActivateToDeactivate)
                        {
                            if (secondsMap)
                            {
                                shared = !shared;
                            }
                        }
                        else if ((this.rootCategory == PRIRORA.NetworkTypes.Events.GpiInputAction.DeactivateHeldActivateReleased) && !secondsMap && !addPathsActivityDialog)
                        {
                            shared = !this.childAddress;
                        }
                        else if ((this.rootCategory == PRIRORA.NetworkTypes.Events.GpiInputAction.ActivateHeldDeactivateReleased) && !secondsMap && addPathsActivityDialog)
                        {
                            shared = !this.childAddress;
                        }
                        else
                        {
                            this.childAddress = shared;
                            shared = (versionRegistryStore.Status == PRIRORA.NetworkTypes.GpioLib.Gpi.State.Enabled);
                            if (this.managerCollection)
                            {
                                shared = !shared;
                            }
                            this.childHandler = Stopwatch.GetTimestamp();
                        }

                        SetCurrentStatus(shared ? PRIRORA.NetworkTypes.BoolValueEventArgs.True : PRIRORA.NetworkTypes.BoolValueEventArgs.False);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-GPI collection and runs it through the real handler, so tests follow the
        /// action mode, inversion and hold timing.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            PRIRORA.GpiIO.GpiInputEventArgs memeto = new PRIRORA.GpiIO.GpiInputEventArgs(
                new PRIRORA.NetworkTypes.GpioLib.GpiCollection(
                    new PRIRORA.NetworkTypes.GpioLib.Gpi(1, on ? PRIRORA.NetworkTypes.GpioLib.Gpi.State.Enabled : PRIRORA.NetworkTypes.GpioLib.Gpi.State.Disabled)));
            this.InsertBookmark(this.reasonSet, memeto);
        }

        #region Overrides of EventModuleHost

        /// <span class="code-SummaryComment"><summary></span>
        /// Update local members from <c>memento</c>::EventModuleHostMemento.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><param name="memento">Module host memento to configure local components from</param></span>
        /// <span class="code-SummaryComment"><param name="owner">Event configuring this component</param></span>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            // Unlike the other hosts, no rebuild is requested; the new mode and flag apply from
            // the next GPI event.
            OutlineContextSymbolSite memeto = memento as OutlineContextSymbolSite;
            if (memeto != null)
            {
                this.rootCategory = memeto.QuoteStore;
                this.managerCollection = memeto.AddStub;
            }
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Update local members from <c>args</c>::EventModuleSettingsValueEventArgs.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><param name="args">Event-args with updated properties</param></span>
        /// <span class="code-SummaryComment"><param name="owner">Event configuring this component</param></span>
        public override void ConfigureFromEventArgs(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            PRIRORA.NetworkTypes.Events.GpiEventSourceSettingsValueEventArgs memeto = args as PRIRORA.NetworkTypes.Events.GpiEventSourceSettingsValueEventArgs;
            if (memeto != null)
            {
                this.rootCategory = memeto.Action;
                this.managerCollection = memeto.Inverted;
            }
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Returns EventModuleHostMemento of current state.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><returns></span>
        /// Instance of EventModuleHostMemento.
        /// <span class="code-SummaryComment"></returns></span>
        public override EventModuleHostMemento CreateMemento()
        {
            return new OutlineContextSymbolSite(this.m_eventRoutingId, this.m_parentRoutingId,
                                           this.rootCategory, this.managerCollection, this.SourceStatusIsIgnored, this.SourceIsEventTally);
        }

        /// <span class="code-SummaryComment"><summary></span>
        /// Returns EventModuleSettingsValueEventArgs of current state.
        /// <span class="code-SummaryComment"></summary></span>
        /// <span class="code-SummaryComment"><returns></span>
        /// Instance of EventModuleSettingsValueEventArgs.
        /// <span class="code-SummaryComment"></returns></span>
        public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new PRIRORA.NetworkTypes.Events.GpiEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId,
                                                                                    this.IsEnabled, this.CurrentStatusBool,
                                                                                    this.rootCategory, this.managerCollection, this.SourceStatusIsIgnored, this.SourceIsEventTally);
        }
        /// <summary>
        /// Data saved by version 1.1 or earlier has its action values remapped; the else-if stops a
        /// value moved by the first branch from being moved again.
        /// </summary>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Example: stored ToggleAll becomes ActivateToDeactivate, and stored
                // ActivateToDeactivate becomes HoldActiveDeactivateReleased; data from 1.2 or
                // later is left as is.
                if (this.rootCategory == PRIRORA.NetworkTypes.Events.GpiInputAction.ToggleAll)
                {
                    this.rootCategory = PRIRORA.NetworkTypes.Events.GpiInputAction.ActivateToDeactivate;
                }
                else if (this.rootCategory == PRIRORA.NetworkTypes.Events.GpiInputAction.ActivateToDeactivate)
                {
                    this.rootCategory = PRIRORA.NetworkTypes.Events.GpiInputAction.HoldActiveDeactivateReleased;
                }
            }

        }
        #endregion

        /// <summary>
        /// Protobuf memento holding the action mode and inversion flag; member numbers must stay
        /// fixed for stored data.
        /// </summary>
        [ProtoContract]
        public class OutlineContextSymbolSite : EventSourceHostMemento
        {
#pragma warning disable 169, 414

            [ProtoMember(1)]
            private readonly PRIRORA.NetworkTypes.Events.GpiInputAction childCaption;
            [ProtoMember(2)]
            private readonly bool versionMap;

#pragma warning restore 169, 414

            public OutlineContextSymbolSite()
            {
            }

            #region RegistryContextSymbolSite Members

            /// <summary>
            /// The ignored and tally flags go to the base; the last base argument is always false
            /// here.
            /// </summary>
            public OutlineContextSymbolSite(int activeSession, int parentLock, PRIRORA.NetworkTypes.Events.GpiInputAction optionsCache,
                                       bool managerCollection, bool valuesPosition, bool firstPath)
                : base(activeSession, parentLock, valuesPosition, firstPath, false)
            {
                this.childCaption = optionsCache;
                this.versionMap = managerCollection;
            }

            public PRIRORA.NetworkTypes.Events.GpiInputAction QuoteStore
            {
                get { return this.childCaption; }
            }

            public bool AddStub
            {
                get { return this.versionMap; }
            }

            #endregion // RegistryContextSymbolSite Members
        }
    }
    #endregion RegistryContextSymbolSite
}
