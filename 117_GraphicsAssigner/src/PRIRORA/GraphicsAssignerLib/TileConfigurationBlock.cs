/*
 * Builds and drives the assigner functions of one channel block, through which a user picks a
 * tile, a layer type, a layer and a bank, and edits, copies, swaps or clears their names, colours
 * and regulars. The block holds the shown tile id, the layer type, the 1-based selected layer and
 * bank, and the layers list loaded from layerManager. Refresh pushes that state out to the display
 * functions. Nested function classes receive UI input and call private methods on the owner. Those
 * methods change LayerMetadata and BankMetadata and report to layerManager, which in turn calls
 * the internal methods to echo changes or copy data into this block. The layers list is only
 * filled by Refresh(true), which the constructor runs, so every other method relies on it being
 * loaded.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;


namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// The channel block of LCD and LED functions
    /// </summary>
    public class TileConfigurationBlock
    {
        /// <summary>
        /// Trace source used by the send-to-screen function for its verbose, information and error
        /// messages.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("Assigner.PRIRORA.GraphicsAssignerLib.TileConfigurationBlock");

        /// <summary>
        /// Colour list shared by every layer and bank colour function; each of them copies it into
        /// its prepare data as the allowed enum entries.
        /// </summary>
        private static readonly LedColourType[] ValidColours;

        /// <summary>
        /// Static lock, so Refresh on any instance waits for a Refresh running on any other
        /// instance.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Prefix of every UI token this block registers; for example a name of "Left" gives
        /// "LeftSelectTile", "LeftLayerColour" and "LeftBankDelete".
        /// </summary>
        private readonly string name;
        /// <summary>
        /// Shown tile; 0 means none has been chosen yet, and it makes Refresh(true) ask
        /// layerManager for a default for the current layer type.
        /// </summary>
        private int tileId;
        private LayerType layerType;
        /// <summary>
        /// Last tile chosen while in User layer type, so that switching back to User restores it;
        /// it starts at 0.
        /// </summary>
        private int userTileId;
        /// <summary>
        /// Last tile chosen while in System layer type, used the same way as userTileId.
        /// </summary>
        private int systemTileId;
        /// <summary>
        /// 1-based layer regular; code indexes layers[selectedLayer - 1], so list position i is
        /// taken to hold layer regular i + 1.
        /// </summary>
        private int selectedLayer;
        /// <summary>
        /// 1-based bank regular within the selected layer, used as Banks[selectedBank - 1] and as
        /// bank start (selectedBank - 1) * 12.
        /// </summary>
        private int selectedBank;
        private readonly LayerManager layerManager;
        /// <summary>
        /// Null until the first Refresh(true), then replaced on each Refresh(true); Refresh(false)
        /// and all edit methods reuse the same list.
        /// </summary>
        private List<LayerMetadata> layers;
        /// <summary>
        /// When true, UncheckBitmap also requires the same selected layer and bank; when false only
        /// tile and layer type must match.
        /// </summary>
        private readonly bool currentLayerOrBankEffectsRefresh;
        private readonly TileNamesFunction tileNamesFunction;
        private readonly TileSelectFunction selectTileFunction;
        /// <summary>
        /// This array and the three below hold one function per layer, indexed by
        /// AssignerRegularityHelper.ToIndex for PerLayer so a layer regular maps to its slot.
        /// </summary>
        private readonly LayerColourFunction[] layerColourFunctions;
        private readonly LayerNameFunction[] layerNameFunctions;
        private readonly LayerEmptyFunction[] layerEmptyFunctions;
        private readonly LayerSelectFunction[] selectLayerFunctions;
        private readonly SelectedItemFunction selectedLayerFunction;
        /// <summary>
        /// This array and the three below hold one function per bank, indexed by ToIndex for
        /// PerBank; they only ever show the banks of the selected layer.
        /// </summary>
        private readonly BankColourFunction[] bankColourFunctions;
        private readonly BankNameFunction[] bankNameFunctions;
        private readonly BankEmptyFunction[] bankEmptyFunctions;
        private readonly BankSelectFunction[] selectBankFunctions;
        private readonly SelectedItemFunction selectedBankFunction;
        private readonly BankSendToScreenFunction sendBankToScreenFunction;
        private readonly int channelViewNum;
        /// <summary>
        /// Working copy of the selected bank's regulars, registered with layerManager under name +
        /// "Regulars"; Refresh reloads it, and the drag, arrange and overwrite methods read and
        /// change it.
        /// </summary>
        private readonly HeterogeneousLayer bankRegulars = new HeterogeneousLayer();

        /// <summary>
        /// Creates a new instance of the TileConfigurationBlock class
        /// </summary>
        /// <param name="name">The UI name token prefix of the functions</param>
        /// <param name="channelViewNum">The channel view number</param>
        /// <param name="initialLayerType">The initial LayerType</param>
        /// <param name="layerManager">The layer model</param>
        /// <param name="currentLayerOrBankEffectsRefresh">Whether the selected layer and bank take part in matching</param>
        public TileConfigurationBlock(string name, int channelViewNum, LayerType initialLayerType, LayerManager layerManager, bool currentLayerOrBankEffectsRefresh)
        {
            // Fields come first because every nested function's constructor builds its token from
            // owner.name.
            this.name = name;
            this.channelViewNum = channelViewNum;
            this.layerManager = layerManager;
            this.currentLayerOrBankEffectsRefresh = currentLayerOrBankEffectsRefresh;
            // The tile names function sends out the tile list that Refresh(true) picks for the
            // current layer type.
            tileNamesFunction = new TileNamesFunction(name + "ChannelTileIDsAndNames");
            selectTileFunction = new TileSelectFunction(this);

            // One colour, name, empty and select function is made for each PerLayer regular; each
            // is stored at its ToIndex slot so later lookups by regular find it.
            int layerCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerLayer);
            layerColourFunctions = new LayerColourFunction[layerCount];
            layerNameFunctions = new LayerNameFunction[layerCount];
            layerEmptyFunctions = new LayerEmptyFunction[layerCount];
            selectLayerFunctions = new LayerSelectFunction[layerCount];

            foreach (int layer in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerLayer))
            {
                int index = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerLayer, layer);
                layerColourFunctions[index] = new LayerColourFunction(this, layer);
                layerNameFunctions[index] = new LayerNameFunction(this, layer);
                layerEmptyFunctions[index] = new LayerEmptyFunction(this, layer);
                selectLayerFunctions[index] = new LayerSelectFunction(this, layer);
            }

            // Built after the loop because it subscribes to each layer select function it is
            // given.
            selectedLayerFunction = new SelectedItemFunction(name + "SelectedLayer", AssignerRegularity.PerConsole, 0, 0, selectLayerFunctions);

            // The layer type function and both switches share this token, so either switch sets
            // the layer type to System or User.
            string layerTypeName = this.name + "LayerType";
            LayerTypeFunction layerTypeFunction = new LayerTypeFunction(this, layerTypeName, initialLayerType);
            // The two switch objects are not kept in a field; they are only constructed.
            new EnumToSwitch<LayerType>(layerTypeName, AssignerRegularity.PerConsole, 0, 0, this.name + "SelectSystemLayerType", new string[] { "Sys", "System Layers" }, LayerType.System, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<LayerType>(layerTypeName, AssignerRegularity.PerConsole, 0, 0, this.name + "SelectUserLayerType", new string[] { "User", "User Layers" }, LayerType.User, AssignerFunctionLocation.Here, null, null, true);

            // The same per-regular pattern as for layers, now for every PerBank regular.
            int bankCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerBank);
            bankColourFunctions = new BankColourFunction[bankCount];
            bankNameFunctions = new BankNameFunction[bankCount];
            bankEmptyFunctions = new BankEmptyFunction[bankCount];
            selectBankFunctions = new BankSelectFunction[bankCount];

            foreach (int bank in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBank))
            {
                int index = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bank);
                bankColourFunctions[index] = new BankColourFunction(this, bank);
                bankNameFunctions[index] = new BankNameFunction(this, bank);
                bankEmptyFunctions[index] = new BankEmptyFunction(this, bank);
                selectBankFunctions[index] = new BankSelectFunction(this, bank);
            }

            // Subscribes to each bank select function, so it must follow the bank loop.
            selectedBankFunction = new SelectedItemFunction(name + "SelectedBank", AssignerRegularity.PerConsole, 0, 0, selectBankFunctions);
            // Kept in a field because Refresh calls its UpdateDisplay; the functions below are
            // constructed but not kept.
            sendBankToScreenFunction = new BankSendToScreenFunction(this);
            new BankEditFunction(this);
            new BankArrangeFunction(this);
            new BankDeleteFunction(this);
            new LayerDragDropFunction(this);
            new BankDragDropFunction(this);
            new BankSideDropFunction(this);
            new LayerSideDropFunction(this);

            // Hands bankRegulars to layerManager under the block's regulars token.
            layerManager.OrderOutline(name + "Regulars", bankRegulars);

            // Starting at 0 lets the first full refresh fetch a default tile from layerManager.
            TileId = 0;
            layerType = initialLayerType;
            // Selection starts at layer 1 and bank 1.
            selectedLayer = 1;
            selectedBank = 1;

            // Applies the value held by layerTypeFunction. For User or System this runs SelectTile
            // with the remembered id, still 0, which stores it and runs Refresh(true); for any
            // other value SetLayerType runs Refresh(true) itself.
            SetLayerType(layerTypeFunction.CurrentEnumValue.EnumValue);
            // A second full refresh; layers is loaded after this line in every case.
            Refresh(true);
        }

        #region Functions
        /// <summary>
        /// The user/system channel ID selector function
        /// </summary>
        private class TileSelectFunction : IntAssignerFunction
        {
            /// <summary>
            /// The outer class
            /// </summary>
            private readonly TileConfigurationBlock owner;

            /// <summary>
            /// Creates a new instance of the TileSelectFunction class
            /// </summary>
            /// <param name="owner">The owner of the function</param>
            public TileSelectFunction(TileConfigurationBlock owner) :
                base(owner.name + "SelectTile", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsInt, null, int.MinValue, int.MaxValue, InputValidity.InputValid, OutputValidity.OutputValid)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Handles when this function recieves an IntegerValueEventArg
            /// </summary>
            /// <param name="e">The IntegerValueEventArg provided by the system</param>
            protected override void IntInput(IntValueEventArgs e)
            {
                // Accepts any int; SelectTile stores it as the tile for the current layer type and
                // does a full refresh.
                owner.SelectTile(e.IntValue);
            }
        }

        /// <summary>
        /// The channel LayerType selector function (System/User)
        /// </summary>
        private class LayerTypeFunction : PRIRORA.GenericFunctionLib.EnumGenericFunction<LayerType>
        {
            /// <summary>
            /// The outer class
            /// </summary>
            private readonly TileConfigurationBlock owner;

            /// <summary>
            /// Creates a new instance of the LayerTypeFunction class
            /// </summary>
            /// <param name="owner">The owner of the function</param>
            /// <param name="name">The UI name token for this function</param>
            /// <param name="layerType">The Current LayerType</param>
            public LayerTypeFunction(TileConfigurationBlock owner, string name, LayerType layerType)
                : base(EnumValueEventArgs<LayerType>.GetEnumValueEventArgs(layerType), new[] { LayerType.System, LayerType.User }, false)
            {
                this.owner = owner;

                // Registers the layer type as an enum assigner function under the given token,
                // labelled "Type" and "Layer Type".
                SetFunctions(new PRIRORA.GenericFunctionLib.EnumGenericAssignerFunction<LayerType>(name, AssignerRegularity.PerConsole, 0, 0, new string[] {"Type", "Layer Type"}, this, DisplayAs.DisplayAsEnum),
                    new PRIRORA.GenericFunctionLib.NoGenericStorage(this),
                    new PRIRORA.GenericFunctionLib.NoGenericGrouping(this));
            }

            /// <summary>
            /// Informs the outer class of the changs in LayerType (System/User)
            /// </summary>
            protected override void UpdateHardware()
            {
                // Called when the enum value changes; the owner switches to the tile remembered
                // for the new type and refreshes.
                owner.SetLayerType(CurrentEnumValue.EnumValue);
            }
        }

        /// <summary>
        /// The layer colour function
        /// </summary>
        private class LayerColourFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public LayerColourFunction(TileConfigurationBlock owner, int layer)
                : base(owner.name + "LayerColour", AssignerRegularity.PerLayer, layer, 0, DisplayAs.DisplayAsEnum, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Prepare data is created on the first call only; each call then sets the valid
            /// entries to ValidColours before the base class collates.
            /// </summary>
            protected override void CollatePrepareData()
            {
                if (PrepareData == null)
                {
                    PrepareData = new EnumPrepareEventArgs<LedColourType>();
                }

                (PrepareData as EnumPrepareEventArgs<LedColourType>).ValidEnumEntries = TileConfigurationBlock.ValidColours;
                base.CollatePrepareData();
            }

            protected override void Input(ValueEventArgs e)
            {
                // Input that is not a LedColourType enum value is ignored.
                EnumValueEventArgs<LedColourType> colour = e as EnumValueEventArgs<LedColourType>;
                if (colour != null)
                {
                    // Regular is this function's layer regular; SetLayerColour reports to
                    // layerManager only when the colour actually changes.
                    owner.SetLayerColour(Regular, colour.EnumValue);
                }
            }
        }

        /// <summary>
        /// The bank colour function
        /// </summary>
        private class BankColourFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public BankColourFunction(TileConfigurationBlock owner, int bank)
                : base(owner.name + "BankColour", AssignerRegularity.PerBank, bank, 0, DisplayAs.DisplayAsEnum, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Same pattern as the layer colour function: prepare data created once, valid colours
            /// reset on every collate.
            /// </summary>
            protected override void CollatePrepareData()
            {
                if (PrepareData == null)
                {
                    PrepareData = new EnumPrepareEventArgs<LedColourType>();
                }

                (PrepareData as EnumPrepareEventArgs<LedColourType>).ValidEnumEntries = TileConfigurationBlock.ValidColours;
                base.CollatePrepareData();
            }

            protected override void Input(ValueEventArgs e)
            {
                EnumValueEventArgs<LedColourType> colour = e as EnumValueEventArgs<LedColourType>;
                if (colour != null)
                {
                    // Regular is this function's bank regular; SetBankColour looks for it only
                    // inside the selected layer.
                    owner.SetBankColour(Regular, colour.EnumValue);
                }
            }
        }

        /// <summary>
        /// The layer name function
        /// </summary>
        private class LayerNameFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public LayerNameFunction(TileConfigurationBlock owner, int layer)
                : base(owner.name + "LayerName", AssignerRegularity.PerLayer, layer, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                TextValueEventArgs text = e as TextValueEventArgs;
                if (text != null)
                {
                    // Non-text input is ignored; the new name goes to the layer with this
                    // function's regular.
                    owner.SetLayerName(Regular, text.TxtValue);
                }
            }
        }

        /// <summary>
        /// The bank name function
        /// </summary>
        private class BankNameFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public BankNameFunction(TileConfigurationBlock owner, int bank)
                : base(owner.name + "BankName", AssignerRegularity.PerBank, bank, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                TextValueEventArgs text = e as TextValueEventArgs;
                if (text != null)
                {
                    // Non-text input is ignored; the name applies to this bank regular within the
                    // selected layer.
                    owner.SetBankName(Regular, text.TxtValue);
                }
            }
        }

        /// <summary>
        /// The layer selector function
        /// </summary>
        private class LayerSelectFunction : SelectionFunction
        {
            private readonly TileConfigurationBlock owner;

            public LayerSelectFunction(TileConfigurationBlock owner, int layer)
                : base(owner.name + "SelectLayer", layer, AssignerRegularity.PerLayer, 0, false, false, LedColourType.NotSet, null)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Only a selection acts; a deselect is ignored, because Refresh itself sets Selected
            /// to false on every other layer.
            /// </summary>
            protected override void Select(bool selected)
            {
                if (selected)
                {
                    owner.SelectLayer(Regular);
                }
            }
        }

        /// <summary>
        /// Reports which of a set of selection functions is selected
        /// </summary>
        private class SelectedItemFunction : AssignerFunction
        {
            /// <summary>
            /// Reports the regularity and regular of whichever given selection function becomes
            /// selected.
            /// </summary>
            public SelectedItemFunction(string name, AssignerRegularity regularity, int regular, int subRegular, IEnumerable<SelectionFunction> selectionFunctions)
                : base(name, regularity, regular, subRegular, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                foreach (SelectionFunction selectionFunction in selectionFunctions)
                {
                    selectionFunction.OnSelectedChanged += new OnSelectDelegate(SelectionChanged);
                }
            }

            private void SelectionChanged(SelectionFunction sender, bool selected)
            {
                // Deselect events send nothing, so the display keeps the last selected regular.
                if (sender.Selected)
                {
                    SendToDisplays(new RegularityRegularValueEventArgs(sender.Regularity, sender.Regular));
                }
            }

            /// <summary>
            /// Input is ignored; this function only sends to displays.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// The bank selector function
        /// </summary>
        private class BankSelectFunction : SelectionFunction
        {
            private readonly TileConfigurationBlock owner;

            public BankSelectFunction(TileConfigurationBlock owner, int bank)
                : base(owner.name + "SelectBank", bank, AssignerRegularity.PerBank, 0, false, false, LedColourType.NotSet, null)
            {
                this.owner = owner;
            }

            protected override void Select(bool selected)
            {
                if (selected)
                {
                    owner.SelectBank(Regular);
                }
            }
        }

        /// <summary>
        /// Sends the selected bank to the screen
        /// </summary>
        private class BankSendToScreenFunction : AssignerFunction
        {
            private TileConfigurationBlock owner;
            private AutoEventAssignerControl bankToScreenControl;
            private LayerPositionValueEventArgs screenPosition;

            public BankSendToScreenFunction(TileConfigurationBlock owner)
                : base(owner.name + "SendBankToScreen", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
                // The control is assigned by name to "AssignGuiBankToScreen" with channelViewNum
                // as the fourth argument; its DisplayChanged events report which position the
                // screen shows.
                bankToScreenControl = new AutoEventAssignerControl(owner.name + "BankToScreenControl", AssignerRegularity.PerConsole, 0, 0);
                bankToScreenControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnDisplayChanged);
                Assigner.TheAssigner.AssignByName(bankToScreenControl, "AssignGuiBankToScreen", AssignerRegularity.PerConsole, 0, owner.channelViewNum, AssignerFunctionLocation.Here);
            }

            /// <summary>
            /// True when no layers are loaded, the selection is below 1, or the selected bank is
            /// empty; indexing assumes list order matches regulars.
            /// </summary>
            private bool IsSelectedBankEmpty
            {
                get
                {
                    if (owner.layers == null || owner.layers.Count <= 0 || owner.selectedLayer < 1 || owner.selectedBank < 1)
                    {
                        return true;
                    }

                    if (owner.layers[owner.selectedLayer - 1].Banks[owner.selectedBank - 1].IsEmpty)
                    {
                        return true;
                    }

                    return false;
                }
            }

            private void OnDisplayChanged(object sender, ValueEventArgs e)
            {
                // Holds the last reported screen position, or null when the event args are of
                // another type, then redraws the LED.
                screenPosition = e as LayerPositionValueEventArgs;
                UpdateDisplay();
            }

            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
                if (switchArgs != null)
                {
                    // Acts only on a press; other switch values are ignored.
                    if (switchArgs.SwitchValue == SwitchEventType.Press || switchArgs.SwitchValue == SwitchEventType.Press)
                    {
                        TileConfigurationBlock.Log.TraceEvent(TraceEventType.Verbose, 0, "TileConfigurationBlock with name \"{0}\" and channelview {1} called.", owner.name, owner.channelViewNum);

                        // An empty or missing selection sends nothing.
                        if (IsSelectedBankEmpty)
                        {
                            return;
                        }

                        // Sends the selected layer's id and the index of the bank's first regular,
                        // 12 regulars per bank; for example bank 3 gives (3 - 1) * 12 = 24.
                        bankToScreenControl.Send(new LayerPositionValueEventArgs(owner.layers[owner.selectedLayer - 1].LayerId, (owner.selectedBank - 1) * 12));
                        TileConfigurationBlock.Log.TraceEvent(TraceEventType.Information, 0, "User requested loading of the bank {0} {1} to screen", owner.layers[owner.selectedLayer - 1].LayerName, owner.selectedBank);
                    }
                }
                else
                {
                    // Any non-switch input is only logged as an error.
                    TileConfigurationBlock.Log.TraceEvent(TraceEventType.Error, 0, "BankSendToScreenFunction Input received invalid args of type {0}", e.GetType());
                }
            }

            /// <summary>
            /// The LED stays as it is until the screen has reported a position; after that every
            /// call redraws it.
            /// </summary>
            internal void UpdateDisplay()
            {
                if (screenPosition == null)
                {
                    return;
                }

                if (IsSelectedBankEmpty)
                {
                    // An empty selection marks the function invalid in both directions and turns
                    // the LED off.
                    SetInputValidity(InputValidity.InputInvalid, true);
                    SetOutputValidity(OutputValidity.OutputInvalid, true);
                    SendToDisplays(LedValueEventArgs.Off);
                    return;
                }

                // LED on only when the screen shows this exact layer id and this bank's start; for
                // example layer "A" bank 2 needs position "A", 12.
                if (screenPosition.LayerName == owner.layers[owner.selectedLayer - 1].LayerId && screenPosition.LayerIndex == (owner.selectedBank - 1) * 12)
                {
                    SetInputValidity(InputValidity.InputValid, true);
                    SetOutputValidity(OutputValidity.OutputValid, true);
                    SendToDisplays(LedValueEventArgs.On);
                    return;
                }

                // Any other position leaves the function valid with the LED off.
                SetInputValidity(InputValidity.InputValid, true);
                SetOutputValidity(OutputValidity.OutputValid, true);
                SendToDisplays(LedValueEventArgs.Off);
            }
        }

        /// <summary>
        /// Copies regulars into the selected bank
        /// </summary>
        private class BankEditFunction : AssignerFunction
        {
            private TileConfigurationBlock owner;

            public BankEditFunction(TileConfigurationBlock owner)
                : base(owner.name + "BankEdit", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBankCopy, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Handled like the other bank copy functions: LED on when the owner's method returns
            /// true, off when false, and no display update at all for args without a container.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                BankCopyContainerValueEventArgs copyArgs = e as BankCopyContainerValueEventArgs;
                if (copyArgs != null && copyArgs.BankCopyContainer != null)
                {
                    // The owner copies the dragged regulars to the destination position through
                    // layerManager.
                    if (owner.EditBank(copyArgs.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                        return;
                    }

                    SendToDisplays(LedValueEventArgs.Off);
                }
            }
        }

        /// <summary>
        /// Rearranges the regulars inside the selected bank
        /// </summary>
        private class BankArrangeFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public BankArrangeFunction(TileConfigurationBlock owner)
                : base(owner.name + "BankArrange", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBankCopy, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                BankCopyContainerValueEventArgs copyArgs = e as BankCopyContainerValueEventArgs;
                if (copyArgs != null && copyArgs.BankCopyContainer != null)
                {
                    // The owner reorders the selected bank's regulars, then stores the new order.
                    if (owner.ArrangeBank(copyArgs.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                        return;
                    }

                    SendToDisplays(LedValueEventArgs.Off);
                }
            }
        }

        /// <summary>
        /// Swaps two banks of the selected layer
        /// </summary>
        private class BankSideDropFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public BankSideDropFunction(TileConfigurationBlock owner)
                : base(owner.name + "BankSideDrop", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBankCopy, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                BankCopyContainerValueEventArgs copyArgs = e as BankCopyContainerValueEventArgs;
                if (copyArgs != null && copyArgs.BankCopyContainer != null)
                {
                    // Only the first dragged position and the destination are used by the owner.
                    if (owner.SwapBanks(copyArgs.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                        return;
                    }

                    SendToDisplays(LedValueEventArgs.Off);
                }
            }
        }

        /// <summary>
        /// Swaps two layers
        /// </summary>
        private class LayerSideDropFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public LayerSideDropFunction(TileConfigurationBlock owner)
                : base(owner.name + "LayerSideDrop", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBankCopy, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                BankCopyContainerValueEventArgs copyArgs = e as BankCopyContainerValueEventArgs;
                if (copyArgs != null && copyArgs.BankCopyContainer != null)
                {
                    // Swaps the contents of two layers in the loaded list.
                    if (owner.SwapLayers(copyArgs.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                        return;
                    }

                    SendToDisplays(LedValueEventArgs.Off);
                }
            }
        }

        /// <summary>
        /// Deletes layers, banks or regulars
        /// </summary>
        private class BankDeleteFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            /// <summary>
            /// Output starts invalid, and Input never sends to displays.
            /// </summary>
            public BankDeleteFunction(TileConfigurationBlock owner)
                : base(owner.name + "BankDelete", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBankDelete, null, InputValidity.InputValid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                TileDeleteContainerValueEventArgs deleteArgs = e as TileDeleteContainerValueEventArgs;
                if (deleteArgs != null && deleteArgs.TileDeleteContainer != null)
                {
                    // Non-delete args, or args without a container, are ignored.
                    owner.DeleteItems(deleteArgs.TileDeleteContainer);
                }
            }
        }

        /// <summary>
        /// Copies dragged layers
        /// </summary>
        private class LayerDragDropFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public LayerDragDropFunction(TileConfigurationBlock owner)
                : base(owner.name + "LayerDragDrop", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBankCopy, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                BankCopyContainerValueEventArgs copyArgs = e as BankCopyContainerValueEventArgs;
                if (copyArgs != null && copyArgs.BankCopyContainer != null)
                {
                    // The owner collects the dragged layers and passes them to layerManager with
                    // the 0-based destination.
                    if (owner.DragDropLayers(copyArgs.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                        return;
                    }

                    SendToDisplays(LedValueEventArgs.Off);
                }
            }
        }

        /// <summary>
        /// Copies dragged banks
        /// </summary>
        private class BankDragDropFunction : AssignerFunction
        {
            private readonly TileConfigurationBlock owner;

            public BankDragDropFunction(TileConfigurationBlock owner)
                : base(owner.name + "BankDragDrop", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBankCopy, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                BankCopyContainerValueEventArgs copyArgs = e as BankCopyContainerValueEventArgs;
                if (copyArgs != null && copyArgs.BankCopyContainer != null)
                {
                    // The owner collects dragged banks from the selected layer only.
                    if (owner.DragDropBanks(copyArgs.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                        return;
                    }

                    SendToDisplays(LedValueEventArgs.Off);
                }
            }
        }

        /// <summary>
        /// Shows whether a layer is empty
        /// </summary>
        private class LayerEmptyFunction : AssignerFunction
        {
            /// <summary>
            /// Input invalid: this function only shows the empty flag that Refresh sends.
            /// </summary>
            public LayerEmptyFunction(TileConfigurationBlock owner, int layer)
                : base(owner.name + "LayerEmpty", AssignerRegularity.PerLayer, layer, 0, DisplayAs.DisplayAsBool, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
            }

            /// <summary>
            /// Input is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Shows whether a bank is empty
        /// </summary>
        private class BankEmptyFunction : AssignerFunction
        {
            /// <summary>
            /// Input invalid: shows only the empty flag Refresh sends for banks of the selected
            /// layer.
            /// </summary>
            public BankEmptyFunction(TileConfigurationBlock owner, int bank)
                : base(owner.name + "BankEmpty", AssignerRegularity.PerBank, bank, 0, DisplayAs.DisplayAsBool, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
            }

            /// <summary>
            /// Input is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
        #endregion

        #region Base Class functions

        /// <summary>
        /// The setter is private, so only SelectTile and Refresh change the shown tile.
        /// </summary>
        public int TileId
        {
            get { return tileId; }
            private set { tileId = value; }
        }

        /// <summary>
        /// Finds the selected layer, then the bank with this regular; layerManager.ExtractClient is
        /// only called when the colour really changes, and the search stops at the first match.
        /// Requires layers to be loaded.
        /// </summary>
        private void SetBankColour(int bankRegular, LedColourType colour)
        {
            foreach (LayerMetadata layer in layers)
            {
                if (layer.LayerRegular == selectedLayer)
                {
                    foreach (BankMetadata bank in layer.Banks)
                    {
                        if (bank.BankRegular == bankRegular)
                        {
                            if (bank.BankColour != colour)
                            {
                                bank.BankColour = colour;
                                layerManager.ExtractClient(TileId, layerType, selectedLayer, bankRegular, colour);
                            }

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Echoes a bank colour to its display only when it belongs to the tile, type and selected
        /// layer this block shows, since bank functions only show the selected layer's banks.
        /// </summary>
        internal void AddTemplate(int tileId, LayerType layerType, int layer, int bank, LedColourType colour)
        {
            if (tileId == TileId && layerType == this.layerType && layer == selectedLayer)
            {
                bankColourFunctions[AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bank)].SendToDisplays(EnumValueEventArgs<LedColourType>.GetEnumValueEventArgs(colour));
            }
        }

        /// <summary>
        /// Unlike SetBankColour, stores the name and calls layerManager.PrintProject even when the
        /// name is unchanged; a regular not in the selected layer changes nothing.
        /// </summary>
        private void SetBankName(int bankRegular, string bankName)
        {
            foreach (LayerMetadata layer in layers)
            {
                if (layer.LayerRegular == selectedLayer)
                {
                    foreach (BankMetadata bank in layer.Banks)
                    {
                        if (bank.BankRegular == bankRegular)
                        {
                            bank.BankName = bankName;
                            layerManager.PrintProject(TileId, layerType, selectedLayer, bankRegular, bankName);

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Echoes a bank name under the same tile, type and selected-layer match as AddTemplate.
        /// </summary>
        internal void ReplaceVector(int tileId, LayerType layerType, int layer, int bank, string bankName)
        {
            if (tileId == TileId && layerType == this.layerType && layer == selectedLayer)
            {
                bankNameFunctions[AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bank)].SendToDisplays(new TextValueEventArgs(bankName));
            }
        }

        /// <summary>
        /// Refresh(false) redraws selection and bank views with the loaded layers, without asking
        /// layerManager again.
        /// </summary>
        private void SelectBank(int bank)
        {
            selectedBank = bank;
            Refresh(false);
        }

        /// <summary>
        /// Searches every layer, not just the selected one; layerManager.FindConnection is called
        /// only when the colour changes.
        /// </summary>
        private void SetLayerColour(int layerRegular, LedColourType colour)
        {
            foreach (LayerMetadata layer in layers)
            {
                if (layer.LayerRegular == layerRegular)
                {
                    if (layer.LayerColour != colour)
                    {
                        layer.LayerColour = colour;
                        layerManager.FindConnection(TileId, layerType, layerRegular, colour);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// No selected-layer check here, because every layer has its own colour function on
        /// display.
        /// </summary>
        internal void ViewControl(int tileId, LayerType layerType, int layer, LedColourType colour)
        {
            if (tileId == TileId && layerType == this.layerType)
            {
                layerColourFunctions[AssignerRegularityHelper.ToIndex(AssignerRegularity.PerLayer, layer)].SendToDisplays(EnumValueEventArgs<LedColourType>.GetEnumValueEventArgs(colour));
            }
        }

        /// <summary>
        /// Stores the name and always calls layerManager.DeployTreeNode, even when the name is
        /// unchanged.
        /// </summary>
        private void SetLayerName(int layerRegular, string layerName)
        {
            foreach (LayerMetadata layer in layers)
            {
                if (layer.LayerRegular == layerRegular)
                {
                    layer.LayerName = layerName;
                    layerManager.DeployTreeNode(TileId, layerType, layerRegular, layerName);

                    return;
                }
            }
        }

        /// <summary>
        /// Echoes a layer name when the tile and type match; any layer may be updated.
        /// </summary>
        internal void EditProject(int tileId, LayerType layerType, int layer, string layerName)
        {
            if (tileId == TileId && layerType == this.layerType)
            {
                layerNameFunctions[AssignerRegularityHelper.ToIndex(AssignerRegularity.PerLayer, layer)].SendToDisplays(new TextValueEventArgs(layerName));
            }
        }

        /// <summary>
        /// Selecting a layer keeps selectedBank, so the same bank regular is selected in the new
        /// layer.
        /// </summary>
        private void SelectLayer(int layer)
        {
            selectedLayer = layer;
            Refresh(false);
        }

        /// <summary>
        /// For User or System the remembered tile for that type is restored, which is 0 the first
        /// time and leads Refresh(true) to fetch a default; any other value keeps the current tile
        /// and just refreshes.
        /// </summary>
        private void SetLayerType(LayerType newLayerType)
        {
            layerType = newLayerType;

            if (layerType == LayerType.User)
            {
                SelectTile(userTileId);
            }
            else if (layerType == LayerType.System)
            {
                SelectTile(systemTileId);
            }
            else
            {
                Refresh(true);
            }
        }

        /// <summary>
        /// Refreshes the channel block's fucntions - this is the function that does all the work
        /// </summary>
        /// <param name="refreshLayers">Whether the functions should refresh their actual range first</param>
        public void Refresh(bool refreshLayers)
        {
            // All instances share this lock, so refreshes of different blocks never run at once.
            lock (SyncRoot)
            {
                if (refreshLayers)
                {
                    #region Set the Functions range & Get data from the Model
                    // With no tile yet, User takes layerManager.NavigateDialog and System takes
                    // layerManager.CopyActivity; other types stay at 0. If the default is also 0,
                    // the next full refresh asks again.
                    if (TileId == 0)
                    {
                        if (layerType == LayerType.User)
                        {
                            TileId = layerManager.NavigateDialog();
                        }
                        else if (layerType == LayerType.System)
                        {
                            TileId = layerManager.CopyActivity();
                        }
                    }

                    // Echoes the tile id, which may have just been defaulted, back to the tile
                    // selector.
                    selectTileFunction.SendToDisplays(new IntValueEventArgs(TileId));

                    // The tile list sent depends on the type; for any other type no list is sent.
                    switch (layerType)
                    {
                        case LayerType.User:
                            tileNamesFunction.SendTiles(layerManager.GetConfiguredChanTileIdAndNames());
                            break;
                        case LayerType.System:
                            tileNamesFunction.SendTiles(layerManager.GetFactoryTileIdAndNames());
                            break;
                    }

                    // Replaces the layers list; the old LayerMetadata objects are no longer
                    // referenced by this block.
                    layers = layerManager.FormatOutline(TileId, layerType);

                    // Name, colour and empty flag are sent for every loaded layer, not only the
                    // selected one.
                    foreach (LayerMetadata layer in layers)
                    {
                        int i = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerLayer, layer.LayerRegular);
                        layerColourFunctions[i].SendToDisplays(EnumValueEventArgs<LedColourType>.GetEnumValueEventArgs(layer.LayerColour));
                        layerNameFunctions[i].SendToDisplays(new TextValueEventArgs(layer.LayerName));
                        layerEmptyFunctions[i].SendToDisplays(BoolValueEventArgs.GetBoolValueEventArgs(layer.IsEmpty));
                    }
                    #endregion
                }

                #region Ipdate the Layers & Banks views
                // Runs on every refresh; only the selected layer's banks are sent, so bank
                // displays always show one layer.
                foreach (LayerMetadata layer in layers)
                {
                    int i = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerLayer, layer.LayerRegular);
                    if (layer.LayerRegular == selectedLayer)
                    {
                        this.selectLayerFunctions[i].Selected = true;
                        foreach (BankMetadata bank in layer.Banks)
                        {
                            int j = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bank.BankRegular);
                            bankColourFunctions[j].SendToDisplays(EnumValueEventArgs<LedColourType>.GetEnumValueEventArgs(bank.BankColour));
                            bankNameFunctions[j].SendToDisplays(new TextValueEventArgs(bank.BankName));
                            bankEmptyFunctions[j].SendToDisplays(BoolValueEventArgs.GetBoolValueEventArgs(bank.IsEmpty));

                            // Loads the selected bank's regulars into bankRegulars; if no bank
                            // matches selectedBank, bankRegulars keeps its previous contents.
                            if (bank.BankRegular == selectedBank)
                            {
                                this.selectBankFunctions[j].Selected = true;
                                bankRegulars.SetRegulars(bank.Regulars);
                            }
                            else
                            {
                                // Every other bank of the selected layer is deselected, so at most
                                // one bank select function stays selected.
                                selectBankFunctions[j].Selected = false;
                            }
                        }
                    }
                    else
                    {
                        // Every other layer is deselected, so at most one layer select function
                        // stays selected.
                        this.selectLayerFunctions[i].Selected = false;
                    }
                }

                // Runs after selection is settled so the LED compares against the current layer
                // and bank.
                sendBankToScreenFunction.UpdateDisplay();
                #endregion
            }
        }

        /// <summary>
        /// Compares this block against the state of another block.
        /// </summary>
        internal bool UncheckBitmap(TileConfigurationBlock other)
        {
            return UncheckBitmap(other.TileId, other.layerType, other.selectedLayer, other.selectedBank);
        }

        internal bool UncheckBitmap(int tileId, LayerType layerType, int layer, int bank)
        {
            // For example, with the flag false two blocks on the same user tile match whatever
            // layer or bank each has selected; with it true all four values must be equal.
            if (currentLayerOrBankEffectsRefresh)
            {
                return (tileId == TileId) && (layerType == this.layerType) && (layer == selectedLayer) && (bank == selectedBank);
            }
            else
            {
                return (tileId == TileId) && (layerType == this.layerType);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Stores the id into the memory of the current layer type, so SetLayerType can restore it
        /// later; other types store nothing. Then runs a full refresh.
        /// </summary>
        private void SelectTile(int newTileId)
        {
            TileId = newTileId;

            if (layerType == LayerType.User)
            {
                userTileId = TileId;
            }
            else if (layerType == LayerType.System)
            {
                systemTileId = TileId;
            }

            Refresh(true);
        }

        /// <summary>
        /// DraggedPathRegulars are 1-based positions in bankRegulars. Positions where GetRegular
        /// returns false are skipped, so the result can be shorter; for example positions 1, 2 and
        /// 5 with position 5 unset yield two entries.
        /// </summary>
        private List<RegularAndRegularity> GetDraggedRegulars(BankCopyContainer container)
        {
            List<RegularAndRegularity> returnValue = new List<RegularAndRegularity>();

            foreach (int regular in container.DraggedPathRegulars)
            {
                AssignerRegularity regularity;
                int regular1;
                if (bankRegulars.GetRegular(regular - 1, out regular1, out regularity))
                {
                    returnValue.Add(new RegularAndRegularity(regularity, regular1));
                }
            }

            return returnValue;
        }

        private bool EditBank(BankCopyContainer container)
        {
            // The destination becomes 0-based, and layerManager.TestAddin is given this block and
            // the dragged regulars.
            return layerManager.TestAddin(this, container.DestinationPathRegular - 1, GetDraggedRegulars(container));
        }

        /// <summary>
        /// Dragged positions are 1-based layer positions and must lie within 1..layers.Count; with
        /// no layers loaded an empty list is passed on.
        /// </summary>
        private bool DragDropLayers(BankCopyContainer container)
        {
            List<LayerMetadata> draggedLayers = new List<LayerMetadata>();
            if (layers.Count > 0)
            {
                foreach (int regular in container.DraggedPathRegulars)
                {
                    draggedLayers.Add(layers[regular - 1]);
                }
            }

            // layerManager.UncheckPackage receives the 0-based destination.
            return layerManager.UncheckPackage(this, draggedLayers, container.DestinationPathRegular - 1);
        }

        /// <summary>
        /// Dragged positions are 1-based bank positions within the selected layer; if that layer is
        /// not found, layerId stays null and the bank list is empty.
        /// </summary>
        private bool DragDropBanks(BankCopyContainer container)
        {
            List<BankMetadata> banks = new List<BankMetadata>();
            string layerId = null;

            foreach (LayerMetadata layer in layers)
            {
                if (layer.LayerRegular == selectedLayer)
                {
                    foreach (int regular in container.DraggedPathRegulars)
                    {
                        banks.Add(layer.Banks[regular - 1]);
                    }

                    layerId = layer.LayerId;
                    break;
                }
            }

            return layerManager.EditBitmap(this, layerId, banks, container.DestinationPathRegular - 1);
        }

        /// <summary>
        /// Copies each source layer's name, colour and bank contents onto layers starting at
        /// destinationIndex, source i going to destinationIndex + i; for example three sources at
        /// destination 4 in six layers fill positions 4 and 5 and skip the third. Always returns
        /// true.
        /// </summary>
        internal bool SearchPath(List<LayerMetadata> sourceLayers, int destinationIndex)
        {
            for (int i = 0; i < sourceLayers.Count; i++)
            {
                LayerMetadata layerFrom = sourceLayers[i];

                if ((destinationIndex + i) >= layers.Count) continue;
                LayerMetadata layerTo = layers[destinationIndex + i];

                // A layer landing on itself is skipped.
                if (layerFrom.LayerId == layerTo.LayerId) continue;
                layerTo.LayerName = layerFrom.LayerName;
                layerTo.LayerColour = layerFrom.LayerColour;

                // Banks pair by position, and only up to the shorter of the two bank lists.
                for (int j = 0; j < layerTo.Banks.Count; j++)
                {
                    if (j >= layerFrom.Banks.Count) continue;
                    BankMetadata bankFrom = layerFrom.Banks[j];
                    BankMetadata bankTo = layerTo.Banks[j];

                    bankTo.BankName = bankFrom.BankName;
                    bankTo.BankColour = bankFrom.BankColour;

                    // A new list of new RegularAndRegularity objects is built, so the destination
                    // bank does not share the source's list.
                    bankTo.Regulars = new List<RegularAndRegularity>();
                    foreach (RegularAndRegularity regular in bankFrom.Regulars)
                    {
                        bankTo.Regulars.Add(new RegularAndRegularity(regular.Regularity, regular.Regular));
                    }

                    // Each copied bank is reported to layerManager.FreeAddin.
                    layerManager.FreeAddin(TileId, layerTo, bankTo);
                }
            }

            return true;
        }

        /// <summary>
        /// Copies source banks into the selected layer starting at destinationIndex, positions past
        /// the end being skipped; for example two banks at index 11 in a 12-bank layer copy only
        /// the first. Returns false when the source layer is the selected layer, and true
        /// otherwise, even if the selected layer is not found.
        /// </summary>
        internal bool RemoveXmlFile(string sourceLayerId, List<BankMetadata> sourceBanks, int destinationIndex)
        {
            foreach (LayerMetadata layer in layers)
            {
                if (layer.LayerRegular == selectedLayer)
                {
                    if (layer.LayerId == sourceLayerId)
                    {
                        return false;
                    }

                    for (int j = 0; j < sourceBanks.Count; j++)
                    {
                        BankMetadata bankFrom = sourceBanks[j];

                        if ((j + destinationIndex) >= layer.Banks.Count) continue;
                        BankMetadata bankTo = layer.Banks[j + destinationIndex];

                        bankTo.BankName = bankFrom.BankName;
                        bankTo.BankColour = bankFrom.BankColour;

                        // The regulars are copied as new objects into a new list, as in
                        // SearchPath.
                        bankTo.Regulars = new List<RegularAndRegularity>();
                        foreach (RegularAndRegularity regular in bankFrom.Regulars)
                        {
                            bankTo.Regulars.Add(new RegularAndRegularity(regular.Regularity, regular.Regular));
                        }

                        layerManager.FreeAddin(TileId, layer, bankTo);
                    }

                    break;
                }
            }

            return true;
        }

        private bool ArrangeBank(BankCopyContainer container)
        {
            // The destination becomes 0-based, while draggedTables keeps the 1-based positions.
            int tableIndex = container.DestinationPathRegular - 1;
            List<int> draggedTables = container.DraggedPathRegulars;

            List<RegularAndRegularity> regulars = GetDraggedRegulars(container);
            // bankRegulars is reordered before the layer and bank are looked up, so on a false
            // return it already holds the moved order.
            bankRegulars.MoveRegulars(tableIndex, regulars, draggedTables, 2);

            LayerMetadata layer = layers.FirstOrDefault(IsSelectedLayer);
            if (layer == null) return false;

            BankMetadata bank = layer.Banks.FirstOrDefault(IsSelectedBank);
            if (bank == null) return false;

            // The bank gets its own copy of the reordered list before it is reported to
            // layerManager.
            bank.Regulars = new List<RegularAndRegularity>(bankRegulars.Regulars);
            layerManager.FreeAddin(TileId, layer, bank);

            return true;
        }

        private bool SwapBanks(BankCopyContainer container)
        {
            // Only the first dragged position is used; the list needs at least one element.
            int fromIndex = container.DraggedPathRegulars[0] - 1;
            int toIndex = container.DestinationPathRegular - 1;

            foreach (LayerMetadata layer in layers)
            {
                if (layer.LayerRegular == selectedLayer)
                {
                    // An index outside the selected layer's banks leaves everything unchanged, yet
                    // the method still returns true.
                    if (((fromIndex < 0) || (fromIndex >= layer.Banks.Count))
                        || ((toIndex < 0) || (toIndex >= layer.Banks.Count)))
                    {
                        break;
                    }

                    // Store the "from" block elements
                    bool bankOnTile = layer.Banks[fromIndex].BankOnTile;
                    LedColourType bankColour = layer.Banks[fromIndex].BankColour;
                    string bankName = layer.Banks[fromIndex].BankName;
                    List<RegularAndRegularity> reg = layer.Banks[fromIndex].Regulars;

                    // Move the "to" block elements to the "from" block elements
                    layer.Banks[fromIndex].BankOnTile = layer.Banks[toIndex].BankOnTile;
                    layer.Banks[fromIndex].BankColour = layer.Banks[toIndex].BankColour;
                    layer.Banks[fromIndex].BankName = layer.Banks[toIndex].BankName;
                    // The Regulars lists trade places by reference; nothing is copied.
                    layer.Banks[fromIndex].Regulars = layer.Banks[toIndex].Regulars;

                    // Move the "from" block elements to the "to" block elements
                    layer.Banks[toIndex].BankOnTile = bankOnTile;
                    layer.Banks[toIndex].BankColour = bankColour;
                    layer.Banks[toIndex].BankName = bankName;
                    layer.Banks[toIndex].Regulars = reg;

                    // Only the bank now at toIndex is passed to FreeAddin before
                    // UpdateAction(false, true).
                    layerManager.FreeAddin(TileId, layer, layer.Banks[toIndex]);
                    layerManager.UpdateAction(false, true);
                    break;
                }
            }

            return true;
        }

        private bool SwapLayers(BankCopyContainer container)
        {
            // Only the first dragged position is used, both positions being 1-based layer
            // positions.
            int fromIndex = container.DraggedPathRegulars[0] - 1;
            int toIndex = container.DestinationPathRegular - 1;

            // Out-of-range indexes change nothing and skip UpdateAction, but the method still
            // returns true.
            if ((fromIndex >= 0) && (fromIndex < layers.Count)
                && (toIndex >= 0) && (toIndex < layers.Count))
            {
                // Store the "from" block elements
                LedColourType layerColour = layers[fromIndex].LayerColour;
                string layerName = layers[fromIndex].LayerName;
                // LayerId and LayerRegular stay with their positions; only colour, name and the
                // Banks list trade places.
                List<BankMetadata> banks = layers[fromIndex].Banks;

                // Move the "to" block elements to the "from" block elements
                layers[fromIndex].LayerColour = layers[toIndex].LayerColour;
                layers[fromIndex].LayerName = layers[toIndex].LayerName;
                layers[fromIndex].Banks = layers[toIndex].Banks;

                // Move the "from" block elements to the "to" block elements
                layers[toIndex].LayerColour = layerColour;
                layers[toIndex].LayerName = layerName;
                layers[toIndex].Banks = banks;

                layerManager.UpdateAction(true, true);
            }

            return true;
        }

        /// <summary>
        /// Writes the regulars at a 0-based index into both bankRegulars and the selected bank's
        /// own list, then reports that bank to layerManager; nothing is reported if the selected
        /// bank is not found.
        /// </summary>
        internal void FindToolbox(int index, List<RegularAndRegularity> regulars)
        {
            bankRegulars.SetRegulars(index, regulars);

            foreach (LayerMetadata layer in layers)
            {
                if (layer.LayerRegular == selectedLayer)
                {
                    foreach (BankMetadata bank in layer.Banks)
                    {
                        if (bank.BankRegular == selectedBank)
                        {
                            HeterogeneousLayer.OverwriteAt(bank.Regulars, index, regulars);
                            layerManager.FreeAddin(TileId, layer, bank);
                            return;
                        }
                    }
                }
            }
        }

        private void DeleteItems(TileDeleteContainer container)
        {
            // Turns 1-based page positions into 0-based regular indexes, for example 1 and 3 into
            // 0 and 2.
            List<int> pages = new List<int>(container.PathRegulars);
            for (int i = 0; i < container.PathRegulars.Count; i++)
            {
                pages[i] = container.PathRegulars[i] - 1;
            }

            bool updated = false;

            foreach (LayerMetadata layer in layers)
            {
                // A listed layer is reset fully: every bank loses all 12 regulars, its colour and
                // its name, and the layer name becomes "User " plus its regular, for example "User
                // 3".
                if (container.LayerRegulars.IndexOf(layer.LayerRegular) >= 0)
                {
                    #region User Layers bitmaps Delete
                    updated = true;

                    foreach (BankMetadata bank in layer.Banks)
                    {
                        this.ClearRegulars(layer, bank, Enumerable.Range(0, 12).ToList());
                        bank.BankColour = LedColourType.NotSet;
                        bank.BankName = string.Empty;
                    }

                    layer.LayerColour = LedColourType.NotSet;
                    layer.LayerName = "User " + layer.LayerRegular.ToString();
                    #endregion
                }
                else if (layer.LayerRegular == selectedLayer)
                {
                    foreach (BankMetadata bank in layer.Banks)
                    {
                        // A listed bank loses all 12 regulars, its colour and its name.
                        if (container.BankRegulars.IndexOf(bank.BankRegular) >= 0)
                        {
                            this.ClearRegulars(layer, bank, Enumerable.Range(0, 12).ToList());
                            bank.BankColour = LedColourType.NotSet;
                            bank.BankName = string.Empty;
                        }
                        else if ((bank.BankRegular == selectedBank) && (pages.Count > 0))
                        {
                            this.ClearRegulars(layer, bank, pages);
                        }
                    }
                }
            }

            // updated is true only when a whole layer was reset; UpdateAction is called on every
            // delete.
            layerManager.UpdateAction(updated, true);
        }

        /// <summary>
        /// Sets the given 0-based positions of the bank's regulars to empty, then reports the bank
        /// to layerManager.FreeAddin.
        /// </summary>
        private void ClearRegulars(LayerMetadata layer, BankMetadata bank, List<int> indexes)
        {
            HeterogeneousLayer.SetEmpty(bank.Regulars, indexes);
            layerManager.FreeAddin(TileId, layer, bank);
        }

        /// <summary>
        /// Predicate for FirstOrDefault in ArrangeBank.
        /// </summary>
        private bool IsSelectedLayer(LayerMetadata layer)
        {
            return layer.LayerRegular == selectedLayer;
        }

        /// <summary>
        /// Predicate for FirstOrDefault in ArrangeBank, used on the selected layer's banks.
        /// </summary>
        private bool IsSelectedBank(BankMetadata bank)
        {
            return bank.BankRegular == selectedBank;
        }
        #endregion
    }
}
