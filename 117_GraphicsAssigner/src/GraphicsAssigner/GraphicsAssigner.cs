using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.Project;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// A switch function that selects its own regularity and regular on a bus select function.
    /// </summary>
    class BuilderProviderDirectoryManager : AssignerFunction
    {
        private readonly BusSelectFunction busSelectFunction;

        public BuilderProviderDirectoryManager(string name, AssignerRegularity regularity, int regular, int index, BusSelectFunction busSelectFunction)
            : base(name, regularity, regular, index, DisplayAs.Tally, LedValueEventArgs.Off, InputValidity.AssignableOnly, OutputValidity.AssignableOnly, DisplayUnits.Displays, LedColourType.Red, true)
        {
            AddLegends(Legends);
            this.busSelectFunction = busSelectFunction;
        }


        /// <summary>
        /// Instance of <see cref="SeverityTraceSource"/> for trace messages.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("BusSelectSwitchFunction");

        #region Legend Functions
        /// <summary>
        /// The assigner legends options
        /// </summary>
        private static readonly string[] Legends = { "Sel" };
        #endregion Legend Functions


        /// <summary>
        /// Called by the system when the function receives a value from assignment target.
        /// </summary>
        /// <param name="e">Value received, expected to be a switch value.</param>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs val = e as SwitchValueEventArgs;
            if (val == null)
            {
                // Non-switch values are traced as errors and dropped, so a wrongly typed
                // assignment never reaches the bus select function.
                Tracer.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;                
            }
            // Only a press or a forced-on action selects; releases and forced-off actions are
            // ignored, so a selection is never cleared from this switch.
            if (val.SwitchValue == SwitchEventType.ForceOn || val.SwitchValue == SwitchEventType.Press)
            {
                // Selects this function's own regularity and regular on the bus select function;
                // the tally follows later through BatchBuildBitmap, not from this call.
                busSelectFunction.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular),false);
            }
        }

        /// <summary>
        /// Lights the tally when the current selection of the bus select function matches this function's regularity and regular.
        /// </summary>
        public void BatchBuildBitmap()
        {
            // The tally is lit only when both regularity and regular match; a match on one alone
            // leaves it off.
            RegularityRegularValueEventArgs key = busSelectFunction.CurrentSelection;
            if (key.Regularity == Regularity && key.Regular == Regular)
                SendToDisplays(LedValueEventArgs.On);
            else
                SendToDisplays(LedValueEventArgs.Off);
        }
    }

    /// <summary>
    /// Function that forwards received integer values to the registered effect function groups.
    /// </summary>
    class TreeNodeConverterDirectoryManager : AssignerFunction
    {
        /// <summary>
        /// Guarded by its own lock because groups can be added while Input is forwarding values.
        /// </summary>
        private readonly HashSet<EffectFunctionGroup> groups = new HashSet<EffectFunctionGroup>();

        /// <summary>
        /// The initial display value is -1, so no group reads as selected until a real value
        /// arrives.
        /// </summary>
        public TreeNodeConverterDirectoryManager(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.RegularityRegularValue, new IntValueEventArgs(-1), InputValidity.AssignableOnly, OutputValidity.AssignableOnly, DisplayUnits.Displays, LedColourType.Red, true)
        {
        }


        /// <summary>
        /// Registers a group to receive forwarded integers; adding the same group twice has no
        /// effect because the set ignores duplicates.
        /// </summary>
        internal void ProcessDialog(EffectFunctionGroup group)
        {
            lock (groups)
            {
                groups.Add(group);
            }
        }

        /// <summary>
        /// Called by the system when the function receives a value from assignment target.
        /// </summary>
        /// <param name="e">Value received, expected to be a integer value.</param>
        protected override void Input(ValueEventArgs e)
        {
            IntValueEventArgs intValue;
            // only handle integer value events
            if ((intValue = e as IntValueEventArgs) != null)
            {
                List<EffectFunctionGroup> groupsClone;
                // copy the set to ensure we get off the lock before calling the handler methods
                lock (groups)
                {
                    // The snapshot lets SaveComponent run outside the lock, so a handler that
                    // registers another group cannot deadlock, and a group added mid-forward only
                    // gets later values.
                    groupsClone = groups.ToList();
                }
                foreach (EffectFunctionGroup member in groupsClone)
                {
                    member.SaveComponent(intValue.IntValue);
                }
            }            
        }
    }

    /// <summary>
    /// Helper for a group that assigns its spill information to the monitor tile that has called the group to screen.
    /// </summary>
    class TemplateCollectionDirectoryManager
    {
        private readonly int groupId;
        private readonly AssignerControl spillInfoControl;
        private IAssignerLayer layer;
        private string layerName;
        /// <summary>
        /// Maps tile index to the group ID that tile has called to screen; one entry per tile,
        /// replaced on every change.
        /// </summary>
        private readonly Dictionary<int, int> tileGroups = new Dictionary<int, int>();
        private readonly object tileGroupsLock = new object();

        /// <summary>
        /// creates spill helper instance
        /// </summary>
        /// <param name="groupId">group ID</param>
        public TemplateCollectionDirectoryManager(int groupId)
        {
            this.groupId = groupId;
            AutoEventAssignerControl spillInfoAssigner = new AutoEventAssignerControl("GroupAssignerSpillHelper.SpillInfo", AssignerRegularity.Group);
            spillInfoAssigner.DisplayChanged += OnSpillInfoDisplayChanged;
            spillInfoControl = spillInfoAssigner;

            // Tiles are numbered from 1 to MaxChannelViews inclusive, and each gets its own helper
            // control watching that tile's called-to-screen ID.
            for (int tile = 1; tile <= UISizes.MaxChannelViews; tile++)
            {
                AutoEventAssignerControl localAssigner = new AutoEventAssignerControl("GroupAssignerSpillHelper.TileCalledToScreen", AssignerRegularity.Group, 0, tile);
                localAssigner.DisplayChanged += OnTileCalledToScreenDisplayChanged;
                // create one of these helper controls for each monitor tile available.

                Assigner.TheAssigner.AssignByName(localAssigner, "TileIdCalledToScreen", AssignerRegularity.Stream, 0, tile, AssignerFunctionLocation.Graphics);
            }
        }

        /// <summary>
        /// Saves the reference.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="layerName">The layer name.</param>
        public void SaveReference(IAssignerLayer layer, string layerName)
        {
            this.layer = layer;
            this.layerName = layerName;
        }

        /// <summary>
        /// Assigns the spill info control to the given slot, or unassigns it if the group is no longer shown in a monitor.
        /// </summary>
        /// <param name="slotId">The slot id, <see langword="null"/> if no longer in monitor.</param>
        private void UpdateSpillAssignment(int? slotId)
        {
            if (slotId.HasValue)
            {
                Assigner assigner = Assigner.TheAssigner;
                assigner.AssignByName(spillInfoControl, "SpillInfo", AssignerRegularity.Level, 0, slotId.Value, AssignerFunctionLocation.Graphics); 
            }
            else
            {
                // Assigning the no-function ID clears the spill control so it stops reacting to a
                // tile that no longer shows the group.
                Assigner.TheAssigner.AssignById(spillInfoControl, CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.Main);
            }
        }

        /// <summary>
        /// Records which group a monitor tile has called to screen.
        /// </summary>
        /// <param name="sender">The sender, expected to be an <see cref="AssignerControl"/>.</param>
        /// <param name="e">The <see cref="ValueEventArgs"/> instance containing the event data.</param>
        private void OnTileCalledToScreenDisplayChanged(object sender, ValueEventArgs e)
        {
            AssignerControl assignerControl = sender as AssignerControl;
            IntValueEventArgs display = e as IntValueEventArgs;
            if (assignerControl == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " + sender);
            }
            else if (display == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value " + e);
            }
            else
            {
                int mIndex = assignerControl.Index;
                lock (tileGroupsLock)
                {
                    // Later values overwrite the tile's earlier entry, so the map always holds
                    // each tile's latest group.
                    tileGroups[mIndex] = display.IntValue;
                }
            }
            // Runs even after an invalid sender or value, so the spill assignment is re-checked on
            // every change.
            UpdateSpill();
        }

        private void UpdateSpill()
        {
            // Stays null when no tile shows this group, which unassigns the spill control.
            int? display = null; // default null if its no longer displayed in monitor
            lock (tileGroupsLock)
            {
                // If several tiles show this group, the first one found in dictionary order wins,
                // and that order is not defined; the spill follows only one tile.
                foreach (KeyValuePair<int, int> displayInfo in tileGroups)
                {
                    if (displayInfo.Value == groupId)
                    {
                        display = displayInfo.Key;
                        break;
                    }
                }
            }
           
            // assign the spill to the slot showing this group, or clear it
            UpdateSpillAssignment(display);
        }

        private void OnSpillInfoDisplayChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs layerPosition = e as LayerPositionValueEventArgs;
            if (layerPosition == null)
            {
                return;
            }
            // Spill requests are acted on only for the layer stored by SaveReference; before that
            // call, or for another layer name, they are ignored.
            if (layerName == layerPosition.LayerName && layer != null)
            {
                // Only a SpillingLayer can spill; any other layer type is skipped without error.
                SpillingLayer svsLayer = layer as SpillingLayer;
                svsLayer?.Spill(layerPosition.LayerIndex);
            }
        }
    }

    /// <summary>
    /// Implements the selector button (Bank Selection) panel block.<para>The whole block is disabled until the destination bank text is set.</para>
    /// <list type="bullet">
    ///     <item>Bank selection functions 1 - 8,  call  to put output descriptions on screen (e.g Monitor, Preview, Aux 1) (capsule settings: regularity : Level, Regular: set in core, index : 1-8).</item>
    ///     <item>Source LED<para><term>BankColor</term><description> to indicate current selection on panel</description></para></item>
    ///     <item>Destination text<para><term>BankName</term><description> to indicate destination output name, if blank disable block !</description></para></item>
    ///     <item>Destination LED/Call<para><term>BankCall</term><description> to insure signals follow source selections</description></para></item>
    ///     <item>Background switch<para><term>AssignSwapBank</term><description> to permit background selection</description></para></item>
    /// </list>
    /// </summary>
    internal class MemoryDictionaryDirectoryManager
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("BankSelectionBlock");
        private static readonly InverseTileBitmapDisplayValueEventArgs InvertedDisplay = new InverseTileBitmapDisplayValueEventArgs(true);
        private static readonly InverseTileBitmapDisplayValueEventArgs NormalDisplay = new InverseTileBitmapDisplayValueEventArgs(false);
        private static readonly LedValueEventArgs SwapBankLed = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Amber, LedColourType.Red);
        private static readonly LedValueEventArgs DisabledLed = LedValueEventArgs.Off;

        /// <summary>
        /// Tracks the last inversion sent so the display is re-sent only when the state actually
        /// changes.
        /// </summary>
        private bool isInverted;

        private readonly ReadonlyLedAssignerFunction bankColourFunction;
        private readonly StringDisplayAssignerFunction bankNameFunction;
        private readonly PressReleaseFunction bankCallFunction;
        private readonly PressReleaseFunction swapBankFunction;
        private readonly LayerSelectionBlock layerSelectionBlock;
        private readonly int bankIndex;

        /// <summary>
        /// creates the new bank selection block
        /// </summary>
        /// <param name="layerSelectionBlock">The owning layer selection block.</param>
        /// <param name="regular">The regular of the block functions.</param>
        /// <param name="bankIndex">The index of the bank.</param>
        public MemoryDictionaryDirectoryManager(LayerSelectionBlock layerSelectionBlock, int regular, int bankIndex)
        {
            this.layerSelectionBlock = layerSelectionBlock;
            this.bankIndex = bankIndex;

            // source selection LED
            bankColourFunction = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.Tile, regular, bankIndex, LedStatus.Off);
            bankNameFunction = new StringDisplayAssignerFunction("BankName", AssignerRegularity.Tile, regular, bankIndex);
            bankCallFunction = new PressReleaseFunction("BankCall", AssignerRegularity.Tile, regular, bankIndex);
            bankCallFunction.AddLegend("Call");
            bankCallFunction.OnPressed += OnCallPressed;

            swapBankFunction = new PressReleaseFunction("AssignSwapBank", AssignerRegularity.Tile, regular, bankIndex);
            // Plain assignment, unlike the += on the call button, so any earlier swap handler is
            // replaced.
            swapBankFunction.OnPressed = OnSwapPressed;
            swapBankFunction.OnReleased = OnSwapReleased;

            // The block starts disabled, matching the rule that it stays off until the destination
            // bank text is set.
            QuoteProject();
        }

        /// <summary>
        /// Sets the inverted display mode on (active) / off (normal)
        /// </summary>
        /// <param name="inverted">Whether the bank name display is inverted.</param>
        internal void UncheckQueue(bool inverted)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "InvertCallDisplayBitmap set state: {0} member state:{1}", inverted, isInverted);
            // Starts false, so inverting to false before any true call sends nothing.
            if (isInverted != inverted)
            {
                isInverted = inverted;
                bankNameFunction.SendToDisplays(isInverted ? InvertedDisplay : NormalDisplay);
            }
        }

        /// <summary>
        /// Disables the bank selection block.
        /// </summary>
        public void QuoteProject()
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", bankIndex);
            // Profile-only validity means the colour LED and call button cannot be used from
            // assignments while the block is disabled.
            bankColourFunction.SetOutputValidity(OutputValidity.Profile, true);
            bankColourFunction.SendToDisplays(DisabledLed);
            bankCallFunction.SetOutputValidity(OutputValidity.Profile, true);
            bankCallFunction.SetInputValidity(InputValidity.ProfileOnly, true);
            // Disabling clears the bank name to an empty string, which is the blank destination
            // text that marks the block as off.
            bankNameFunction.SendToDisplays(new TextValueEventArgs(string.Empty));
            swapBankFunction.SetValidity(false);
        }

        /// <summary>
        /// Enables the bank selection block.
        /// </summary>
        /// <param name="colour"> the source bank LED state as a <see cref="LedColourType"/></param>
        /// <param name="legend">The legend.</param>
        /// <param name="disableSwap">if set to <see langword="true" /> the swap bank button is disabled.</param>
        public void SearchProject(LedColourType colour, string legend, bool disableSwap)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", bankIndex);
            bankColourFunction.SetOutputValidity(OutputValidity.AssignableOnly, true);
            bankColourFunction.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, colour));
            bankCallFunction.SetOutputValidity(OutputValidity.AssignableOnly, true);
            bankCallFunction.SetInputValidity(InputValidity.AssignableOnly, true);
            bankNameFunction.SendToDisplays(new TextValueEventArgs(legend));
            // The swap button follows disableSwap, while the colour, call and name parts are
            // always re-enabled.
            swapBankFunction.SetValidity(!disableSwap);
        }

        /// <summary>
        /// Sets the call/led
        /// </summary>
        /// <param name="selected">Whether the bank call is selected.</param>
        public void CleanNetwork(bool selected)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", bankIndex, selected);
            bankCallFunction.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Called when Call button is pressed - Changes the screen to show this panel (if not on it already)
        /// </summary>        
        private void OnCallPressed()
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", bankIndex);
            layerSelectionBlock.ProcessEditor(bankIndex);
        }

        /// <summary>
        /// Called when [swap button pressed].
        /// </summary>
        private void OnSwapPressed()
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", bankIndex);
            layerSelectionBlock.CopyMenuItem(bankIndex);
            // The swap LED is set to flash on press, and nothing here turns it off on release.
            swapBankFunction.SendToDisplays(SwapBankLed);
        }

        /// <summary>
        /// Called when [swap button released].
        /// </summary>
        private void OnSwapReleased()
        {
            layerSelectionBlock.AssignSwapBankReleased();            
        }
    }

    class BuilderStreamDirectoryManager : AssignerFunction
    {

        private readonly LayerManager layerManager;

        public BuilderStreamDirectoryManager(LayerManager layerManager)
            : base("LayerPush", AssignerRegularity.Stream, 0, 0, DisplayAs.TileBitmap, null, InputValidity.AssignableOnly, OutputValidity.AssignableOnly, DisplayUnits.Displays, LedColourType.Red, true)
        {
            this.layerManager = layerManager;
        }

        protected override void Input(ValueEventArgs e)
        {
            TextValueEventArgs tev;
            if ((tev = e as TextValueEventArgs) != null)
            {
                layerManager.NavigateAction(tev.TxtValue);
            }
        }

        public void NavigateAction(string layerName, HeterogeneousLayer layer)
        {
            // The layer's index is looked up by name before the tile update, so it matches the
            // current layer list.
            int layerIndex = layerManager.RemoveConfig(layerName);
            // layer must not be null, since its Regulars are read here.
            SendToDisplays(new TileLayerEventArgs(layerName, layerIndex, layer.Regulars));
        }
    }
}
