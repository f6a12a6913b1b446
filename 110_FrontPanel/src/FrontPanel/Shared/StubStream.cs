namespace FrontPanel.Shared
{
    using System.Diagnostics;
    using GraphicsAssigner;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Manages the strip highlights and the enable state of a strip spill on the panels.
    /// </summary>
    public class StubStream
    {
        /// <summary>
        /// Spill member index constant.
        /// </summary>
        public const int NoSpillMemberIndex = 1;

        /// <summary>
        /// Trace source for activity from this function.
        /// </summary>
        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("HighlightSpillCopyManager", true);

        /// <summary>
        /// Highlight identifier to disable all highlighting.
        /// </summary>
        private static readonly IntValueEventArgs HighlightDescriptionNone = new IntValueEventArgs(0);

        /// <summary>
        /// Highlight identifier for a single highlighted strip.
        /// </summary>
        private static readonly IntValueEventArgs HighlightSpillStripHighlight = new IntValueEventArgs(1);

        /// <summary>
        /// Highlight identifier for the first strip of a group in a selection spill.
        /// </summary>
        private static readonly IntValueEventArgs HighlightSpillFirstSelStrip = new IntValueEventArgs(2);
        
        /// <summary>
        /// Highlight identifier for a strip inside a group in a selection spill.
        /// </summary>
        private static readonly IntValueEventArgs HighlightSpillMiddleSelStrip = new IntValueEventArgs(3);

        /// <summary>
        /// Highlight identifier for the last strip of a group in a selection spill.
        /// </summary>
        private static readonly IntValueEventArgs HighlightSpillLastSelStrip = new IntValueEventArgs(4);

        /// <summary>
        /// The first strip index of the strip spill.
        /// </summary>
        private readonly int firstStrip;

        /// <summary>
        /// The number of strips in the spill.
        /// </summary>
        private readonly int stripCount;

        /// <summary>
        /// The ChannelStrip highlight functions for assignment up to clients.
        /// </summary>
        private readonly DockingPaneResolver[] stripHighlights;

        /// <summary>
        /// The last assigned UriIdentifier.
        /// </summary>
        private string lastUri;

        /// <summary>
        /// Local variable of updated UriIdentifier
        /// </summary>
        private string newUri;

        /// <summary>
        /// a bool flag indicathing if a long press has been released 
        /// </summary>
        private bool longPressReleased;

        /// <summary>
        /// a bool flag indicathing if it's a selection spill
        /// </summary>
        private bool spillSelection;

        /// <summary>
        /// The currently assigned Layer.
        /// </summary>
        private ActivatorAttribute assignedLayer;

        /// <summary>
        /// The index of the first strip for which there should be a highlight
        /// </summary>
        private int firstHighlightIndex;

        /// <summary>
        /// offset of the selected strip relative to firstHighlightIndex
        /// </summary>
        private int selectedStripOffset;

        /// <summary>
        /// Whether a valid strip is selected so that a spill can be enabled.
        /// </summary>
        private bool spillAllowed;

        /// <summary>
        /// Function holding value describing current strip spill info.
        /// </summary>
        private readonly EditorScope spillInfo;

        /// <summary>
        /// The detect master touched function.
        /// </summary>
        private readonly AutoEventAssignerControl detectStripTouched;

        /// <summary>
        /// The detect master selected function.
        /// </summary>
        private readonly AutoEventAssignerControl detectStripSelected;

        /// <summary>
        /// The control assigned to the spill enable function.
        /// </summary>
        private readonly AutoEventAssignerControl spillEnabledControl;

        /// <summary>
        /// The spill enable function.
        /// </summary>
        private readonly DockingPaneScope spillEnabled;

        /// <summary>
        /// Function that carries the selected strip of the spill.
        /// </summary>
        private readonly EmulatorResolver parentSyncObject;

        /// <summary>
        /// Cache of whether there is currently a strip spill active or not.
        /// </summary>
        private bool spillActive;

        /// <summary>
        /// Initializes a new instance of the <see cref="StubStream" /> class.
        /// </summary>
        /// <param name="firstStrip">The first strip.</param>
        /// <param name="stripCount">The strip count.</param>
        public StubStream(int firstStrip, int stripCount)
        {
            // Strip highlight functions are numbered from 1, so array slot i holds the function
            // whose Id.Regular is i + 1; the press handler relies on this to map back to a strip.
            this.firstStrip = firstStrip;
            this.stripCount = stripCount;
            this.stripHighlights = new DockingPaneResolver[this.stripCount];
            for (var i = 0; i < this.stripCount; i++)
            {
                this.stripHighlights[i] = new DockingPaneResolver(i + 1, this.firstStrip);
                // Every highlight function routes presses to one shared handler, which tells
                // strips apart only by the function's Id.Regular.
                this.stripHighlights[i].Pressed += this.OnStripHighlightPressed;
            }

            this.spillInfo = new EditorScope(this.firstStrip);
            this.spillEnabled = new DockingPaneScope("SpillEnabled", 0, AssignerRegularity.Manual, this.firstStrip, false, true, default(LedColourType));

            this.spillActive = false;
            this.parentSyncObject = new EmulatorResolver(this.firstStrip);
            // -1 marks "no bank shown yet" and "no strip selected"; both stay -1 until a bank
            // change or a strip touch sets them.
            this.firstHighlightIndex = -1;
            this.selectedStripOffset = -1;
            this.spillAllowed = false;

            var bankToScreen = new AutoEventAssignerControl("ChanStripHighlightManagerBankToScreenCtrl", AssignerRegularity.Manual, 0, this.firstStrip);
            bankToScreen.DisplayChanged += this.OnBankToScreenChanged;
            this.detectStripTouched = new AutoEventAssignerControl("ChanStripHighlightManagerTouchedCtrl", AssignerRegularity.Manual, 0, this.firstStrip);
            this.detectStripTouched.DisplayChanged += this.OnStripTouched;
            this.spillEnabledControl = new AutoEventAssignerControl("ChanStripHighlightManagerSpillEnabledCtrl", AssignerRegularity.Manual, 0, this.firstStrip);
            this.spillEnabledControl.DisplayChanged += this.OnSpillEnabledChanged;
            this.detectStripSelected = new AutoEventAssignerControl("ChanStripHighlightManagerSelectedCtrl", AssignerRegularity.Manual, 0, this.firstStrip);
            this.detectStripSelected.DisplayChanged += this.OnStripSelected;

            // The bank-to-screen and spill-enable controls are assigned at this instance's first
            // strip, while the touched and selected controls are assigned at position 0 because
            // they follow a single path shared by all strips.
            Assigner.TheAssigner.AssignByName(bankToScreen, "AssignBankToScreen", AssignerRegularity.Manual, 0, this.firstStrip, AssignerFunctionLocation.StrictMatch);
            Assigner.TheAssigner.AssignByName(this.detectStripTouched, "MasterTouchedPath", AssignerRegularity.Manual, 0, 0, AssignerFunctionLocation.StrictMatch);
            Assigner.TheAssigner.Assign(this.spillEnabledControl, this.spillEnabled);
            Assigner.TheAssigner.AssignByName(this.detectStripSelected, "MasterSelectedPath", AssignerRegularity.Manual, 0, 0, AssignerFunctionLocation.StrictMatch);
        }

        /// <summary>
        /// Called when a strip highlight function is pressed; touches the matching strip.
        /// </summary>
        /// <param name="function">The strip highlight function that was pressed.</param>
        private void OnStripHighlightPressed(DockingPaneResolver function)
        {
            // Converts the 1-based function number to a layer index: with firstHighlightIndex 16,
            // pressing function 3 touches strip 16 + 3 - 1 = 18.
            this.detectStripTouched.Send(new LayerPositionValueEventArgs(this.lastUri, this.firstHighlightIndex + function.Id.Regular - 1));
        }

        /// <summary>
        /// DisplayChanged event handler for the bank to screen control. Called when the bank to screen changes.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The new layer position.</param>
        private void OnBankToScreenChanged(object sender, ValueEventArgs e)
        {
            var newName = e as LayerPositionValueEventArgs;
            if (newName == null)
            {
                return;
            }

            // a new bank turns an active spill off
            if (this.spillActive)
            {
                // Clearing AddDevice switches the spill off before the layer or bank start
                // changes, so an active spill never carries over to strips it was not built on.
                this.spillEnabled.AddDevice = false;
            }

            this.NewLayer(newName.LayerName);
            // firstHighlightIndex is updated even when the layer lookup fails, so it always
            // follows the last bank the panels reported.
            this.firstHighlightIndex = newName.LayerIndex;

            // nothing to update without a known layer
            if (this.assignedLayer == null)
            {
                return;
            }

            // After a bank change no strip counts as selected until a new touch lands inside the
            // bank, so the enable LED is marked invalid and all highlights are cleared.
            this.spillAllowed = false;
            this.RecalculateLedState(InputValidity.Invalid);
            this.SendSpillInfo();
            this.SendHighlights();
        }

        /// <summary>
        /// DisplayChanged event handler for the spill enable control. Called when the spill enable state changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The new LED value.</param>
        private void OnSpillEnabledChanged(object sender, ValueEventArgs e)
        {
            var newBank = e as LedValueEventArgs;
            if (newBank == null)
            {
                return;
            }

            var positive = newBank.LedStatus == LedStatus.On;
            if (!positive)
            {
                // Turning the spill off re-sends the stored strip as both selected and touched,
                // but only when the last touch hit a spill member or the selected strip belongs to
                // the spill; this brings the panels back to the strip the spill was opened from.
                if (this.longPressReleased || this.spillSelection)
                {
                    if (this.assignedLayer != null && this.assignedLayer.DeployWindow != AssignerRegularity.Pristine)
                    {
                        this.detectStripSelected.Send(new RegularityRegularValueEventArgs(this.assignedLayer.DeployWindow, this.assignedLayer.ListDeployment));
                        this.detectStripTouched.Send(new LayerPositionValueEventArgs(this.lastUri, this.firstHighlightIndex + this.selectedStripOffset));
                    }
                }
            }

            this.UpdateSpillStatus(positive);
        }

        /// <summary>
        /// Called when master to select function changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The new master.</param>
        private void OnStripSelected(object sender, ValueEventArgs e)
        {
            var newMaster = e as RegularityRegularValueEventArgs;
            if (newMaster == null)
            {
                return;
            }

            // Spill membership is only checked while a spill is active; otherwise spillSelection
            // keeps its last value.
            if (this.spillActive)
            {
                var regAndReg = new RegularAndRegularity(newMaster.Regularity, newMaster.Regular);
                this.spillSelection = this.assignedLayer.RegisterQueue.ContainsValue(regAndReg);
            }
        }

        /// <summary>
        /// DisplayChanged event handler for the detect strip touched control. Called when a
        /// strip is touched.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The new value.</param>
        private void OnStripTouched(object sender, ValueEventArgs e)
        {
            var currentStrip = e as LayerPositionValueEventArgs;
            if (currentStrip == null || this.assignedLayer == null)
            {
                return;
            }

            // the touched strip is already a member of the active spill
            if (currentStrip.LayerName == this.lastUri && this.spillActive && this.assignedLayer.RegisterQueue.ContainsKey(currentStrip.LayerIndex))
            {
                this.longPressReleased = true;
                return;
            }

            this.longPressReleased = false;
            this.newUri = currentStrip.LayerName;
            // The touch is ignored if it comes from another layer or lies outside the bank. The
            // upper check rejects LayerIndex == firstHighlightIndex + stripCount, one past the last
            // strip; e.g. first 8 and count 8 accepts indices 8 to 15.
            if (this.newUri != this.lastUri || this.firstHighlightIndex > currentStrip.LayerIndex || currentStrip.LayerIndex >= this.firstHighlightIndex + this.stripCount)
            {
                return;
            }

            var newStrip = 0;
            var strip = currentStrip.LayerIndex;
            var isMatch = this.assignedLayer.DisconnectEditor(strip, out newStrip, out var strictMatchResult);
            // A strip can be selected only when DisconnectEditor finds it and returns a regularity
            // other than Pristine.
            if (!isMatch || strictMatchResult == AssignerRegularity.Pristine)
            {
                return;
            }

            // enable spill and assign strip title
            this.spillAllowed = true;
            // The offset is relative to the bank start, e.g. strip 21 with firstHighlightIndex 16
            // gives offset 5, which SendHighlights compares with its loop index.
            this.selectedStripOffset = strip - this.firstHighlightIndex;
            this.RecalculateLedState(InputValidity.Valid);
            this.SendSpillInfo();
            // clearCache forces a new SpillInfo to be sent even if the enable state has not
            // changed, because the selected strip may have moved.
            this.UpdateSpillStatus(this.spillEnabled.AddDevice, true);
            this.SendHighlights();
        }

        /// <summary>
        /// Called when the master state of the assigned layer changes.
        /// </summary>
        /// <param name="newFirstHighlightIndex">index of the starting strip of the spill</param>
        /// <param name="newSelectedStripIndex">Index of the new selected strip</param>
        private void DisplayListener(int newFirstHighlightIndex, int newSelectedStripIndex)
        {
            if (this.assignedLayer == null)
            {
                return;
            }

            // The selected strip is always taken again from the stored offset, not from
            // newSelectedStripIndex; that value only decides whether the change matters to this
            // bank, and -1 always passes the second test.
            var masterInBank = newFirstHighlightIndex <= this.firstHighlightIndex + this.stripCount
                               && (this.firstHighlightIndex <= newSelectedStripIndex || newSelectedStripIndex == -1);

            // if new master is within bank resend information regarding strip highlights and strip title
            if (masterInBank)
            {
                var strictMatchTypeToUse = this.selectedStripOffset;
                var isStrictMatch = this.assignedLayer.DisconnectEditor(
                    this.firstHighlightIndex + strictMatchTypeToUse,
                    out var strictMatchRegular,
                    out var strictMatchResult);

                // If the stored strip no longer resolves, the spill is turned off and the LED
                // marked invalid, so an open spill never stays pinned to a strip that has gone.
                this.spillAllowed = isStrictMatch && strictMatchResult != AssignerRegularity.Pristine;

                if (this.spillAllowed)
                {
                    this.RecalculateLedState(InputValidity.Valid);
                    this.UpdateSpillStatus(this.spillEnabled.AddDevice, true);
                }
                else
                {
                    if (this.spillEnabled.AddDevice)
                    {
                        this.spillEnabled.AddDevice = false;
                    }

                    this.RecalculateLedState(InputValidity.Invalid);
                }

                this.SendSpillInfo();
                this.SendHighlights();
            }
        }

        /// <summary>
        /// Sends the selected strip of the spill to the panels.
        /// </summary>
        private void SendSpillInfo()
        {
            if (this.assignedLayer == null)
            {
                return;
            }

            if (this.spillAllowed)
            {
                if (this.assignedLayer.DisconnectEditor(this.firstHighlightIndex + this.selectedStripOffset, out var selectedRegular, out var selectedRegularity) && selectedRegularity != AssignerRegularity.Pristine)
                {
                    var selectedStrip = new RegularityRegularValueEventArgs(selectedRegularity, selectedRegular);
                    // Skips the send when the same strip is already displayed, to avoid repeated
                    // updates on each recalculation.
                    if (!selectedStrip.Equals(this.parentSyncObject.LastDisplayedValue))
                    {
                        this.parentSyncObject.SendToDisplays(selectedStrip);
                    }
                }
            }
            else
            {
                this.parentSyncObject.SendToDisplays(RegularityRegularValueEventArgs.NotSet);
            }
        }

        /// <summary>
        /// Sends the highlight description to the panels.
        /// </summary>
        private void SendHighlights()
        {
            if (this.assignedLayer == null)
            {
                return;
            }

            if (this.spillAllowed && this.spillActive)
            {
                var spillStates = this.assignedLayer.RegisterQueue;
                var stateUsed = new bool[this.stripCount];
                if (spillStates != null)
                {
                    // a strip is used when it is a member of the spill or it is the selected strip
                    for (var stripIndexRelativeToSpillMembers = 0; stripIndexRelativeToSpillMembers < this.stripCount; stripIndexRelativeToSpillMembers++)
                    {
                        // Without a register queue every entry stays false, so no strip is
                        // highlighted, not even the selected one.
                        stateUsed[stripIndexRelativeToSpillMembers] = spillStates.ContainsKey(this.firstHighlightIndex + stripIndexRelativeToSpillMembers) || stripIndexRelativeToSpillMembers == this.selectedStripOffset;
                    }
                }

                // for each strip, draw highlight around spill group if strip is contained in register queue or
                // is the current selected strip
                for (var stripIndexRelativeToSpillMembers = 0; stripIndexRelativeToSpillMembers < this.stripCount; stripIndexRelativeToSpillMembers++)
                {
                    IntValueEventArgs desiredHighlight;
                    if (stateUsed[stripIndexRelativeToSpillMembers])
                    {
                        // Neighbours do not wrap around the ends of the bank: a strip at either
                        // edge has no neighbour on that side, so groups at the left and right
                        // edges keep separate ends.
                        var usedBefore = stripIndexRelativeToSpillMembers != 0 && stateUsed[stripIndexRelativeToSpillMembers - 1];
                        var usedAfter = stripIndexRelativeToSpillMembers != this.stripCount - 1 && stateUsed[stripIndexRelativeToSpillMembers + 1];
                        // Strip shapes: used on both sides gives middle, used only on the left
                        // gives last, used only on the right gives first, and used on neither side
                        // gives a single highlight.
                        if (usedBefore)
                        {
                            desiredHighlight = usedAfter ? HighlightSpillMiddleSelStrip : HighlightSpillLastSelStrip;
                        }
                        else
                        {
                            desiredHighlight = usedAfter ? HighlightSpillFirstSelStrip : HighlightSpillStripHighlight;
                        }
                    }
                    else
                    {
                        desiredHighlight = HighlightDescriptionNone;
                    }

                    this.stripHighlights[stripIndexRelativeToSpillMembers].SendToDisplays(desiredHighlight);
                }
            }
            else if (this.spillAllowed)
            {
                for (var stripIndexRelativeToSpillMembers = 0; stripIndexRelativeToSpillMembers < this.stripCount; stripIndexRelativeToSpillMembers++)
                {
                    DockingPaneResolver stripHighlight = this.stripHighlights[stripIndexRelativeToSpillMembers];
                    IntValueEventArgs desiredHighlight;

                    // if this index matches the selected index, draw just that highlight
                    if (stripIndexRelativeToSpillMembers == this.selectedStripOffset)
                    {
                        desiredHighlight = HighlightSpillStripHighlight;
                    }
                    else
                    {
                        desiredHighlight = HighlightDescriptionNone;
                    }

                    stripHighlight.SendToDisplays(desiredHighlight);
                }
            }
            else
            {
                // no strip is selected, so nothing is highlighted
                foreach (var functionsHighlight in this.stripHighlights)
                {
                    if (functionsHighlight == null)
                    {
                        continue;
                    }

                    functionsHighlight.SendToDisplays(HighlightDescriptionNone);
                }
            }
        }

        /// <summary>
        /// Updates the strip spill status of this instance.
        /// </summary>
        /// <param name="newState">True if the spill is now enabled.</param>
        /// <param name="clearCache">True to clear the current cache and send new description.</param>
        private void UpdateSpillStatus(bool newState, bool clearCache = false)
        {
            if (this.spillActive != newState || clearCache)
            {
                this.spillActive = newState;
                // Index -1 in the description means no spill; the same index goes to both the
                // layer and the panels, so they always agree.
                var bankMastersDescription = this.spillActive ? new LayerPositionValueEventArgs(this.lastUri, this.firstHighlightIndex + this.selectedStripOffset) : new LayerPositionValueEventArgs(this.lastUri, -1);

                if (this.assignedLayer != null)
                {
                    this.assignedLayer.DisableActivator(bankMastersDescription.LayerIndex);
                }

                this.spillInfo.SendToDisplays(bankMastersDescription);
            }
        }

        /// <summary>
        /// Recalculates the LED state of the spill enable function.
        /// </summary>
        /// <param name="inputValidity">Whether to treat the current input as valid or not.</param>
        private void RecalculateLedState(InputValidity inputValidity)
        {
            // An invalid input always forces the spill off before the LEDs are marked invalid.
            if (inputValidity == InputValidity.Invalid && this.spillEnabled.AddDevice)
            {
                this.spillEnabled.AddDevice = false;
            }

            this.spillEnabled.SetInputValidity(inputValidity, true);
            this.parentSyncObject.SetInputValidity(inputValidity, true);
        }

        /// <summary>
        /// Called when a new assigned layer assigned.
        /// </summary>
        /// <param name="newLayer">The new assigned layer.</param>
        private void NewLayer(string newLayer)
        {
            // Re-reporting the same layer keeps the current ActivatorAttribute and its handler
            // subscription.
            if (this.lastUri == newLayer)
            {
                return;
            }

            // Unhook assignment changed handler
            if (this.assignedLayer != null)
            {
                // The listener is removed first so an old layer can no longer call DisplayListener
                // after the switch.
                this.assignedLayer.handlerDisposed -= this.DisplayListener;
            }

            // Check if layer exists in db.
            var newAssignment = Singleton<DeviceServerLayout>.Instance.DeployStore(newLayer);
            if (newAssignment != null)
            {
                // assign new layer and hook assignment changed handler
                this.assignedLayer = new ActivatorAttribute(newAssignment);
                this.lastUri = newLayer;
                this.assignedLayer.handlerDisposed += this.DisplayListener;
            }
            else
            {
                // An unknown layer clears both fields, so every handler that checks assignedLayer
                // stops until a known layer is reported.
                this.assignedLayer = null;
                this.lastUri = null;
                TraceSource.TraceEvent(TraceEventType.Error, 0, "HighlightSpillCopyManager - unknown layer {0}", newLayer);
            }
        }
    }
}
