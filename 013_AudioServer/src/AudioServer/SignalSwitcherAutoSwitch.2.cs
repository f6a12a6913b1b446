namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.AudioServer.CentreSectionLib;
    using PRIRORA.AudioServer.ProcessingBlockLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Switches a signal switcher between input A and input B, depending on signal presence on the effects rack slot selected for it.
    /// </summary>
    internal class GroupConverter : ISignalDetectorAssociate
    {
        private static readonly SeverityTraceSource _TraceSource = new SeverityTraceSource("SignalSwitcherAutoSwitch");

        private const string _NO_SIGNALDETECTOR_SLAVE_NAME = "NO SIGNAL DETECTOR";

        /// <summary> Cached names of the effects rack slots.</summary>
        private static readonly Dictionary<int, string> _dspDisplayValues = new Dictionary<int, string>();

        /// <summary>
        /// Map of the effects rack slots holding effects.  Used to find the DSP that owns the selected slot.
        /// </summary>
        private static readonly Dictionary<int, DockingPaneSet> _fxRackData = new Dictionary<int, DockingPaneSet>();

        /// <summary>
        /// Information describing a single FX RACK slot location.
        /// </summary>
        private class DockingPaneSet
        {
            private readonly AssignerRegularity _dspOwningRegularity;
            private readonly int _dspOwningRegular;
            public DockingPaneSet(EffectsRackSlotContentValueEventArgs sarg)
            {
                _dspOwningRegularity = sarg.SlaveRegularity;
                // Only the first slave regular is kept; SlaveRegulars must hold at least one
                // entry.
                _dspOwningRegular = sarg.SlaveRegulars[0];
            }
            public AssignerRegularity DspOwningRegularity { get { return _dspOwningRegularity; } }
            public int DspOwningRegular { get { return _dspOwningRegular; } }
        }

        /// <summary> Locks the slot name and slot content caches. </summary>
        private static readonly object _fxRackDataLockObj = new object();

        /// <summary>
        /// Fires with the slot index when the name of an effects rack slot changes.
        /// </summary>
        private static event System.Action<int> _trimSelectionChanged;

        /// <summary>
        /// Fires when the content of an effects rack slot changes.
        /// </summary>
        private static event System.Action _updateEffectsRackSlotNames;

        /// <summary>
        /// Slot name formatter.
        /// </summary>
        private static readonly FormattedLegendCache _logicInputNamer = new FormattedLegendCache(new[] { "R{0}:S{1}", "Rack {0}, Slot {1}" });

        /// <summary>
        /// Slot name formatter for a selected slot without a signal detector.
        /// </summary>
        private static readonly FormattedLegendCache _logicInputNamerSs = new FormattedLegendCache(new[] { "{0}:{1}X", "Rack {0}, Slot {1}\n" + _NO_SIGNALDETECTOR_SLAVE_NAME });
        private static readonly string[] _N_A_LEGEND = new string[] { "None" };
        private static readonly string[] _N_A_DISPLAY_FORMATTER = new string[] { "N/A" };

        /// <summary>Do not switch more frequently than every 100 ms.</summary>
        private static readonly TimeSpan _ASYNC_SEARCH = TimeSpan.FromMilliseconds(100);

        /// <summary>The signal switcher this controls.</summary>
        private readonly AspectOptions _switch;

        /// <summary>Input B selection of the signal switcher.</summary>
        private readonly FormScope _inputB;

        /// <summary>When set, input A is chosen while signal is present.</summary>
        private readonly IconResolver _signalDetectorSelOut;

        /// <summary>Selects the effects rack slot whose signal detector is followed.</summary>
        private readonly AspectSerializer _crossfader;

        /// <summary>Flip-flop timer.</summary>
        private readonly Timer _timer;

        private bool _flipFlopTimerEnabled;

        /// <summary>True if input B should be selected.</summary>
        private bool _toggleActive;

        private readonly Dictionary<int, RealToSwitch> _configurationToSignalSwitcherMapping = new Dictionary<int, RealToSwitch>();

        private readonly object _switchInputEnabledLockObj = new object();

        /// <summary>
        /// Creates the slot selector and a switch function for each effects rack slot.
        /// </summary>
        /// <param name="switch"></param>
        public GroupConverter(AspectOptions @switch)
        {
            _switch = @switch;
            _inputB = _switch.InputBFn;
            _switch.StoreFunction(_crossfader = new AspectSerializer(_switch.Regular, _switch.AutoSection, this), null);
            _switch.StoreFunction(_signalDetectorSelOut = new IconResolver(_switch.Regular), null);

            // One switch function per rack slot, plus one for AspectSerializer.manager, which has
            // no rack slot and is skipped when legends are built.
            foreach (var sltIndx in AssignerRegularityHelper.AllRegulars(AssignerRegularity.RackItem).Concat(new[] { AspectSerializer.manager }))
            {
                _configurationToSignalSwitcherMapping[sltIndx] = new RealToSwitch(_crossfader.GenericAssignerFunction.Id, _crossfader.GenericAssignerFunction.Id.Name + ".Switch" + sltIndx,
                                                                                   _N_A_LEGEND, sltIndx, null, null,
                                                                                   AssignerFunctionLocation.Supplier, 1e-7, null, null, false);
            }

            // Created without a due time, so it stays idle until SignalIsPresentChanged first
            // starts it.
            _timer = new Timer(FlipFlopTimerCallback);

            // Static events hold this instance from then on; every switcher created is refreshed
            // on every slot change for the life of the process.
            _updateEffectsRackSlotNames += OnSlotContentChanged;
            _trimSelectionChanged += OnSlotNameChanged;
            // Association must come first; legends and validities then read the same
            // CurrentLogicDepth under the same lock.
            UpdateFxRackAssociation();
            UpdateLegends();
            UpdateValidity();
        }

        /// <summary>Relabels the slot functions if the named slot matters here.</summary>
        private void OnSlotNameChanged(int seed)
        {
            // Relabels only for slots holding effects or the currently selected slot, the only
            // ones whose legend shows the slot name.
            lock (_fxRackDataLockObj) if (_fxRackData.ContainsKey(seed) || seed == CurrentLogicDepth) UpdateLegends();
        }

        /// <summary>Listens to the names and contents of all effects rack slots.</summary>
        public static void FormatOutline()
        {
            // Call once at start-up: every call adds another control and handler per slot, so slot
            // events would be cached and raised more than once.
            foreach (var rtc in AssignerRegularityHelper.AllRegulars(AssignerRegularity.RackItem))
            {
                // Slot name
                var questionLabel = new EventAssignerControl("SignalSwitcher.FxRackSlotName", AssignerRegularity.RackItem, rtc, 0);
                questionLabel.DisplayChanged += OnFxRackSlotNameChanged;
                Assigner.TheAssigner.AssignByName(questionLabel.Id, AssignerControlLocation.Backing, "Name", AssignerRegularity.RackItem, rtc, 0, AssignerFunctionLocation.SupplierClient);

                // Slot content
                questionLabel = new EventAssignerControl("SignalSwitcher.FxRackSlotContent", AssignerRegularity.RackItem, rtc, 0);
                questionLabel.DisplayChanged += OnFxRackSlotContentChanged;
                Assigner.TheAssigner.AssignByName(questionLabel.Id, AssignerControlLocation.Backing, "FXRackSlotContent", AssignerRegularity.RackItem, rtc, 0, AssignerFunctionLocation.SupplierClient);
            }
        }

        /// <summary>Cache effects rack slot names, and if changed, notify the switchers.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnFxRackSlotNameChanged(object sender, ValueEventArgs e)
        {
            EventAssignerControl control = sender as EventAssignerControl;
            if (control == null || control.Regularity != AssignerRegularity.RackItem)
                return;

            TextValueEventArgs textArgs = e as TextValueEventArgs;
            if (textArgs == null) return;

            int regidx = control.Regular;
            bool changed = false;

            lock (_fxRackDataLockObj)
            {
                var value = textArgs.TxtValue;

                // Cache the new value if its changed; if it hasn't changed we just leave everything as-is.
                if (!_dspDisplayValues.ContainsKey(regidx) || !String.Equals(value, _dspDisplayValues[regidx]))
                {
                    _dspDisplayValues[regidx] = value;
                    changed = true;
                }
            }

            // Raised outside the lock; handlers take the same lock themselves, and raising under
            // it would hold the lock through every switcher's refresh.
            if (changed) _trimSelectionChanged?.Invoke(regidx);
        }

        /// <summary>Cache effects rack slot contents, and if changed, notify the switchers.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnFxRackSlotContentChanged(object sender, ValueEventArgs e)
        {
            EventAssignerControl control = sender as EventAssignerControl;
            if (control == null || control.Regularity != AssignerRegularity.RackItem)
                return;

            EffectsRackSlotContentValueEventArgs eu = e as EffectsRackSlotContentValueEventArgs;
            if (eu == null) return;

            int regidx = control.Regular;

            // Only slots holding effects are cached.
            bool isFx = eu.EffectsRackType == EffectsRackType.EffectsRackOutput;
            bool changed = false;

            lock (_fxRackDataLockObj)
            {
                // Cache the new value if it's an fx rack -- otherwise just erase an old entry if it's there.
                if (isFx)
                {
                    // Every effects report replaces the entry and raises the event, even when the
                    // owning DSP is unchanged.
                    _fxRackData[regidx] = new DockingPaneSet(eu);
                    changed = true;
                }
                else if (_fxRackData.ContainsKey(regidx))
                {
                    _fxRackData.Remove(regidx);
                    changed = true;
                }
            }

            // Raised outside the lock for the same reason as the name event.
            if (changed) _updateEffectsRackSlotNames?.Invoke();
        }

        /// <summary>
        /// Simple name getter.
        /// </summary>
        public string Name { get { return "SignalSwitcher"; } }

        /// <summary>
        /// Provides access to my regularity.
        /// </summary>
        public AssignerRegularity Regularity { get { return _switch.Regularity; } }

        /// <summary>
        /// Provides access to my regular.
        /// </summary>
        public int Regular { get { return _switch.Regular; } }

        /// <summary>
        /// Currently selected effects rack slot.
        /// </summary>
        private int CurrentLogicDepth { get { return _crossfader.CurrentIntValue; } }

        /// <summary>
        /// Refreshes everything after a slot content change.
        /// </summary>
        private void OnSlotContentChanged()
        {
            UpdateFxRackAssociation();
            UpdateLegends();
            UpdateValidity();
        }

        /// <summary>
        /// Refreshes the association with the selected slot, the legends and the validities.
        /// </summary>
        public void EditDomain()
        {
            UpdateFxRackAssociation();
            UpdateLegends();
            UpdateValidity();
        }

        /// <summary>
        /// Associates this switcher with the DSP owning the selected slot, or with none.
        /// </summary>
        private void UpdateFxRackAssociation()
        {
            lock (_fxRackDataLockObj)
            {
                DockingPaneSet dspSpot;
                // A selected slot holding effects links this switcher to the DSP that owns the
                // slot; any other selection, including the manager value, drops the link.
                if (_fxRackData.TryGetValue(CurrentLogicDepth, out dspSpot))
                {
                    DiskQueue.DeleteAction(this, dspSpot.DspOwningRegularity, dspSpot.DspOwningRegular);
                }
                else
                {
                    DiskQueue.EditDrive(this);
                }
            }
        }

        /// <summary>Updates the validities of the slot switch functions.</summary>
        private void UpdateValidity()
        {
            lock (_fxRackDataLockObj)
            {
                int id = CurrentLogicDepth;

                foreach (var regidxrtsfPair in _configurationToSignalSwitcherMapping)
                {
                    int respSlot = regidxrtsfPair.Key;
                    AssignerFunction eFunc = regidxrtsfPair.Value.SwitchFunction;

                    // Input is valid for the manager entry and for slots holding effects.
                    bool flag1 = respSlot == AspectSerializer.manager || _fxRackData.ContainsKey(respSlot);
                    // Output is also valid for the selected slot, even without effects, so the
                    // current choice still shows as patched.
                    bool controlsInput = flag1 || respSlot == id;

                    // Both setters run before the check, so each function is prepared again at
                    // most once even when both validities change.
                    bool hasIn = eFunc.SetInputValidity(flag1  ? InputValidity.Ok : InputValidity.NoPatch, false);
                    bool hasOut = eFunc.SetOutputValidity(controlsInput ? OutputValidity.Ok : OutputValidity.NoPatch, false);

                    if (hasIn || hasOut)
                        eFunc.PrepareAgain();
                }
            }
        }

        /// <summary>
        /// Updates the legends of the slot switch functions.
        /// </summary>
        private void UpdateLegends()
        {
            lock (_fxRackDataLockObj)
            {
                int reg = CurrentLogicDepth;

                foreach (var cf in _configurationToSignalSwitcherMapping)
                {
                    var slotIndex = cf.Key;
                    // The manager entry keeps the legend it was created with.
                    if (slotIndex == AspectSerializer.manager) continue;

                    var switchFunction = cf.Value.SwitchFunction;

                    int rack;
                    int slot;
                    EffectsRackMap.GetRackAndRackElement(slotIndex, out rack, out slot);

                    // A slot with no cached name, or an empty one, shows only its rack and slot
                    // position.
                    string slotName = _dspDisplayValues.ContainsKey(slotIndex) ? _dspDisplayValues[slotIndex] : String.Empty;
                    bool hasName = slotName != String.Empty;

                    if (_fxRackData.ContainsKey(slotIndex))
                    {
                        var legends = _logicInputNamer.GetLegends(new object[] { rack, slot });

                        // Show the slot name, keeping the short legend where the name is longer.
                        if (hasName)
                            legends = legends[0].Length < slotName.Length ? new[] { legends[0], slotName } : new[] { slotName };

                        switchFunction.ReplaceLegends(legends, true);
                    }
                    else if (slotIndex == reg)
                    {
                        var legends = _logicInputNamerSs.GetLegends(new object[] { rack, slot });

                        if (hasName)
                            legends = new[] { legends[0], slotName + "\n" + _NO_SIGNALDETECTOR_SLAVE_NAME };

                        switchFunction.ReplaceLegends(legends, true);
                    }
                    else
                        switchFunction.ReplaceLegends(_N_A_DISPLAY_FORMATTER, true);
                }
            }
        }

        /// <summary>Signal detector transition.</summary>
        /// <param name="signalIsPresent"></param>
        public void SignalIsPresentChanged(bool signalIsPresent)
        {
            lock (_switchInputEnabledLockObj)
            {
                // Signal loss always asks for input B. With signal present, the select-out setting
                // forces input A; otherwise the current input is kept, so regaining signal alone
                // never moves the switcher back to A.
                if (!signalIsPresent)
                    _toggleActive = true;
                else if (_signalDetectorSelOut.CurrentBoolValue.BoolValue)
                    _toggleActive = false;
                else
                    _toggleActive = _inputB.CurrentBoolValue.BoolValue;

                // The first change after a quiet period is applied at once. Changes arriving while
                // the hold timer runs only record the wanted input in _toggleActive, and the timer
                // callback applies the last one.
                if (!_flipFlopTimerEnabled)
                {
                    _TraceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: Signal {2} - updating routes on initial change in signal presence", _switch.Regularity, _switch.Regular, signalIsPresent ? "detected" : "lost");
                    // The hold timer is started only when the input actually changed, so a
                    // transition that leaves the input as it was does not hold off the next one.
                    if (UpdateSelectedInput())
                    {
                        // One-shot: the infinite period means the callback runs once, and it
                        // clears _flipFlopTimerEnabled so the next transition is applied
                        // immediately again.
                        _timer.Change(_ASYNC_SEARCH, Timeout.InfiniteTimeSpan);
                        _flipFlopTimerEnabled = true;
                    }
                }
                else
                {
                    _TraceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: Signal {2} - extending flip-flop timer", _switch.Regularity, _switch.Regular, signalIsPresent ? "detected" : "lost");
                    // Each further transition restarts the full 100 ms, so a signal that keeps
                    // flickering delays the switch until it has been steady for 100 ms.
                    _timer.Change(_ASYNC_SEARCH, Timeout.InfiniteTimeSpan);
                }
            }
        }
        /// <summary>Applies the input selection once the flip-flop timer has run out.</summary>
        /// <param name="state">Not used.</param>
        private void FlipFlopTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SignalSwitcherAutoSwitch.FlipFlopTimerCallback");
                // Takes the same lock as SignalIsPresentChanged, so the timer cannot clear
                // _flipFlopTimerEnabled between a detector event testing it and restarting the
                // timer.
                lock (_switchInputEnabledLockObj)
                {
                    _TraceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: Updating routes from flip-flop timer", _switch.Regularity, _switch.Regular);
                    // Applies whatever _toggleActive holds at expiry, which may differ from the
                    // value that started the timer.
                    UpdateSelectedInput();
                    _flipFlopTimerEnabled = false;
                }
            }
            catch (Exception ex)
            {
                _TraceSource.TraceEvent(TraceEventType.Error, 0, String.Format("{0} {1}: FlipFlopTimerCallback failed with {2}", _switch.Regularity, _switch.Regular, "{0}"), ex);
                // The exception is rethrown only when the process is configured to end on
                // unhandled exceptions; otherwise it is logged and the timer thread carries on.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                // Runs on success and on failure, so the debug name set at the start never stays
                // on the pooled thread.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary> Set the input depending upon the identified signal presence.</summary>
        /// <returns>True if the selected input was changed.</returns>
        private bool UpdateSelectedInput()
        {
            // Writes only on a real change, so the return value tells the caller whether to start
            // the hold timer.
            if (_toggleActive != _inputB.CurrentBoolValue.BoolValue)
            {
                // _toggleActive true selects input B, false selects input A.
                _inputB.SetValue(_toggleActive ? BoolValueEventArgs.True : BoolValueEventArgs.False, false, default(FunctionNewValueOrigin));
                _TraceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: Routes changed to input {2}", _switch.Regularity, _switch.Regular, _toggleActive ? "B" : "A");
                return true;
            }

            return false;
        }
    }
    static class NetworkEventArgs
    {
        /// <summary>All signal switcher input types.</summary>
        public static readonly IEnumerable<SignalSwitcherInputType> lockCache = Enum.GetValues(typeof(SignalSwitcherInputType)).Cast<SignalSwitcherInputType>();

        /// <summary>Display name of the input.</summary>
        public static string ReplacePage(this SignalSwitcherInputType slength)
        {

            switch (slength)
            {
                // Every value other than InputACommon is reported as input B.
                case SignalSwitcherInputType.InputACommon: return "Input A";
                default: return "Input B";
            }
        }

        /// <summary>Routing point of the input.</summary>
        public static RoutingAssignerArgs.RoutingPoint ShowNetwork(this SignalSwitcherInputType input)
        {
            switch (input)
            {
                // Every value other than InputACommon uses the second routing point.
                case SignalSwitcherInputType.InputACommon: return RoutingAssignerArgs.RoutingPoint.RoutingPoint1;
                default: return RoutingAssignerArgs.RoutingPoint.RoutingPoint2;
            }
        }
    }

    /// <summary>
    /// Azimuth from -180° to 180°.
    /// </summary>
    internal class ToolboxEventArgs : RealGenericFunction
    {
        /// <summary>
        /// Labels.
        /// </summary>
        private static readonly string[] NoBuilderSource = { "Az", "Azmth", "Azimuth" };

        private static readonly RealValueEventArgs _bubbleeReplies = new RealValueEventArgs(0.0);

        private readonly BookmarkTree _util;
        
        /// <summary>
        /// Initialise base for use with SetFunctions.
        /// </summary>
        /// <param name="name">Base name of assignable functionality. This is the name used without indexing suffixes.</param>
        /// <param name="regularity">Functionality regularity.</param>
        /// <param name="regular">Which functionality regularity should kick in.</param>
        /// <param name="offs">What functionality offset off the vehicle's current functionality etc. etc. should kick in. This value should have be set to zero in situations where this parameter is not required.</param>
        /// <param name="util">Owner notified of hardware updates.</param>
        public ToolboxEventArgs(string name, AssignerRegularity regularity, int regular, int offs, BookmarkTree util)
          : base(_bubbleeReplies, -180.0, 180.0, Double.NaN, Double.NaN, false)
        {
            _util = util;
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, offs, DisplayAs.Lin, NoBuilderSource, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1.0, DisplayUnits.Normal, default(KnobGenericAssignerFunction.LinkBehaviour), false, false),
                              new OffsetRealSnapshotStorageGenericStorage(this, _util.AutoSection, null),
                              new OffsetRelativeMasterSlaveGenericGrouping(this, (MasterLevelGroupLockout)null));
        }

        /// <summary>
        /// Every value change is passed to the owner to publish.
        /// </summary>
        protected override void UpdateHardware()
        {
            _util.PublishActivity();
        }
    }
    /// <summary>
    /// Ambisonics output normalisation.
    /// </summary>
    internal class DialogLayout : EnumGenericFunction<AmbisonicsNormalisation>
    {

        internal static readonly string[] activePropStore = { "Norm", "Out Norm", "Output Norm" };
        /// <summary>
        /// N3D is the default normalisation.
        /// </summary>
        public static readonly EnumValueEventArgs<AmbisonicsNormalisation> colorSet = new EnumValueEventArgs<AmbisonicsNormalisation>(AmbisonicsNormalisation.N3D);

        private readonly BookmarkTree _util;

        /// <summary>
        /// Initialise base for use with SetFunctions.
        /// </summary>
        /// <param name="name">Button name.</param>
        /// <param name="regularity">Functionality regularity.</param>
        /// <param name="regular">Which functionality regularity should kick in.</param>
        /// <param name="offs">Which functionality offset off the vehicle's current functionality etc. etc. should kick in.</param>
        /// <param name="util">Owner notified of hardware updates.</param>
        public DialogLayout(string name, AssignerRegularity regularity, int regular, int offs, BookmarkTree util)
            : base(colorSet, null, false)
        {
            _util = util;
            base.SetFunctions(new EnumGenericAssignerFunction<AmbisonicsNormalisation>(name, regularity, regular, offs, activePropStore, this, DisplayAs.AmbisonicsDecode),
                              new SnapshotStorageGenericStorage(this, _util.AutoSection, null),
                              new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            _util.NavigateClient();
        }
    }
    /// <summary>
    /// Auto cue switch.
    /// </summary>
    internal class PartitionLayout : BoolGenericFunction
    {
        /// <summary>
        /// Auto cue is off by default.
        /// </summary>
        private static readonly BoolValueEventArgs _bubbleeReplies = BoolValueEventArgs.False;
        private static readonly string[] CategorySet = { "ACue", "Auto Cue" };

        private readonly PartitionToken _util;

        /// <summary>
        /// Initialise base for use with SetFunctions.
        /// </summary>
        /// <param name="name">Button name.</param>
        /// <param name="regularity">Functionality regularity.</param>
        /// <param name="regular">Which functionality regularity should kick in.</param>
        /// <param name="offs">Which functionality offset off the vehicle's current functionality etc. etc. should kick in.</param>
        /// <param name="util">Owner notified of hardware updates.</param>
        /// <param name="catFilter">Defaults to <see cref="CategorySet"/></param>
        public PartitionLayout(string name, AssignerRegularity regularity, int regular, int offs, PartitionToken util, string[] catFilter = null)
            : base(_bubbleeReplies, false)
        {
            // A null catFilter uses the default labels. This value is stored in the show file, not
            // in snapshots, and is never grouped.
            base.SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, offs, catFilter ?? CategorySet, this),
                              new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType)),
                              new NoGenericGrouping(this));
            _util = util;
        }

        protected override void UpdateHardware()
        {
            _util.DisableDeployment();
        }
    }
    /// <summary>
    /// Transients control from 1 to 11.
    /// </summary>
    internal class AddinEditor : RealGenericFunction
    {
        /// <summary>
        /// Knob range 1 to 11; the default is the minimum, 1.
        /// </summary>
        public const double propStoreList = 1.0;
        public const double activeLine = 11.0;

        /// <summary>
        /// Labels.
        /// </summary>
        private static readonly string[] categorySet = new[] { "Trns", "Trans", "Transients" };

        private static readonly RealValueEventArgs _bubbleeReplies = new RealValueEventArgs(propStoreList);
        private readonly DeploymentConverter _util;

        /// <summary>
        /// Initialise base for use with SetFunctions.
        /// </summary>
        /// <param name="name">Base name of assignable functionality. This is the name used without indexing suffixes.</param>
        /// <param name="regularity">Functionality regularity.</param>
        /// <param name="regular">Which functionality regularity should kick in.</param>
        /// <param name="offs">What functionality offset off the vehicle's current functionality etc. etc. should kick in. This value should have be set to zero in situations where this parameter is not required.</param>
        /// <param name="util">Owner notified of hardware updates.</param>
        public AddinEditor(string name, AssignerRegularity regularity, int regular, int offs, DeploymentConverter util)
            : base(_bubbleeReplies, propStoreList, activeLine, Double.NaN, Double.NaN, false)
        {
            _util = util;

            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, offs, DisplayAs.Lin, categorySet, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1.0, DisplayUnits.Normal, default(KnobGenericAssignerFunction.LinkBehaviour), false, false),
                              new OffsetRealSnapshotStorageGenericStorage(this, _util.AutoSection, null),
                              new OffsetRelativeMasterSlaveGenericGrouping(this, (MasterLevelGroupLockout)null));
        }

        /// <summary>
        /// Dial position as a percentage of its range.
        /// </summary>
        public double NavigateActivator
        {
            get
            {
                // Knob markers go from 1 to 11
                return 100.0 * (CurrentRealValue.RealValue - propStoreList) / (activeLine - propStoreList);
            }
        }

        protected override void UpdateHardware()
        {
            _util.EnableAssembly();
        }
    }

    /// <summary>
    /// Bell frequency from 100 Hz to 10 kHz.
    /// </summary>
    internal class PaneLayout : RealGenericFunction
    {
        private readonly DeploymentConverter _util;
        /// <summary>
        /// Default 1000 Hz, the geometric middle of 100 Hz to 10 kHz, so it sits at the centre of
        /// the log-scaled knob.
        /// </summary>
        private static readonly RealValueEventArgs _bubbleeReplies = new RealValueEventArgs(1000.0);

        /// <summary>
        /// Initialise base for use with SetFunctions.
        /// </summary>
        /// <param name="name">Button name.</param>
        /// <param name="regularity">Functionality regularity.</param>
        /// <param name="regular">Which functionality regularity should kick in.</param>
        /// <param name="offs">Which functionality offset off the vehicle's current functionality etc. etc. should kick in.</param>
        /// <param name="util">Owner notified of hardware updates.</param>
        public PaneLayout(string name, AssignerRegularity regularity, int regular, int offs, DeploymentConverter util)
            : base(_bubbleeReplies, 100.0, 10000.0, Double.NaN, Double.NaN, false)
        {
            _util = util;

            // CategorySet is declared at the end of the class; static initialisation has already
            // run before this constructor.
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, offs, DisplayAs.FrequencyHz, CategorySet, this, false, ScaleType.Log, Double.NaN, Double.NaN, 1.0, DisplayUnits.Normal, default(KnobGenericAssignerFunction.LinkBehaviour), false, false),
                              new FactorRealSnapshotStorageGenericStorage(this, _util.AutoSection, null),
                              new FactorRelativeMasterSlaveGenericGrouping(this, (MasterLevelGroupLockout)null));
        }

        protected override void UpdateHardware()
        {
            _util.AllocatePage();
        }
        /// <summary>
        /// Labels.
        /// </summary>
        private static readonly string[] CategorySet = { "Freq", "Bell Freq", "Bell Frequency" };
    }
}
