/*
 * Turns panel hardware events into assigner function values and sends the resulting state back to
 * displays. Select switches work as a loop: a PageGroupAttribute control passes LED and prepare
 * data to its owning AspectAttributeGroupAttribute, which forwards them to a paired
 * ToolboxLayoutGroupAttribute function for display, while switch input from that function goes
 * back through the same owner to the group's manager. WindowInfoGroupAttribute runs one bank
 * slot's colour, name, call and swap-bank functions and calls its LayerSelectionBlock when they
 * are pressed. DriveTokenGroupAttribute records which tile each channel view shows and moves a
 * shared spill-info control to the channel showing its own tile. The other types relay one value
 * each: a bus selection on switch release, a clone index to registered groups, layer-push text to
 * the layer manager, a selected index to displays, and path labels into soft-key menu items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CommandInterpreterLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using SelectSwitchManager = PRIRORA.GraphicsAssignerLib.SelectSwitchManager;


// ReSharper disable once CheckNamespace
namespace GraphicsAssigner  {
    /// <summary>
    /// A "Sel" LED button that makes its own regularity and regular the current selection of the
    /// shared BusSelectFunction, and lights only while that selection matches it.
    /// </summary>
    internal class SolutionTableGroupAttribute : AssignerFunction {
        private static readonly SeverityTraceSource LayoutSwitcherLoadTrace = new SeverityTraceSource("BusSelectSwitchFunction");
        private static readonly string[] SelectOption = {"Sel"};
        readonly BusSelectFunction _busSelectFunction;

        /// <summary>
        /// Starts with the LED off. It takes input from hardware and sends output to hardware, so
        /// the button is live as soon as it is built.
        /// </summary>
        public SolutionTableGroupAttribute(string name, AssignerRegularity regularity,
            int regular, int index, BusSelectFunction busSelectFunction) 
            : base(name, regularity, regular, index, DisplayAs.Led, LedValueEventArgs.Off, 
                InputValidity.InputFromHardware, OutputValidity.OutputToHardware, DisplayUnits.Units1, LedColourType.Green, true) {
            AddLegends(SelectOption);
            _busSelectFunction = busSelectFunction;
        }

        /// <summary>
        /// Only switch events are handled. Any other value is traced as an error and dropped, and
        /// the bus selection stays as it was.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
            SwitchValueEventArgs switchEvent = e as SwitchValueEventArgs;
            if (switchEvent == null) {
                LayoutSwitcherLoadTrace.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;
            }

            // The selection changes on release, fast or normal, and never on press. Holding the
            // button therefore changes nothing until it is let go.
            if (switchEvent.SwitchValue == SwitchEventType.ReleasedFast || switchEvent.SwitchValue == SwitchEventType.Released) {
                _busSelectFunction.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular), false);
            }
        }

        /// <summary>
        /// Rebuilds the LED from the bus function's current selection, not from local state, so
        /// every button sharing that bus function agrees after a call. For example, if the
        /// selection is (Button, 3), only the button built with that regularity and regular 3 sends
        /// On, and the others send Off.
        /// </summary>
        public void DisconnectXmlFileAndClearServer() {
            RegularityRegularValueEventArgs valueForButton = _busSelectFunction.CurrentSelection;
            LedValueEventArgs onArgs = valueForButton.Regularity == Regularity && valueForButton.Regular == Regular
                ? LedValueEventArgs.On : LedValueEventArgs.Off;
            
            SendToDisplays(onArgs);
        }
    }

    /// <summary>
    /// A number function, starting at -1, that passes every integer it receives to each registered
    /// EffectFunctionGroup as a clone index.
    /// </summary>
    internal class DirectoryTableGroupAttribute : AssignerFunction {
        /// <summary>
        /// Because this is a set, registering the same group twice does nothing. Registration and
        /// Input both lock on the set itself.
        /// </summary>
        readonly HashSet<EffectFunctionGroup> _effectFunctionGroups = new HashSet<EffectFunctionGroup>();

        public DirectoryTableGroupAttribute(string name, AssignerRegularity regularity,
            int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.Number,
                new IntValueEventArgs(-1), InputValidity.InputFromHardware, OutputValidity.OutputToHardware,
                DisplayUnits.Units1, LedColourType.Green, true) {
            // do nothing
        }

        /// <summary>
        /// Adds a group that will receive later clone requests. There is no removal here, so a
        /// registered group stays registered.
        /// </summary>
        internal void ReplaceXmlFileAndClearServer(EffectFunctionGroup effectFunctionGroup) {
            lock (_effectFunctionGroups) {
                _effectFunctionGroups.Add(effectFunctionGroup);
            }
        }

        protected override void Input(ValueEventArgs e) {
            IntValueEventArgs cloneIndexEvent = e as IntValueEventArgs;
            if (cloneIndexEvent != null) {
                // ToList is needed because the Groups add themselves to this list when the transfer
                List<EffectFunctionGroup> effectFunctionGroups;
                // The lock is held only long enough to copy the set. CloneGroup then runs without
                // it, so a group that registers during the call does not wait on the lock. Groups
                // added during the loop are not cloned in this pass.
                lock (_effectFunctionGroups) {
                    effectFunctionGroups = _effectFunctionGroups.ToList();
                }
                foreach (EffectFunctionGroup effectFunctionGroup in effectFunctionGroups) {
                    effectFunctionGroup.CloneGroup(cloneIndexEvent.IntValue);
                }
            }
        }
    }


    /// <summary>
    /// Follows the tile id reported by each channel view and assigns one shared spill-info control
    /// to the "SpillInfo" button of a channel showing this object's tile. When a spill request
    /// arrives through that control, it spills the layer stored by RemoveDrive.
    /// </summary>
    internal class DriveTokenGroupAttribute {
        readonly int _tileId;
        readonly AssignerControl _spillInfoControl;
        IAssignerLayer _layer;
        string _layerName;
        /// <summary>
        /// Maps a channel view index (1 to MaxChannelViews) to the last tile id that channel
        /// reported. It is read and written only under _tileIdsLock.
        /// </summary>
        readonly Dictionary<int, int> _tileIdsByChannel = new Dictionary<int, int>();
        readonly object _tileIdsLock = new object();

        public DriveTokenGroupAttribute(int tileId) {
            _tileId = tileId;
            const string dbPrefix = "GroupAssignerSpillHelper";
            
             // Make spill info for this group common 
            AutoEventAssignerControl  spillInfo = new AutoEventAssignerControl(dbPrefix + ".SpillInfo",
                AssignerRegularity.Switch, 0, 0);
            spillInfo.DisplayChanged += OnSpillInfoDisplayChanged;
            _spillInfoControl = spillInfo;

            // Set up update events from all tile selectors to trigger a hit test on update
            for (int i = 1; i <= UISizes.MaxChannelViews; i++) {
                AutoEventAssignerControl tileCallToScreen = new AutoEventAssignerControl(dbPrefix + ".TileCalledToScreen",
                AssignerRegularity.Switch, 0, i);
                tileCallToScreen.DisplayChanged += OnTileCalledToScreenChanged;

                Assigner.TheAssigner.AssignByName(tileCallToScreen, "TileIdCalledToScreen",
                    AssignerRegularity.VisualQueueMessage, 0, i,
                    AssignerFunctionLocation.VisualQueueMessageMenu);
            }
        }

        /// <summary>
        /// Stores the layer and layer name used by OnSpillInfoDisplayChanged. Until this is called,
        /// _layer is null and spill requests are ignored.
        /// </summary>
        public void RemoveDrive(IAssignerLayer layer, string layerName) {
            _layer = layer;
            _layerName = layerName;
        }

        /// <summary>
        /// With a channel, the spill-info control is moved to that channel's SpillInfo button.
        /// Without one, it is assigned to NoFunctionId in the manager menu, which detaches it from
        /// every channel.
        /// </summary>
        void AssignSpillInfo(int? channelIndex) {
            if (channelIndex.HasValue) {
                Assigner.TheAssigner.AssignByName(_spillInfoControl, "SpillInfo", AssignerRegularity.Button, 0,
                    channelIndex.Value, AssignerFunctionLocation.VisualQueueMessageMenu);
            } else {
                Assigner.TheAssigner.AssignById(_spillInfoControl,
                    CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.ManagerMenu);
            }
        }

        void OnTileCalledToScreenChanged(object sender, ValueEventArgs e) {
            AssignerControl activator = sender as AssignerControl;
            IntValueEventArgs newDisplayEvent = e as IntValueEventArgs;
            if (activator == null) {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " + sender);
            } else if (newDisplayEvent == null) {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value " + e);
            } else {
                int index = activator.Index;
                lock (_tileIdsLock) {
                    _tileIdsByChannel[index] = newDisplayEvent.IntValue;
                }
            }

            // This runs even after a failed assert, so the assignment is re-evaluated from the
            // channels already stored.
            UpdateSpillInfo();
        }

        /// <summary>
        /// Picks the first channel in dictionary enumeration order whose tile matches. For example,
        /// with _tileId 7 and the map {1:4, 3:7}, it assigns to channel 3. If channel 3 later
        /// reports 5, nothing matches and the control is unassigned. When several channels show the
        /// same tile, which one wins depends on enumeration order.
        /// </summary>
        void UpdateSpillInfo() {
            int? matchingIndex = null;
            lock (_tileIdsLock) {
                foreach (KeyValuePair<int, int> kvp in _tileIdsByChannel) {
                    if (kvp.Value == _tileId) {
                        matchingIndex = kvp.Key;
                        break;
                    }
                }
            }

            // Assignment happens outside the lock, so the assigner is never called while
            // _tileIdsLock is held.
            AssignSpillInfo(matchingIndex);
        }

        /// <summary>
        /// Acts only on layer-position values whose layer name equals the stored name, and only
        /// when the stored layer is a SpillingLayer. In that case it spills at the requested index,
        /// and every other case is ignored.
        /// </summary>
        void OnSpillInfoDisplayChanged(object sender, ValueEventArgs e) {
            LayerPositionValueEventArgs layerPositionValueEventArgs = e as LayerPositionValueEventArgs;
            if (layerPositionValueEventArgs == null) {
                return;
            }
            
            if (_layerName == layerPositionValueEventArgs.LayerName && _layer != null) {
                SpillingLayer layer = _layer as SpillingLayer;
                if (layer != null) {
                    layer.Spill(layerPositionValueEventArgs.LayerIndex);
                }
            }
        }
    }


    /// <summary>
    /// Drives one bank slot on the panel: a read-only colour LED, a name display, a Call button and
    /// an assign-swap-bank button. Presses on the buttons are passed to the owning
    /// LayerSelectionBlock together with this slot's bank index.
    /// </summary>
    internal class WindowInfoGroupAttribute {
        /// <summary>
        /// Starts as false and is not reset by CloseFile, so inversion survives a slot being
        /// disabled and enabled again.
        /// </summary>
        bool _invertDisplay;

        readonly ReadonlyLedAssignerFunction _bankColor;
        readonly StringDisplayAssignerFunction _bankName;
        readonly PressReleaseFunction _bankCall;
        readonly PressReleaseFunction _assignSwapBank;
        private readonly LayerSelectionBlock _layerSelectionBlock;
        private readonly int _bankIndex;
        /// <summary>
        /// These event args are shared, read-only instances reused for every send, which avoids
        /// allocating one per update.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs InvertedBitmap = new InverseTileBitmapDisplayValueEventArgs(true);
        private static readonly InverseTileBitmapDisplayValueEventArgs NormalBitmap = new InverseTileBitmapDisplayValueEventArgs(false);
        private static readonly LedValueEventArgs SwapBankFlash = new LedValueEventArgs(LedStatus.Flash, LedColourType.Red, LedColourType.Green);
        private static readonly LedValueEventArgs LedOff = LedValueEventArgs.Off;

        static readonly SeverityTraceSource LayoutSwitcherLoadTrace = new SeverityTraceSource("BankSelectionBlock");

        public WindowInfoGroupAttribute(LayerSelectionBlock layerSelectionBlock, int regular, int bankIndex) {

            _layerSelectionBlock = layerSelectionBlock;
            _bankIndex = bankIndex;
            _bankColor = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.Led, regular,
                bankIndex, LedStatus.Static);

            _bankName = new StringDisplayAssignerFunction("BankName", AssignerRegularity.Led, regular,
                bankIndex);

            _bankCall = new PressReleaseFunction("BankCall", AssignerRegularity.Led,
                regular, bankIndex);
            _bankCall.AddLegend("Call");
            _bankCall.OnPressed += OnBankCallPressed;

            _assignSwapBank = new PressReleaseFunction("AssignSwapBank", AssignerRegularity.Led,
                regular, bankIndex);
            // These handlers are assigned with "=", which replaces any earlier handler. The Call
            // button uses "+=", which adds to existing ones.
            _assignSwapBank.OnPressed = OnAssignSwapBankPressed;
            _assignSwapBank.OnReleased = OnAssignSwapBankReleased;

            // set up initial state
            CloseFile();
        }

        /// <summary>
        /// Sends the bitmap only when the requested state differs from the stored one. Because the
        /// field starts false, a first call with false sends nothing.
        /// </summary>
        internal void ViewPath(bool invert) {
            LayoutSwitcherLoadTrace.TraceEvent(TraceEventType.Verbose, 0,
                "InvertCallDisplayBitmap set state: {0} member state:{1}", invert, _invertDisplay);
            
            if (_invertDisplay != invert) {
                _invertDisplay = invert;

                _bankName.SendToDisplays(_invertDisplay ? InvertedBitmap : NormalBitmap);
            }
        }

        /// <summary>
           /// Sets status to readonly.
           /// </summary>
        public void CloseFile() {
            // ReSharper disable once LocalizableElement
            LayoutSwitcherLoadTrace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", _bankIndex);

            // Disabling removes output validity, turns the colour LED off, stops Call from
            // accepting hardware input, blanks the name and invalidates swap-bank assignment. The
            // constructor relies on this to start the slot disabled.
            _bankColor.SetOutputValidity(OutputValidity.None, true);
            _bankColor.SendToDisplays(LedOff);

            _bankCall.SetOutputValidity(OutputValidity.None, true);
            _bankCall.SetInputValidity(InputValidity.None, true);

            _bankName.SendToDisplays(new TextValueEventArgs(string.Empty));
            _assignSwapBank.SetValidity(false);
        }

        /// <summary>
        /// Enables the slot with the given colour and name. The LED's second colour is fixed to
        /// green.
        /// </summary>
        public void UpdateBitmap(LedColourType colour, string name, bool isSwapBank) {
            LayoutSwitcherLoadTrace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", _bankIndex);

            _bankColor.SetOutputValidity(OutputValidity.OutputToHardware, true);
            _bankColor.SendToDisplays(new LedValueEventArgs(LedStatus.On, colour, LedColourType.Green));

            _bankCall.SetOutputValidity(OutputValidity.OutputToHardware, true);
            _bankCall.SetInputValidity(InputValidity.InputFromHardware, true);

            _bankName.SendToDisplays(new TextValueEventArgs(name));

            // A bank that is already the swap bank cannot be assigned as the swap bank again, so
            // its assign button is made invalid.
            _assignSwapBank.SetValidity(!isSwapBank);
        }

        /// <summary>
        /// Lights the Call button when the bank is selected and turns it off when it is not. It
        /// changes nothing else about the slot.
        /// </summary>
        public void DeleteMemory(bool selected) {
            LayoutSwitcherLoadTrace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", _bankIndex, selected);
            _bankCall.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        void OnBankCallPressed() {
            LayoutSwitcherLoadTrace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", _bankIndex);
            _layerSelectionBlock.PrintDialog(_bankIndex);
        }

        /// <summary>
        /// Hands the bank to the LayerSelectionBlock and then flashes the button red and green
        /// while it is held. The release handler passes only the release on to the block.
        /// </summary>
        void OnAssignSwapBankPressed() {
            LayoutSwitcherLoadTrace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", _bankIndex);
            _layerSelectionBlock.BatchBuildNode(_bankIndex);
            _assignSwapBank.SendToDisplays(SwapBankFlash);
        }

        void OnAssignSwapBankReleased() {
            _layerSelectionBlock.AssignSwapBankReleased();
        }
    }


    /// <summary>
    /// A combo-box function named "LayerPush". It sends text input to the LayerManager and displays
    /// the layer and spill index the manager reports back.
    /// </summary>
    internal class FormQueueGroupAttribute : AssignerFunction {
        readonly LayerManager _layerManager;

        public FormQueueGroupAttribute(LayerManager layerManager)
            : base("LayerPush", AssignerRegularity.VisualQueueMessage, 0, 0, DisplayAs.ComboBox,
                null, InputValidity.InputFromHardware, OutputValidity.OutputToHardware,
                DisplayUnits.Units1, LedColourType.Green, true) {
            _layerManager = layerManager;
        }

        /// <summary>
        /// Input that is not text is ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
            TextValueEventArgs layerPush = e as TextValueEventArgs;
            if (layerPush != null) {
                _layerManager.ExtractTemplateAndClearServer(layerPush.TxtValue);
            }
        }

        /// <summary>
        /// Gets the spill index for the name from the layer manager and shows it together with the
        /// layer's regulars. The layer argument must not be null, because its Regulars are read.
        /// </summary>
        public void ExtractTemplateAndClearServer(string layerName, HeterogeneousLayer layer) {
            int newSpillIndex = _layerManager.SplitCommandAndClearServer(layerName);
            SendToDisplays(new TileLayerEventArgs(layerName, newSpillIndex, layer.Regulars));
        }
    }


    internal static class DeviceDesignerGroupAttribute {
        /// <summary>
        /// The connectivity monitor updates the paths so it changes every time a connection or disconnection
        /// triggers a gren check. We therefore need to look up the path label since the monitor may have updates the paths.
        /// </summary>
        public static void CloseActivator(this SoftKeyFunctionMenuItem functionMenuItem, Dictionary<Tuple<AssignerRegularity, int>, string> connectionInfoDictionary) {
            // Both arguments are asserted non-null before use.
            PriroraAssert.Assert(functionMenuItem != null);
            PriroraAssert.Assert(connectionInfoDictionary != null);

            // Display-number items take a live path label. Other items look up their (regularity,
            // regular) pair, and a missing pair gives an empty context display instead of an
            // exception.
            if (functionMenuItem.IsDisplayNumber) {
                functionMenuItem.ContextDisplay = PathLabelsMonitor.GetPathLabel(functionMenuItem.Regularity, functionMenuItem.Regular);
            } else {
                Tuple<AssignerRegularity, int> tuple = Tuple.Create(functionMenuItem.Regularity, functionMenuItem.Regular);
                functionMenuItem.ContextDisplay = connectionInfoDictionary.ContainsKey(tuple) ? connectionInfoDictionary[tuple] : string.Empty;
            }
        }
    }

    /// <summary>
    /// The control half of a select switch. It receives LED and prepare data for the switch's
    /// function id, under a name ending in ".SelectMgrCtrl", and passes them to its owning
    /// AspectAttributeGroupAttribute.
    /// </summary>
    internal class PageGroupAttribute : AssignerControl {
        readonly AspectAttributeGroupAttribute _selectSwitch;

        bool _isOn;

        public PageGroupAttribute(FunctionId functionId, AspectAttributeGroupAttribute selectSwitch)
            : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular,
                functionId.Index) {

            _selectSwitch = selectSwitch;
        }

        public bool IsOn {
            get { return _isOn; }
            private set { _isOn = value; }
        }

        /// <summary>
        /// Prepare data is handed on so the paired ToolboxLayoutGroupAttribute can re-prepare with
        /// a copy of it.
        /// </summary>
        public override void Prepare(PrepareEventArgs e) {
            if (_selectSwitch != null) {
                _selectSwitch.RemoveDrive(e);
            }
        }

        /// <summary>
        /// Non-LED values are ignored and leave IsOn unchanged.
        /// </summary>
        public override void Display(ValueEventArgs e) {
            LedValueEventArgs args = e as LedValueEventArgs;
            if (args != null) {
                LedStatus ledStatus = args.LedStatus;
                // Any status other than Static or Off counts as on. For example, On or Flash makes
                // IsOn true, while Static makes it false.
                IsOn = ledStatus != LedStatus.Static && ledStatus != LedStatus.Off;

                if (_selectSwitch != null) {
                    // While the switch is on, the manager's OnArgs replace the incoming LED value
                    // if the manager has set them. Otherwise the incoming value is passed through
                    // unchanged.
                    _selectSwitch.AllocateXmlFile(IsOn && _selectSwitch.Group.Manager.OnArgs != null ? _selectSwitch.Group.Manager.OnArgs : args);
                }
            }
        }
    }

    /// <summary>
    /// The function half of a select switch. Its prepare data comes from the paired control, and
    /// its input is sent back to the owning switch.
    /// </summary>
    internal class ToolboxLayoutGroupAttribute : AssignerFunction {
        readonly AspectAttributeGroupAttribute _selectSwitch;
        PrepareEventArgs _prepareData;

        public ToolboxLayoutGroupAttribute(FunctionId functionId, AspectAttributeGroupAttribute selectSwitch)
            : base(functionId, DisplayAs.ComboBox, null,
                InputValidity.InputFromHardware, OutputValidity.OutputToHardware, DisplayUnits.Units1, LedColourType.Green, true) {

            _selectSwitch = selectSwitch;
        }

        public void FindDatabaseAndClearServer(PrepareEventArgs prepareArgs) {
            // Stores a clone, so later changes to the caller's args do not reach this function. If
            // Clone returns something other than PrepareEventArgs, the field becomes null and the
            // base prepare data is used.
            _prepareData = prepareArgs.Clone() as PrepareEventArgs;
            PrepareAgain();
        }


        /// <summary>
        /// The base collation is used only until a copy has been stored. After that, the stored
        /// copy always wins.
        /// </summary>
        protected override void CollatePrepareData() {
            if (_prepareData == null) {
                base.CollatePrepareData();
                return;
            }

            PrepareData = _prepareData;
        }


        protected override void Input(ValueEventArgs e) {
            _selectSwitch.ShowActivator(e);
        }
    }


    /// <summary>
    /// An output-only number display named name + ".SelectedIndex". It shows the index written to
    /// its property and ignores hardware input.
    /// </summary>
    internal class PackageServiceGroupAttribute : AssignerFunction {
        public PackageServiceGroupAttribute(string name)
            : base(name + ".SelectedIndex", AssignerRegularity.Button, 0, 0,
                DisplayAs.Number, null, InputValidity.None, OutputValidity.OutputToHardware,
                DisplayUnits.Units1, LedColourType.Green, true) {
            // Do nothing
        }

        /// <summary>
        /// A write-only property. Each assignment immediately sends the value to displays, even
        /// when the value has not changed.
        /// </summary>
        public int RegisterSelectionAndClearServer {
            set {SendToDisplays(new IntValueEventArgs(value));}
        }

        protected override void Input(ValueEventArgs e) {
            // Do nothing
        }
    }

    /// <summary>
    /// Joins one select switch's control and function and links them to the owning group's manager.
    /// Switches sort by the group's RemoveDrive value first and then by their position within the
    /// group.
    /// </summary>
    internal class AspectAttributeGroupAttribute : IComparable<AspectAttributeGroupAttribute> {
        readonly int _switchIndex;
        readonly ToolboxLayoutGroupAttribute _selectFunction;
        readonly PageGroupAttribute _selectControl;
        readonly ActivatorLayoutGroupAttribute _group;

        public AspectAttributeGroupAttribute(FunctionId functionId, int regular, ActivatorLayoutGroupAttribute group) {
            _group = group;
            // Switches come in blocks of 12 per LED regular, and positions are counted from 0. For
            // example, if ToIndex returns 2, base1 is 25, so a function regular of 27 gives switch
            // index 2.
            int base1 = AssignerRegularityHelper.ToIndex(AssignerRegularity.Led, regular) * 12 + 1;
            _switchIndex = functionId.Regular - base1;
            // The control and function receive this object before the constructor finishes, so
            // _group and _switchIndex are set first.
            _selectControl = new PageGroupAttribute(functionId, this);
            _selectFunction = new ToolboxLayoutGroupAttribute(functionId, this);
        }

        public ActivatorLayoutGroupAttribute Group {
            get { return _group; }
        }

        public PageGroupAttribute AddSelection {
            get { return _selectControl; }
        }

        public bool ShowTreeNode {
            get { return _selectControl.IsOn; }
        }

        public void RemoveDrive(PrepareEventArgs prepareArgs) {
            _selectFunction.FindDatabaseAndClearServer(prepareArgs);
        }

        /// <summary>
        /// The value is always displayed. The switch index is published as the selected index only
        /// when the manager's ResolvePartition is true and this switch's control is on.
        /// </summary>
        public void AllocateXmlFile(ValueEventArgs value) {
            _selectFunction.SendToDisplays(value);
            if (Group.Manager.ResolvePartition && ShowTreeNode) {
                Group.Manager.SelectedIndexFunction.RegisterSelectionAndClearServer = _switchIndex;
            }
        }

        /// <summary>
        /// Only switch events go to the manager, together with this switch, so the manager can tell
        /// which switch was pressed. Other values are dropped.
        /// </summary>
        public void ShowActivator(ValueEventArgs value) {
            SwitchValueEventArgs switchValueEvent = value as SwitchValueEventArgs;
            if (switchValueEvent != null) {
                Group.Manager.DeleteMemory(this, switchValueEvent);
            }
        }

        public void ResolvePartition(SwitchValueEventArgs switchValueEvent) {
            _selectControl?.Send(switchValueEvent);
        }

        /// <summary>
        /// Orders first by the groups' RemoveDrive value. Only when that is equal does the switch
        /// index decide, so switches 0 to 11 of one group stay together in order.
        /// </summary>
        public int CompareTo(AspectAttributeGroupAttribute b) {
            int compareBankIndex = Group.RemoveDrive.CompareTo(b.Group.RemoveDrive);
            if (compareBankIndex == 0) {
                return _switchIndex.CompareTo(b._switchIndex);
            }
            
            return compareBankIndex;
        }
    }

    /// <summary>
    /// Holds the settings for one select-switch mode: function name, location, index, mode, flags
    /// and optional delegates. Only LastSwitchPressed can change after construction.
    /// </summary>
    internal class ConditionSiteGroupAttribute {

        AspectAttributeGroupAttribute _lastSwitchPressed;

        SelectSwitchManager.SelectSwitchManager.SelectSwitchMode _selectMode;
        string _functionName;
        AssignerFunctionLocation _functionLocation;
        int _index;
        bool _getSelectFunction;
        SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn _deAssignFunction;

        SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment _isInvalidRegularityRegular;


        /// <summary>
        /// Both delegates are optional, and LastSwitchPressed starts as null.
        /// </summary>
        public ConditionSiteGroupAttribute(string functionName, int index, bool getSelectFunction,
            SelectSwitchManager.SelectSwitchManager.SelectSwitchMode selectMode, AssignerFunctionLocation functionLocation,
            SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction = null,
            SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular = null) {

            Index = index;
            LastSwitchPressed = null;
            FunctionName = functionName;
            SelectMode = selectMode;
            GetSelectFunction = getSelectFunction;
            FunctionLocation = functionLocation;
            DeAssignFunction = deAssignFunction;

            IsInvalidRegularityRegular = isInvalidRegularityRegular;

        }

        public AspectAttributeGroupAttribute LastSwitchPressed
        {
            get { return _lastSwitchPressed; }
            set { _lastSwitchPressed = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.SelectSwitchMode SelectMode
        {
            get { return _selectMode; }
            private set { _selectMode = value; }
        }

        public string FunctionName
        {
            get { return _functionName; }
            private set { _functionName = value; }
        }

        public AssignerFunctionLocation FunctionLocation
        {
            get { return _functionLocation; }
            private set { _functionLocation = value; }
        }

        public int Index
        {
            get { return _index; }
            private set { _index = value; }
        }

        public bool GetSelectFunction
        {
            get { return _getSelectFunction; }
            private set { _getSelectFunction = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction
        {
            get { return _deAssignFunction; }
            private set { _deAssignFunction = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
        {
            get { return _isInvalidRegularityRegular; }
            private set { _isInvalidRegularityRegular = value; }
        }
        

        /// <summary>
        /// With no validity delegate, this returns false. Otherwise it returns whatever the
        /// delegate reports for the given regularity and regular.
        /// </summary>
        public bool ShowActivator(RegularAndRegularity regularAndRegularity) {
            return IsInvalidRegularityRegular != null && IsInvalidRegularityRegular(regularAndRegularity.Regularity, regularAndRegularity.Regular);
        }
    }
}
