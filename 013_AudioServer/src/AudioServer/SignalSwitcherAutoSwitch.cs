/*
 * Drives automatic switching between input A and input B of a signal switcher node, based on a
 * signal detector loaded in a chosen effects rack slot. Static handlers, registered by
 * SearchVector, keep the name and content of every rack slot in shared dictionaries under
 * rackSlotLock, and raise static events that every EmulatorService instance subscribes to. Each
 * instance reads its slot choice from a ComponentEditor selector, follows that slot's detector,
 * and keeps one synthesised switch per slot whose legends and validity show the slot's contents.
 * Signal changes set the input B function, and a 100 ms timer holds back rapid flapping. The other
 * types supply the switcher's bool and int functions, its two routable inputs and its output, and
 * extension methods that map input types to route names and routing points.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.NetworkTypes.AssignerRegularityHelper;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
    /// <summary>
    /// Emulates automatic switching between input A and input B when signal is
    /// detected or lost, using the signal detector of a selectable effects rack slot.
    /// </summary>
    class EmulatorService : ISignalDetectorAssociate
    {
        /// <summary>
        /// For every per-rack-slot regular, creates two event controls and assigns them to that
        /// slot's local "Name" and "FXRackSlotContent" functions, so display changes flow into the
        /// static caches. Instances only learn slot names and contents through these handlers, so
        /// this must run before slot data is expected.
        /// </summary>
        public static void SearchVector()
        {
            foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRackSlot))
            {
                var ev = new EventAssignerControl("SignalSwitcher.FxRackSlotName", AssignerRegularity.PerRackSlot, regular, 0);
                ev.DisplayChanged += OnRackSlotNameDisplayChanged;
                Assigner.TheAssigner.AssignById(ev.Id, new NetworkFunctionId("Name", AssignerRegularity.PerRackSlot, regular, 0, AssignerFunctionLocation.Here));

                ev = new EventAssignerControl("SignalSwitcher.FxRackSlotContent", AssignerRegularity.PerRackSlot, regular, 0);
                ev.DisplayChanged += OnRackSlotContentDisplayChanged;
                Assigner.TheAssigner.AssignById(ev.Id, new NetworkFunctionId("FXRackSlotContent", AssignerRegularity.PerRackSlot, regular, 0, AssignerFunctionLocation.Here));
            }
        }

        static void OnRackSlotNameDisplayChanged(object sender, ValueEventArgs e)
        {
            // Ignores any sender that is not a per-rack-slot event control, and any value that is
            // not text.
            if (!(sender is EventAssignerControl ev) || ev.Regularity != AssignerRegularity.PerRackSlot)
            {
                return;
            }

            if (!(e is TextValueEventArgs nv))
            {
                return;
            }

            var regular = ev.Regular;
            bool changed = false;
            // The comparison and store happen under rackSlotLock because updateSwitchLegends reads
            // rackSlotNames under the same lock from other instances.
            lock (rackSlotLock)
            {
                string newRackSlotName = nv.TxtValue;
                // A slot seen for the first time always counts as changed. For example, a first
                // name of "Vocals" is stored and raises the event, but a repeat of "Vocals" raises
                // nothing.
                if (!rackSlotNames.ContainsKey(regular) || !string.Equals(newRackSlotName, rackSlotNames[regular]))
                {
                    rackSlotNames[regular] = newRackSlotName;
                    changed = true;
                }
            }

            // The event is raised only after the lock is released, and only when the stored name
            // actually differed.
            if (changed)
            {
                rackSlotNameChanged?.Invoke(regular);
            }
        }

        static void OnRackSlotContentDisplayChanged(object sender, ValueEventArgs e)
        {
            if (!(sender is EventAssignerControl ev) || ev.Regularity != AssignerRegularity.PerRackSlot)
            {
                return;
            }

            if (!(e is EffectsRackSlotContentValueEventArgs nv))
            {
                return;
            }

            var regular = ev.Regular;
            // Only content of type SignalDetector is kept. Any other content removes the slot's
            // entry, so a slot that loses its detector drops out of roomAudioRackSlots.
            bool isRoomAudioRack = nv.EffectsRackType == EffectsRackType.SignalDetector;
            bool changed = false;
            lock (rackSlotLock)
            {
                if (isRoomAudioRack)
                {
                    // A detector update always reports a change, even when the deployment is the
                    // same. Non-detector content only reports a change when it removes an existing
                    // entry.
                    roomAudioRackSlots[regular] = new DeploymentAttribute(nv);
                    changed = true;
                }
                else if (roomAudioRackSlots.ContainsKey(regular))
                {
                    roomAudioRackSlots.Remove(regular);
                    changed = true;
                }
            }

            if (changed)
            {
                rackSlotContentChanged?.Invoke();
            }
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("SignalSwitcherAutoSwitch");
        /// <summary>
        /// Keyed by rack-slot regular. Slots that never reported a name are absent, and
        /// updateSwitchLegends treats them as having an empty name.
        /// </summary>
        static readonly Dictionary<int, string> rackSlotNames = new Dictionary<int, string>();
        /// <summary>
        /// Holds only slots that currently contain a signal detector. It is shared by all instances
        /// and guarded by rackSlotLock.
        /// </summary>
        static readonly Dictionary<int, DeploymentAttribute> roomAudioRackSlots = new Dictionary<int, DeploymentAttribute>();
        static readonly object rackSlotLock = new object();
        /// <summary>
        /// Both legend caches are formatted with the rack and slot numbers. The first string is the
        /// short legend and the second is the long one.
        /// </summary>
        static readonly FormattedLegendCache loadedSlotLegends = new FormattedLegendCache(new[] { "R{0}:S{1}", "Rack {0}, Slot {1}" });
        static readonly FormattedLegendCache noDetectorSlotLegends = new FormattedLegendCache(new[] { "{0}:{1}X", "Rack {0}, Slot {1}\n" + NO_SIGNAL_DETECTOR_SLOT_NAME });
        static readonly string[] noneLegends = { "None" };
        static readonly string[] unavailableLegends = { "N/A" };
        /// <summary>
        /// The quiet period that signal presence must hold before the timer applies the last wanted
        /// input.
        /// </summary>
        static readonly TimeSpan FLIPFLOP_TIME = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Static, so one slot change notifies every EmulatorService. Each instance subscribes in
        /// its constructor.
        /// </summary>
        static event Action<int> rackSlotNameChanged;
        static event Action rackSlotContentChanged;

        /// <summary>
        /// Order matters here. The selector must exist before the loop, because each switch is
        /// built from its function Id. The timer must exist before updateSignalDetector registers
        /// this object as a detector associate, since a signal notification can then arrive at any
        /// time.
        /// </summary>
        public EmulatorService(NodeStream node)
        {
            this.node = node;
            inputB = this.node.InputBFn;
            this.node.StoreFunction(rackSlotSelector = new ComponentEditor(this.node.Regular, this.node.AutoSection, this), null);
            this.node.StoreFunction(bidirectional = new DatabaseInvoker(this.node.Regular), null);
            // One switch is made per rack-slot regular, plus one for childCancel, the "no slot"
            // value. Each switch is named "<selector function name>.Switch<regular>" and starts
            // with the "None" legend until updateSwitchLegends runs below.
            foreach(var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRackSlot).Concat(new[] { ComponentEditor.childCancel }))
            {
                switchFunctions[regular] = new RealToSwitch(
                    rackSlotSelector.GenericAssignerFunction.Id,
                    rackSlotSelector.GenericAssignerFunction.Id.Name + ".Switch" + regular,
                    noneLegends, regular, null, null,
                    1e-7D, null, null,
                    false);
            }

            flipFlopTimer = new Timer(FlipFlopTimerCallback);

            rackSlotContentChanged += onRackSlotContentChanged;
            rackSlotNameChanged += onRackSlotNameChanged;
            updateSignalDetector();
            updateSwitchLegends();
            updateSwitchValidity();
        }

        /// <summary>
        /// Returns childCancel when no rack slot is chosen.
        /// </summary>
        private int selectedRackSlot => rackSlotSelector.CurrentIntValue;

        void onRackSlotNameChanged(int regular)
        {
            // A name change only matters for slots that show their name: slots holding a detector,
            // and the selected slot. Every other slot shows "N/A" whatever its name.
            lock (rackSlotLock)
            {
                if (roomAudioRackSlots.ContainsKey(regular) || 
                    regular == selectedRackSlot)
                {
                    updateSwitchLegends();
                }

            }
        }
        void onRackSlotContentChanged()
        {
            updateSignalDetector();
            updateSwitchLegends();
            updateSwitchValidity();
        }

        /// <summary>
        /// Called from ComponentEditor.UpdateHardware when the selected slot changes, so the
        /// detector association, legends and validity all follow the new selection.
        /// </summary>
        public void ToggleDirectory()
        {
            updateSignalDetector();
            updateSwitchLegends();
            updateSwitchValidity();
        }

        /// <summary>
        /// Associate the signal detector with the DSP of the selected rack slot, if it holds one
        /// </summary>
        void updateSignalDetector()
        {
            lock (rackSlotLock)
            {
                // childCancel is never a key in roomAudioRackSlots, so selecting "no slot" always
                // takes the detach branch.
                if (roomAudioRackSlots.TryGetValue(selectedRackSlot,
                    out DeploymentAttribute deployment))
                {
                    StoreService.SearchPane(this,
                        deployment.DspOwningRegularity, deployment.DspOwningRegular);
                }
                else
                {
                    StoreService.DisposeControl(this);
                }
            }
        }

        /// <summary>
        /// Update the state of the synthesised slot-specific enable switches
        /// </summary>
        void updateSwitchValidity()
        {
            lock (rackSlotLock)
            {
                // The selection is read once, so every switch in this pass is judged against the
                // same value.
                int sel = selectedRackSlot;
                foreach (var kv in switchFunctions)
                {
                    var regular = kv.Key;
                    var switchFn = kv.Value.SwitchFunction;
                    // The childCancel switch and every slot holding a detector get valid input.
                    // The selected slot also gets valid output when it has no detector, so it can
                    // still show its "NO SIGNAL DETECTOR" legend. For example, if slot 5 is
                    // selected and has no detector, its input is invalid but its output is valid.
                    bool enabled = regular == ComponentEditor.childCancel || roomAudioRackSlots.ContainsKey(regular);
                    bool available = enabled || regular == sel;

                    bool inputValidityChanged = switchFn.SetInputValidity(enabled ? InputValidity.InputValid : InputValidity.InputInvalid, false);
                    bool outputValidityChanged = switchFn.SetOutputValidity(available ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, false);
                    // Re-preparation happens only when one of the validities actually changed,
                    // which avoids needless work on every refresh.
                    if (inputValidityChanged || outputValidityChanged)
                    {
                        switchFn.PrepareAgain();
                    }
                }
            }
        }

        /// <summary>
        /// Update each synthesised slot-specific enable switch's names, depending
        /// on whether that rack slot has a container loaded, and whether that slot
        /// is selected for viewing by clients
        /// </summary>
        void updateSwitchLegends()
        {
            lock (rackSlotLock)
            {
                int sel = selectedRackSlot;
                foreach (var kv in switchFunctions)
                {
                    var regular = kv.Key;
                    // The childCancel switch keeps its initial "None" legend.
                    if (regular == ComponentEditor.childCancel)
                    {
                        continue;
                    }

                    var switchFn = kv.Value.SwitchFunction;
                    // Splits the rack-slot regular into rack and slot numbers for the legend
                    // formats.
                    EffectsRackMap.GetRackAndRackElement(regular, out var rack, out var slot);
                    var newRackSlotName = rackSlotNames.ContainsKey(regular)
                        ? rackSlotNames[regular]
                        : string.Empty;
                    bool hasNewRackSlotName = newRackSlotName != string.Empty;
                    if (roomAudioRackSlots.ContainsKey(regular))
                    {
                        string[] legends = loadedSlotLegends.GetLegends(rack, slot);
                        if (hasNewRackSlotName)
                        {
                            // The short "R{rack}:S{slot}" form is kept ahead of the name only when
                            // it is shorter than the name. For example, at rack 1, slot 2, "R1:S2"
                            // has five characters. The name "Vocal" gives just {"Vocal"}, while
                            // "Vocals" gives {"R1:S2", "Vocals"}.
                            legends = legends[0].Length < newRackSlotName.Length
                                ? new[] { legends[0], newRackSlotName }
                                : new[] { newRackSlotName };
                        }
                        switchFn.ReplaceLegends(legends, true);
                    }
                    else if (regular == sel)
                    {
                        // The selected slot without a detector keeps its "{rack}:{slot}X" short
                        // form, and its long form warns that there is no signal detector.
                        string[] legends = noDetectorSlotLegends.GetLegends(rack, slot);
                        if (hasNewRackSlotName)
                        {
                            legends = new[] { legends[0], newRackSlotName + "\n" + NO_SIGNAL_DETECTOR_SLOT_NAME };
                        }
                        switchFn.ReplaceLegends(legends, true);
                    }
                    else
                    {
                        // A slot that has no detector and is not selected shows "N/A".
                        switchFn.ReplaceLegends(unavailableLegends, true);
                    }
                }
            }
        }

        #region ISignalDetectorAssociate Members

        /// <summary>
        /// Receive notifications of the detection of signal.
        /// </summary>
        /// <param name="signalIsPresent">true if signal detected, false otherwise.</param>
        public void SignalIsPresentChanged(bool signalIsPresent)
        {
            // flipFlopSyncLock is separate from rackSlotLock. It serialises signal notifications
            // with the timer callback, which both read and write wantNextInput and
            // isFlippingFlopping.
            lock (flipFlopSyncLock)
            {
                // wantNextInput true means input B. Losing signal always asks for B.
                if (signalIsPresent == false)
                {
                    wantNextInput = true; // always
                }
                else
                {
                    // In bidirectional mode, detected signal asks for A. Otherwise the current
                    // input B value is copied, so detected signal never causes a switch by itself.
                    if (bidirectional.CurrentBoolValue.BoolValue)
                    {
                        // Bidirectional mode
                        wantNextInput = false;
                    }
                    else
                    {
                        // Normal case. Stay on Input B if already selected
                        wantNextInput = inputB.CurrentBoolValue.BoolValue;
                    }
                }

                // The first change in a quiet period is applied at once. The one-shot timer starts
                // only if routes actually changed. Later changes only update wantNextInput and
                // restart the timer. For example, signal lost at 0 ms switches to B. If it is
                // detected at 40 ms in bidirectional mode, the timer moves to 140 ms and then
                // switches back to A.
                if (isFlippingFlopping == false)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        node.Regularity + " " + node.Regular +
                        ": Signal " + (signalIsPresent ? "detected" : "lost") +
                        " - updating routes on initial change in signal presence");
                    if (updateRoutes())
                    {
                        flipFlopTimer.Change(FLIPFLOP_TIME, Timeout.InfiniteTimeSpan);
                        isFlippingFlopping = true;
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        node.Regularity + " " + node.Regular +
                        ": Signal " + (signalIsPresent ? "detected" : "lost") +
                        " - extending flip-flop timer");
                    // Restarting the timer pushes the final decision back, so rapid flapping is
                    // applied only after presence holds steady for FLIPFLOP_TIME.
                    flipFlopTimer.Change(FLIPFLOP_TIME, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Callback from the timer which indicates whether or not we have to switch our inputs.
        /// </summary>
        /// <param name="state"></param>
        void FlipFlopTimerCallback(object state)
        {
            // Runs on a timer thread. The debug name is set for the duration and cleared in
            // finally, even when an error occurs.
            try
            {
                ThreadManager.AddAndSetDebugName(
                    "SignalSwitcherAutoSwitch." +
                    nameof(FlipFlopTimerCallback));
                lock (flipFlopSyncLock)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        node.Regularity + " " + node.Regular +
                        ": Updating routes from flip-flop timer");
                    // Applies whatever input was last wanted, then leaves the flip-flop state, so
                    // the next signal change is applied immediately again.
                    updateRoutes();
                    isFlippingFlopping = false;
                }
            }
            catch (Exception exc)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    node.Regularity + " " + node.Regular +
                    ": FlipFlopTimerCallback failed with {0}", exc);
                // Errors are always traced. They are rethrown only when unhandled exceptions are
                // meant to terminate the process, and are otherwise swallowed.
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
        /// Both callers hold flipFlopSyncLock. Returns true only when it wrote a new value to
        /// inputB, which decides whether the flip-flop timer is started.
        /// </summary>
        bool updateRoutes()
        {
            if (wantNextInput != inputB.CurrentBoolValue.BoolValue)
            {
                inputB.SetValue(wantNextInput ? BoolValueEventArgs.True : BoolValueEventArgs.False,
                    false, FunctionNewValueOrigin.Unknown);
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    node.Regularity + " " + node.Regular +
                    ": Routes changed to input " + (wantNextInput ? "B" : "A"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// A snapshot of which DSP owns a detector slot. It uses only the first slave regular, so
        /// the content must list at least one.
        /// </summary>
        class DeploymentAttribute
        {
            readonly AssignerRegularity dspOwningRegularity;
            readonly int dspOwningRegular;
            public DeploymentAttribute(EffectsRackSlotContentValueEventArgs nv)
            {
                dspOwningRegularity = nv.SlaveRegularity;
                dspOwningRegular = nv.SlaveRegulars[0];
            }
            public AssignerRegularity DspOwningRegularity => dspOwningRegularity;
            public int DspOwningRegular => dspOwningRegular;
        }

        #endregion

        #region IProcessingBlock Members

        /// <summary>
        /// These members identify this detector associate by its node's regularity and regular.
        /// </summary>
        public string Name => "SignalSwitcher";

        public AssignerRegularity Regularity => node.Regularity;

        public int Regular => node.Regular;

        #endregion

        const string NO_SIGNAL_DETECTOR_SLOT_NAME = "NO SIGNAL DETECTOR";

        readonly NodeStream node;

        /// <summary>
        /// Taken from the node rather than created here. True means input B is selected.
        /// </summary>
        readonly VectorToken inputB; // Whether or not input B is currently selected
        readonly ComponentEditor rackSlotSelector;
        readonly DatabaseInvoker bidirectional;

        /// <summary>
        /// True from the first route change until the timer callback runs. It is read and written
        /// only under flipFlopSyncLock, as is wantNextInput.
        /// </summary>
        bool isFlippingFlopping;
        bool wantNextInput;
        readonly object flipFlopSyncLock = new object();
        readonly Timer flipFlopTimer;

        /// <summary>
        /// Filled once in the constructor, with every rack-slot regular plus childCancel. It is
        /// iterated under rackSlotLock.
        /// </summary>
        readonly Dictionary<int, RealToSwitch> switchFunctions = new Dictionary<int, RealToSwitch>();
    }

    /// <summary>
    /// Chooses the server rack slot for the retroactive switches to patch
    /// </summary>
    class ComponentEditor : IntRealGenericFunction
    {
        static readonly string[] legends = { "Slot", "Rack Slot" };

        /// <summary>
        /// One below the smallest rack-slot regular. It is the selector's minimum and default value
        /// and means that no slot is selected, so the selector's range runs from childCancel to the
        /// largest rack-slot regular.
        /// </summary>
        public static readonly int childCancel = AssignerRegularityHelper.Min(AssignerRegularity.PerRackSlot) - 1;
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(childCancel);

        readonly EmulatorService autoSwitch;

        public ComponentEditor(int regular, AutoSection autoSection, EmulatorService autoSwitch)
            : base(defaultValue,
                  childCancel, AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot), double.NaN, double.NaN,
                  false)
        {
            this.autoSwitch = autoSwitch;
            // Registered per signal switcher and stored with the showfile, so the chosen slot
            // persists with the show.
            SetFunctions(new KnobGenericAssignerFunction("SignalSwitcherAutoSwitch.RackSlotRegular",
                                AssignerRegularity.PerSignalSwitcher, regular, 0,
                                DisplayAs.DisplayAsInt, legends, this, false,
                                ScaleType.Linear, double.NaN, double.NaN, 1,
                                DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent,
                                false, false), 
                new ShowfileStorageGenericStorage(this,
                    GenericStorageProjectItemType.Misc), 
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Refresh the signal detector association and the slot switches for the new selection.
        /// </summary>
        protected override void UpdateHardware()
        {
            autoSwitch.ToggleDirectory();
        }
    }

    /// <summary>
    /// Bidirectional auto-switching: when true, the switcher returns to input A
    /// whenever signal is detected.
    /// </summary>
    class DatabaseInvoker : BoolGenericFunction 
    {
        /// <summary>
        /// UpdateHardware does nothing, because SignalIsPresentChanged reads the current value
        /// whenever signal presence changes.
        /// </summary>
        static readonly string[] legends = { "Bi", "Bidirectional", "Bidirectional Auto-Switching" };

        public DatabaseInvoker(int regular)
            : base(
                BoolValueEventArgs.False,
                false)
        {
            SetFunctions(new SwitchGenericAssignerFunction("SignalSwitcherBidirectional",
                    AssignerRegularity.PerSignalSwitcher, regular, 0,
                    legends, this), 
                new ShowfileStorageGenericStorage(this,
                    GenericStorageProjectItemType.Misc), 
                new NoGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {}
    }

    /// <summary>
    /// One routable input of the switcher. Its index is the numeric value of the input type, and
    /// its name and routing point come from the ClientToken extensions.
    /// </summary>
    class ReferenceStack : LineTree, IDspDest, IRoutable, IIndexed<int>, IHasLegs
    {
        public ReferenceStack(SignalSwitcherInputType inputType)
        {
            index = (int)inputType;
            routeName = inputType.AddCommand();
            routingPoint = inputType.CheckComponent();
        }

        #region IRoutable Members

        public int Index => index;
        public string RouteName => routeName;
        public RoutingPoint RoutingPoint => routingPoint;

        public event EventHandler<DspSlotEventArgs> InputSlotChanged;

        public bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            // A leg outside the base class's per-leg array is rejected with false and nothing
            // changes.
            if (leg < 0 || leg >= outputHeader.Length)
            {
                return false;
            }
            // Setting the same slot again returns true without raising InputSlotChanged, so
            // listeners see only real changes.
            if (outputHeader[leg] != inputSlot)
            {
                outputHeader[leg] = inputSlot;
                InputSlotChanged?.Invoke(this, new DspSlotEventArgs(leg, inputSlot));
            }
            return true;
        }

        /// <summary>
        /// Clearing routes the leg to silence through the same path, so no event is raised if the
        /// leg is already silent.
        /// </summary>
        public bool ClearInputRoute(int leg = 0) => MakeInputRoute(FixedRoutes.SILENCE, leg);

        #endregion

        readonly int index;
        readonly string routeName;
        readonly RoutingPoint routingPoint;
    }

    /// <summary>
    /// Determines input B as the "active" input - switches between Input A
    /// and Input B
    /// </summary>
    class VectorToken : BoolGenericFunction 
    {
        static readonly string[] legends = { "B", "Input B" };

        public VectorToken(int regular, NodeStream dspHandler)
            : base(
                BoolValueEventArgs.False,
                false)
        {
            inputHandler = dspHandler;

            SetFunctions(new SwitchGenericAssignerFunction("SignalSwitcherInputB",
                    AssignerRegularity.PerSignalSwitcher, regular, 0,
                    legends, this), 
                new ShowfileStorageGenericStorage(this,
                    GenericStorageProjectItemType.Misc), 
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Pass the new input selection on to the node.
        /// </summary>
        protected override void UpdateHardware()
        {
            inputHandler.UncheckQueue(null);
        }

        readonly NodeStream inputHandler;
    }

    static class ClientToken
    {
        /// <summary>
        /// Holds every value of SignalSwitcherInputType.
        /// </summary>
        public static readonly IEnumerable<SignalSwitcherInputType> nameToken = ((SignalSwitcherInputType[])Enum.GetValues(typeof(SignalSwitcherInputType))).Cast<SignalSwitcherInputType>();
        public static string AddCommand(this SignalSwitcherInputType inputType)
        {
            // Every value other than InputA maps to "Input B", including any value not listed.
            switch (inputType)
            {
                case SignalSwitcherInputType.InputA:
                    return "Input A";
                default:
                    return "Input B";
            }
        }
        public static RoutingPoint CheckComponent(this SignalSwitcherInputType inputType)
        {
            // As with the route name, every value other than InputA maps to the secondary routing
            // point.
            switch (inputType)
            {
                case SignalSwitcherInputType.InputA:
                    return RoutingPoint.IoPrimary;
                default:
                    return RoutingPoint.IoSecondary;
            }
        }
    }

    /// <summary>
    /// Number of channels in host assembly / routing / "Number of Legs"
    /// </summary>
    class CommandFactory : IntRealGenericFunction 
    {
        static readonly string[] legends = { "Num", "Num Chans", "Number of Channels" };

        /// <summary>
        /// The default is 64 channels, which is also the maximum; the knob's range is 1 to 64.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(64);

        public CommandFactory(int regular, NodeStream dspHandler)
            : base(defaultValue,
                    1, 64, double.NaN, double.NaN,
                    false)
        {
            inputHandler = dspHandler;

            SetFunctions(new KnobGenericAssignerFunction("SignalSwitcherNumLegs",
                                AssignerRegularity.PerSignalSwitcher, regular, 0,
                                DisplayAs.DisplayAsInt, legends, this, false,
                                ScaleType.Linear, double.NaN, double.NaN, 1,
                                DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent,
                                false, false), 
                new ShowfileStorageGenericStorage(this,
                    GenericStorageProjectItemType.Misc), 
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Pass the new number of legs on to the node.
        /// </summary>
        protected override void UpdateHardware()
        {
            inputHandler.CloneMemory();
        }
        readonly NodeStream inputHandler;
    }

    /// <summary>
    /// Slot 0
    /// </summary>
    class WindowResolver : LineTree, IDspSource, IRoutable, IIndexed<int>, IHasLegs
    {
        #region IDspSource Members

        /// <summary>
        /// The switcher's single output, always at index 0 on the output routing point.
        /// </summary>
        public int Index => 0;

        public string RouteName => "Output";

        public RoutingPoint RoutingPoint => RoutingPoint.IoOutput;

        public event EventHandler<DspSlotEventArgs> OutputSlotChanged;

        public bool GetDspOutputSlot(out int outputSlot, int leg = 0)
        {
            // A leg outside the base class's per-leg array gives silence and false.
            if (leg < 0 || leg >= outputHeader.Length)
            {
                outputSlot = FixedRoutes.SILENCE;
                return false;
            }
            outputSlot = outputHeader[leg];
            return true;
        }

        #endregion

        /// <summary>
        /// Unlike GetDspOutputSlot, this does not range-check the leg, so callers must pass a leg
        /// inside the array. OutputSlotChanged is raised only when the slot actually changes.
        /// </summary>
        public void DisableAspect(int leg, int outputSlot) 
        {
            if (outputHeader[leg] != outputSlot)
            {
                outputHeader[leg] = outputSlot;
                OutputSlotChanged?.Invoke(this, new DspSlotEventArgs(leg, outputSlot));
            }
        }
    }
}
