using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    /// <summary>
    /// Class implements the spilled strip control logic for a ChannelView.
    /// 
    /// It uses the information about which channel strips are spilled from the SpillingLayer created by the SpillManager,
    /// and reports the results for display on UI.
    /// 
    /// It also supplies the information about which cell/strip has been selected to the SpillManager.
    /// </summary>
    public class ChannelViewSpill
    {
        #region Constructor
        /// <summary>
        /// The ChannelViewSpill Constructor.
        /// </summary>
        public ChannelViewSpill()
        {
            // The strip starts unspilled, so the first SpillStrip(false) call changes nothing
            // unless forced.
            this.spillingStrip = false;
            // -1 marks that no layer position has been received yet; it is replaced by the first
            // LayerPositionValueEventArgs.
            this.lastSpillingLayerIndex = -1;
        }
        #endregion

        #region Log
        private static readonly SeverityTraceSource log = new SeverityTraceSource("ChannelViewSpill");
        #endregion

        #region Methods
        /// <summary>
        /// Initialises the ChannelViewSpill instance, setting up AssignerControls and AssignerFunctions to be used to communicate with SpillManager and UI.
        /// </summary>
        /// <param name="channelViewNumber">ChannelView number this ChannelViewSpill is providing spill information for.</param>
        /// <param name="uiBankSize">The size of the UI bank (number of strips on bank).</param>
        public void Initialise(int channelViewNumber, int uiBankSize)
        {
            this.channelViewNumber = channelViewNumber;
            this.uiBankSize = uiBankSize;

            // These functions and controls are created once per ChannelView; Initialise is called
            // a single time by ChannelViewSpillManager.
            this.spillInfoAssignerFunction = new SpillInfoAssignerFunction(this.channelViewNumber);
            this.spilledButtonSelectionFunction = new SelectionFunction(
                "SpillEnabled",
                0, AssignerRegularity.Shared, this.channelViewNumber,
                autoNext: false, autoRestore: true, ledColour: LedColourType.Red);

            // The control is held only in a local, so after AssignByName the assigner's reference
            // keeps its DisplayChanged handler alive.
            AutoEventAssignerControl screenStripIndexAssignerControl = new AutoEventAssignerControl(
                "ChanStripSpillManagerBankToScreenCtrl", AssignerRegularity.Shared, 0, this.channelViewNumber);
            screenStripIndexAssignerControl.DisplayChanged += this.HandleScreenStripIndexChanged;

            this.spillEnabledAssignerControl = new AutoEventAssignerControl(
                "ChanStripSpillManagerSpillEnabledCtrl", AssignerRegularity.Shared, 0, this.channelViewNumber);
            this.spillEnabledAssignerControl.DisplayChanged += this.HandleSpillEnabledChanged;

            this.selectedPathAssignerControl = new AutoEventAssignerControl(
                "ChanStripSpillManagerSelectedCtrl", AssignerRegularity.Shared, 0, this.channelViewNumber);
            this.selectedPathAssignerControl.DisplayChanged += this.HandleNewSelectedPath;

            // The bank-to-screen control is assigned with this ChannelView number, while the
            // selected path below is always assigned with 0, so every ChannelView listens to the
            // same MasterSelectedPath.
            Assigner.TheAssigner.AssignByName(screenStripIndexAssignerControl, "AssignBankToScreen", AssignerRegularity.Shared, 0, this.channelViewNumber, AssignerFunctionLocation.UIDirect);
            // The spill-enabled control is tied straight to this instance's own SelectionFunction,
            // so toggling that function's Selected raises HandleSpillEnabledChanged.
            Assigner.TheAssigner.Assign(this.spillEnabledAssignerControl, this.spilledButtonSelectionFunction);
            Assigner.TheAssigner.AssignByName(this.selectedPathAssignerControl, "MasterSelectedPath", AssignerRegularity.Shared, 0, 0, AssignerFunctionLocation.UIDirect);
        }

        /// <summary>
        /// Methos creates AssignerFunctions to report the Selected status of each member of the UI bank.
        /// </summary>
        /// <param name="bankGroupAssigner">The BankGroupAssigner this ChannelViewSpill's UI strips are Assigned to.</param>
        /// <param name="functionName">The function name the AssignerFunctions should have.</param>
        /// <param name="bankSize">The size of the UI bank (number of strips on bank).</param>
        public void CreateReportingFunctionsForBank(BankGroupAssigner bankGroupAssigner, string functionName, int bankSize)
        {
            // Register ourselves for bank changed messages when assigned or unassigned.
            if (this.bankGroupAssigner != null)
            {
                // Handlers are removed from the previous BankGroupAssigner first, so reassigning
                // the bank never leaves two subscriptions firing ReportBankStatus.
                this.bankGroupAssigner.OnBankChanged -= this.BankChanged;
                this.bankGroupAssigner.OnLayerChanged -= this.LayerChanged;
            }

            this.bankGroupAssigner = bankGroupAssigner;
            this.bankFunctions.Clear();

            if (this.bankGroupAssigner != null)
            {
                this.bankGroupAssigner.OnBankChanged += this.BankChanged;
                this.bankGroupAssigner.OnLayerChanged += this.LayerChanged;

                // Indices run from 1 to bankSize inclusive, so a bank of 8 creates functions for
                // screen strips 1 to 8. With a null assigner none are created.
                for (int index = 1; index <= bankSize; ++index)
                {
                    // The screen strip is converted to a surface strip so each function's Regular
                    // matches the strip on the physical surface.
                    int screenStripNumber = UISizes.ScreenStripToSurfaceStrip(index, this.channelViewNumber);
                    SelectionFunction selectionFunction = new SelectionFunction(
                        functionName,
                        screenStripNumber, AssignerRegularity.Item, 0,
                        autoNext: false, autoRestore: false, ledColour: LedColourType.Green);
                    log.TraceEvent(TraceEventType.Verbose, 0, "Creating SelectionFunction {0} with params {1}", functionName, selectionFunction);
                    selectionFunction.SetInputValidity(InputValidity.VisitableLeaf);
                    // The list is cleared above, so calling this again for a new assigner replaces
                    // the previous set.
                    this.bankFunctions.Add(selectionFunction);
                }
            }
        }

        /// <summary>
        /// Method reports the spilled status of each strip on the bank to the UI.
        /// </summary>
        private void ReportBankStatus()
        {
            // The layer dump and console output run only when verbose tracing is on, because Show
            // writes the whole layer.
            if (log.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                log.TraceEvent(TraceEventType.Verbose, 0, "ReportBankStatus for layer:[{0}] layer index:{1} name:\"{2}\"", this.spillingLayer, this.lastSpillingLayerIndex, this.activeSpillingLayerPath);

                if (this.spillingLayer != null)
                {
                    this.spillingLayer.Show("  ");
                }
                else
                {
                    Console.WriteLine("  --Null--");
                }
            }

            try
            {
                for (int index = 0; index < this.bankFunctions.Count; ++index)
                {
                    // List position 0 corresponds to layer index lastSpillingLayerIndex, so
                    // position i checks layer index lastSpillingLayerIndex + i. For example, with
                    // a start of 16, list position 2 checks layer index 18.
                    SelectionFunction selectionFunction = this.bankFunctions[index] as SelectionFunction;

                    if (selectionFunction != null)
                    {
                        // A strip is shown as spilled only while spill is on and a layer exists;
                        // both the spilled master and its spilled slaves light up.
                        bool stripSpilled = this.spillingStrip && this.spillingLayer != null &&
                            (this.spillingLayer.IndexIsSpilled(index + this.lastSpillingLayerIndex) || this.spillingLayer.IndexIsSpilledSlave(index + this.lastSpillingLayerIndex));
                        selectionFunction.Selected = stripSpilled;
                    }
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "ReportBankStatus: Encountered exception {0}", ex);

                // The error is swallowed unless the process is set to terminate on unhandled
                // exceptions.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Event handler - Callback method invoked when the Bank assigned to this ChannelView screen strip has changed - resets the screen strip ReportingFunctions for the change in bank.
        /// </summary>
        /// <param name="newBankStartIndex">The surface strip index of the leftmost strip on the new bank.</param>
        private void BankChanged(int newBankStartIndex)
        {
            log.TraceEvent(TraceEventType.Verbose, 0, "OnBankChanged on ChannelView: {0}, bankStartIndex {1}", this.channelViewNumber, newBankStartIndex);

            this.ReportBankStatus();
        }

        /// <summary>
        /// Event handler - Callback method invoked when the Layer or bank moves in the assigned BankGroup.
        /// </summary>
        /// <param name="index1">Layer index on assigned BankGroup of screen strip 1.</param>
        /// <param name="index2">Layer index on assigned BankGroup of screen strip 2.</param>
        private void LayerChanged(int index1, int index2)
        {
            log.TraceEvent(TraceEventType.Verbose, 0, "OnLayerChanged on ChannelView {0}, index1: {1}, index2: {2}", this.channelViewNumber, index1, index2);

            this.ReportBankStatus();
        }

        /// <summary>
        /// Event handler - Callback method invoked when the assigned SurfaceBankIndex changes - reports the new layer position to SpillManager.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="valueEventArgs">Event arguments.</param>
        private void HandleScreenStripIndexChanged(object sender, ValueEventArgs valueEventArgs)
        {
            // BankToScreenStripIndex is a layer/position pair
            LayerPositionValueEventArgs layerPositionValueEventArgs = valueEventArgs as LayerPositionValueEventArgs;
            // The assert flags an unexpected event type in debug builds, and the check below still
            // stops a null dereference.
            PriroraAssert.Assert(layerPositionValueEventArgs != null, "Expected a LayerPositionValueEventArgs");
            if (layerPositionValueEventArgs == null)
            {
                return;
            }

            // If this cell/strip is currently selected, forget about that for the time being
            if (this.spillingStrip)
            {
                // Any previous selection is cleared before the layer changes, so it is not carried
                // over to a different layer.
                this.spilledButtonSelectionFunction.Selected = false;
            }

            // The layer is updated before the index is stored, so the range checks below use the
            // new layer together with the new start position.
            this.UpdateSpillingLayer(layerPositionValueEventArgs.LayerName);

            // Keep track of the ScreenStrip/next layer position.
            this.lastSpillingLayerIndex = layerPositionValueEventArgs.LayerIndex;

            if (this.spillingLayer != null)
            {
                // The strip stays a branch only while the selected path falls inside the visible
                // bank on the new layer.
                this.UpdateInputValidity(this.ScreenStripIsPartOfPathSelectionMember(this.selectedPath) ? InputValidity.VisitableBranch : InputValidity.VisitableLeaf);
                this.ReportBankStatus();
            }
        }

        /// <summary>
        /// Event handler - Callback method invoked when the spill status for this ChannelView changes - enables or disables spill.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="valueEventArgs">Event arguments.</param>
        private void HandleSpillEnabledChanged(object sender, ValueEventArgs valueEventArgs)
        {
            LedValueEventArgs ledValueEventArgs = valueEventArgs as LedValueEventArgs;

            if (ledValueEventArgs != null)
            {
                bool enableSpill = ledValueEventArgs.LedStatus == LedStatus.On;

                // Report the new newly selected path to the SpillManager
                if (!enableSpill && this.thisSpillingChannelViewIsSlave && this.spillingLayer != null && this.spillingLayer.SpilledRegularity != AssignerRegularity.Indifferent)
                {
                    // We're disabling spill and we were able to find a pathToSpill
                    this.selectedPathAssignerControl.Send(new RegularityRegularValueEventArgs(this.spillingLayer.SpilledRegularity, this.spillingLayer.SpilledRegular));
                }

                // Spill state is updated before the report, so ReportBankStatus reads the new
                // spillingStrip.
                this.SpillStrip(enableSpill);
                this.ReportBankStatus();
            }
        }

        /// <summary>
        /// Event handler - Callback method invoked when a new path is selected by this ChannelView - reports the new selected path to SpillManager.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="valueEventArgs">Event arguments.</param>
        private void HandleNewSelectedPath(object sender, ValueEventArgs valueEventArgs)
        {
            RegularityRegularValueEventArgs regularityRegularValueEventArgs = valueEventArgs as RegularityRegularValueEventArgs;

            if (regularityRegularValueEventArgs == null)
            {
                return;
            }

            this.selectedPath = new RegularAndRegularity(regularityRegularValueEventArgs.Regularity, regularityRegularValueEventArgs.Regular);

            // Work out whether the selected path is a spilled slave of our bank layer.
            if (this.spillingStrip && this.spillingLayer != null)
            {
                // The slave flag is refreshed only while spilling; otherwise it keeps its earlier
                // value.
                this.thisSpillingChannelViewIsSlave = this.spillingLayer.PathIsSpilledSlave(this.selectedPath);
            }

            bool screenStripPartOfNewPath = this.ScreenStripIsPartOfPathSelectionMember(this.selectedPath);

            // Indifferent regularity means the path was deselected rather than another one being
            // selected.
            if (this.selectedPath.Regularity != AssignerRegularity.Indifferent) // New path selected
            {
                this.UpdateInputValidity(InputValidity.VisitableBranch);

                if (screenStripPartOfNewPath)
                {
                    // The update is forced so the SpillManager gets the new offset even when the
                    // spill flag itself is unchanged.
                    this.SpillStrip(this.spilledButtonSelectionFunction.Selected, true);
                }
                else
                {
                    // Not on board the newly selected path, so can't be spilled
                    this.spilledButtonSelectionFunction.Selected = false;
                }
            }
            else // path deselected - specifically not another path selected.
            {
                this.UpdateInputValidity(InputValidity.VisitableLeaf); // If no strip has been selected, this channel view strip is still a leaf
            }

            this.ReportBankStatus();
        }

        /// <summary>
        /// Event handler - Callback method invoked when the select callbacks are received for bank members - performed in the event that no SpillingLayer was available at the time the cell/strip was assigned.
        /// </summary>
        /// <param name="index1">Layer index on assigned BankGroup of screen strip 1.</param>
        /// <param name="index2">Layer index on assigned BankGroup of screen strip 2.</param>
        private void SelectChanged(int index1, int index2)
        {
            if (this.spillingLayer == null)
            {
                return;
            }

            // Layer changes that lie wholly outside this bank's window are ignored. An index2 of
            // -1 means the range has no upper end.
            if (index1 > this.lastSpillingLayerIndex + this.uiBankSize || (this.lastSpillingLayerIndex > index2 && index2 != -1))
            {
                return;
            }

            if (this.ScreenStripIsPartOfPathSelectionMember(this.selectedPath))
            {
                this.UpdateInputValidity(InputValidity.VisitableBranch);
                this.SpillStrip(this.spilledButtonSelectionFunction.Selected, true);
            }
            else
            {
                if (this.spilledButtonSelectionFunction.Selected)
                {
                    this.spilledButtonSelectionFunction.Selected = false;
                }

                this.UpdateInputValidity(InputValidity.VisitableLeaf);
            }

            this.ReportBankStatus();
        }

        /// <summary>
        /// Method checks if the Cell occupying a strip is currently spilled or part of the pathToSpill belonging to the currently spilled layer.
        /// </summary>
        /// <param name="pathSelectionMember">The path to test.</param>
        /// <returns>True if the strip is on the selected path, false otherwise.</returns>
        private bool ScreenStripIsPartOfPathSelectionMember(RegularAndRegularity pathSelectionMember)
        {
            // Without a spilling layer the strip can't be on the path
            if (this.spillingLayer == null)
            {
                return false;
            }

            // The offset is the found position minus the bank start. For example, a start of 8
            // with the path at 11 gives 3, which is inside a bank of 8. A not-found result is
            // expected to give a negative offset and so return false.
            int offset = this.spillingLayer.IndexOfRegular(this.lastSpillingLayerIndex, pathSelectionMember.Regular, pathSelectionMember.Regularity) - this.lastSpillingLayerIndex;
            return offset >= 0 && offset < this.uiBankSize;
        }

        /// <summary>
        /// Method indicates to the SpillManager the BankStrip has been spilled, or unspilled.
        /// </summary>
        /// <param name="enableHighlight">True if selected, false otherwise.</param>
        /// <param name="force">Forces a report to be sent, even if the spilling to reporting hasn't changed.</param>
        private void SpillStrip(bool enableHighlight, bool force = false)
        {
            // A report is sent only when the state changes or when force is set, which prevents
            // repeated spills from event loops.
            if ((this.spillingStrip != enableHighlight) || force)
            {
                this.spillingStrip = enableHighlight;

                // If there's a spilled layer behind that bankstrip, work out what position on the layer this bank strip is for reporting to SpillManager
                int offset = this.spillingLayer != null ? this.spillingLayer.IndexOfRegular(this.lastSpillingLayerIndex, this.selectedPath.Regular, this.selectedPath.Regularity) - this.lastSpillingLayerIndex : -1;
                bool validOffset = offset >= 0 && offset < this.uiBankSize;
                // When not spilling, or when the path is off-bank, -1 is reported so the
                // SpillManager clears the spilled strip.
                LayerPositionValueEventArgs spilledStripToReport = this.spillingStrip && validOffset ? new LayerPositionValueEventArgs(this.activeSpillingLayerPath, this.lastSpillingLayerIndex + offset) : new LayerPositionValueEventArgs(this.activeSpillingLayerPath, -1);

                // Report the spill to the SpillManager.
                if (this.spillingLayer != null)
                {
                    // The SpillManager is told only when a layer exists, but the UI is updated
                    // either way.
                    this.spillingLayer.Spill(spilledStripToReport.LayerIndex);
                }

                // Report the spilled strip to UI.
                this.spillInfoAssignerFunction.SendToDisplays(spilledStripToReport);
            }
        }

        /// <summary>
        /// Method to change the UI Validity of this ChannelView's bank (between visitableBranch and visitableLeaf)
        /// </summary>
        /// <param name="inputValidity">The new UIValidity.</param>
        private void UpdateInputValidity(InputValidity inputValidity)
        {
            // Leaf strips cannot stay selected, so the selection is cleared before the validity
            // changes.
            if (inputValidity == InputValidity.VisitableLeaf && this.spilledButtonSelectionFunction.Selected)
            {
                this.spilledButtonSelectionFunction.Selected = false;
            }

            this.spilledButtonSelectionFunction.SetInputValidity(inputValidity);
        }

        /// <summary>
        /// Method to keep information about the current spilling layer up to date, using the PathLockLayerManager.
        /// </summary>
        /// <param name="layerPath">The new layer path.</param>
        private void UpdateSpillingLayer(string layerPath)
        {
            // The early return on an unchanged path stops resubscribing and rebuilding from
            // breaking callback loops.
            if (this.activeSpillingLayerPath == layerPath)
            {
                return;
            }

            if (this.spillingLayer != null)
            {
                // The handler is removed before disposal so the old layer no longer calls
                // SelectChanged.
                this.spillingLayer.OnLayerChanged -= this.SelectChanged;
                (this.spillingLayer as IDisposable)?.Dispose();
            }

            IAssignerLayer layer = Singleton<PathLockLayerManager>.Instance.GetPathLockedLayer(layerPath);

            if (layer != null)
            {
                this.spillingLayer = new SpillingLayer(layer);
                this.activeSpillingLayerPath = layerPath;

                this.spillingLayer.OnLayerChanged += this.SelectChanged;
            }
            else
            {
                // On an unknown layer both fields are cleared, so the next valid path always
                // rebuilds the layer.
                this.spillingLayer = null;
                this.activeSpillingLayerPath = null;
                log.TraceEvent(TraceEventType.Error, 0, "SpillManager - unknown layer {0}", layerPath);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Stores the channel view number of the ChannelView this strip belongs to.
        /// </summary>
        private int channelViewNumber;

        /// <summary>
        /// Stores the size of the bank this strip belongs to.
        /// </summary>
        private int uiBankSize;

        /// <summary>
        /// Boolean flags that this strip is spill.
        /// </summary>
        private bool spillingStrip;

        /// <summary>
        /// Name of the currently spilling layer - used to stop this code from getting caught in callback loops.
        /// </summary>
        private string activeSpillingLayerPath;

        /// <summary>
        /// Reference to the current spilling layer.
        /// </summary>
        private SpillingLayer spillingLayer;

        /// <summary>
        /// Position of the spilled layer this bank strip is spilling -1 of not spilling. Used to detect changes to the spill.
        /// </summary>
        private int lastSpillingLayerIndex;

        /// <summary>
        /// Reference to the spillInfoAssignerFunction.
        /// </summary>
        private SpillInfoAssignerFunction spillInfoAssignerFunction;

        /// <summary>
        /// Reference to the AssignerFunction providing button spill status to the UI.
        /// </summary>
        private SelectionFunction spilledButtonSelectionFunction;

        /// <summary>
        /// Reference to the AssignerControl receiving the MasterSelectedPath from SpillManager.
        /// </summary>
        private AutoEventAssignerControl selectedPathAssignerControl;

        /// <summary>
        /// Reference to the AssignerControl receiving the spill enable status from SpillManager.
        /// </summary>
        private AutoEventAssignerControl spillEnabledAssignerControl;

        /// <summary>
        /// The currently selected path - for ChannelView lists, this is more accurately the currently active ChannelView.
        /// </summary>
        private RegularAndRegularity selectedPath = RegularAndRegularity.Empty;

        /// <summary>
        /// Boolean flags whether the ChannelView this bank strip belongs to is the slave ChannelView in the currently spilling layer
        /// </summary>
        private bool thisSpillingChannelViewIsSlave;

        /// <summary>
        /// Stores the AssignerFunctions used to report selection status for the spilling ChannelView ScreenStrips.
        /// </summary>
        private readonly List<AssignerFunction> bankFunctions = new List<AssignerFunction>();

        /// <summary>
        /// Stores a reference to the BankGroup the ChannelView strips belongs to.
        /// </summary>
        private BankGroupAssigner bankGroupAssigner;
        #endregion
    }
}
