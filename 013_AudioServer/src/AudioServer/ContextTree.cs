/*
 * Adds optional tone and cue buttons to the trim block and picks the DSP input that feeds it: Tone
 * when tone is on, otherwise Cue when cue is active, otherwise MainA. Cue state is held in
 * cueActive and pushed from a master to its slaves through BatchBuildBookmark, which also runs
 * when the master groups change and drives the flashing cue LED. Listeners hear of input changes
 * through reasonToken, which carries the chosen input, and then through namesCache. Every generic
 * function must exist before AddGroupAwareFunction runs, and blocks that are not masters re-route
 * the tone input on format changes once format info is ready.
 */
using XmlFileHelper = AudioServer.InputProcessingBlock;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using static PRIRORA.AudioServer.Common.AudioUtils.Panner;



namespace AudioServer
{
    /// <summary>
    /// Boss Panel Control Block
    /// </summary>
    internal class ContextTree : IconSettings, FileEditor, ClientSite, SymbolCollection, OptionsProvider
    {
        private readonly ActionScope toneFunction;
        private readonly ProcessFactory cueFunction;

        #region Constructor

        public ContextTree(
            AssignerRegularity regularity,
            int index,
            AutoSection autoSection,
            bool hasPreTrimSolo,
            bool hasInputPolarity = true,
            bool hasTone = false,
            bool hasCue = false,
            bool useTrimAliases = false,
            LedColourType ledColour = LedColourType.Yellow)
            : base(regularity, index, autoSection,
                hasPreTrimSolo, hasInputPolarity, useTrimAliases, ledColour)
        {
            // ==========================
            // Individual Bus ToneButton
            // ==========================

            if (hasTone)
            {
                // toneFunction is set only when hasTone is true, so every reader of it checks for
                // null first.
                StoreFunction(toneFunction = new ActionScope("InputTone", regularity, index,
                    0, this,
                    toneLegends));
            }

            // =========================================
            // Boss Cue Button
            // =========================================

            if (hasCue)
            {
                // The cue button is created only when hasCue is true, and its LED colour comes
                // from ProcessFactory.UpdateAspect, which is green.
                StoreFunction(cueFunction = new ProcessFactory("Cue", regularity, index,
                    0, this,
                    cueLegends),
                    ProcessFactory.UpdateAspect);
            }


            // this must be done AFTER all the generic functions have been created
            AddGroupAwareFunction();

            // This lets a slave take its master's cue state whenever the grouping changes.
            GroupingAwareFunction.MasterGroupsChangedEvent += OnMasterGroupsChanged;

            // Master blocks skip this, so they never hook format changes; other blocks wait until
            // format info is ready.
            if (!AssignerRegularityHelper.IsMasterRegularity(regularity))
                CallWhenFormatComponentInfoReady(OnFormatComponentInfoReady);
        }




        private static readonly string[] toneLegends = { "I Tn", "Input Tone" };
        private static readonly string[] cueLegends = { "Cue" };

        ActionScope SymbolCollection.SplitMenuItem
        {
            get { return toneFunction; }
        }

        #endregion


        #region Private Properties

        /// <summary>
        /// Current state of the Bus Tone Button.
        /// </summary>
        private bool IsToneOn
        {
            get
            {
                // Gives false when the block has no tone button.
                return toneFunction?.CurrentBoolValue.BoolValue ?? false;
            }
        }

        /// <summary>
        /// Whether or not Cue is active
        /// </summary>
        private bool IsCueOn
        {
            get
            {
                // Cue counts as on if either the group-driven flag or the block's own cue button
                // is set; with no button, only the flag counts.
                return cueActive || (cueFunction != null && cueFunction.CurrentBoolValue.BoolValue);
            }
        }

        /// <summary>
        /// Simple enumerable of all slave Bus Trim controls
        /// </summary>
        private IEnumerable<ContextTree> SlaveBlocks
        {
            get
            {
                // OfType keeps only slaves of this type, so other block types in the group get no
                // cue propagation.
                return GroupingAwareFunction.GetSlaveBlocks().OfType<ContextTree>();
            }
        }


        /// <summary>
        /// Related Boss processing block
        /// </summary>
        protected LineCollection ExitEmulator
        {
            get
            {
                // Gives null when no LineCollection is attached, for example before DisposeMenu or
                // after SaveFunction, and most methods here then do nothing.
                return messageList as LineCollection;
            }
        }

        #endregion

        #region Protected Methods

        protected void CheckProject()
        {
            namesCache?.Invoke();
        }
        #endregion

        /// <summary>
        /// Inputs on Bus Trim  
        /// </summary>
        public override int NumInputs
        {
            // Gives 5, in place of the single input declared by the base trim block.
            get { return 5; }
        }


        /// <summary>
        /// Both accessors are empty, so added handlers are dropped and the event never reaches
        /// anyone.
        /// </summary>
        event XmlFileHelper.MenuItemTable ClientSite.lockInstanceAndreasonCount
        {
            add { }
            remove { }
        }



        public event Action namesCache;
        public XmlFileHelper.Input DisableConnection => XmlFileHelper.Input.MainA;

        public event XmlFileHelper.MethodEditor reasonToken;
        private void RaiseInputChanged()
        {
            reasonToken?.Invoke(ClearActivity);
        }
        /// <summary>
        /// Tone has the highest priority, then cue, then main: with tone on and cue active the
        /// result is Tone, and with both off it is MainA.
        /// </summary>
        public XmlFileHelper.Input ClearActivity
        {
            get
            {
                if (IsToneOn)
                    return XmlFileHelper.Input.Tone;
                if (IsCueOn)
                    return XmlFileHelper.Input.Cue;
                return XmlFileHelper.Input.MainA;
            }
        }
        /// <summary>
        /// Virtual so a derived block can choose another input; here it just passes ClearActivity
        /// through.
        /// </summary>
        public virtual XmlFileHelper.Input AddPackage
        {
            get
            {
                return ClearActivity;
            }
        }
        public int DeleteDomain
        {
            // OpenMenuItem returns this number, so the base class uses it for route queries and
            // for the output match that cancels pre-trim solo.
            get { return XmlFileHelper.GetDspInputNumber(AddPackage); }
        }

        /// <summary>
        /// Only blocks with a tone button subscribe, because format changes here affect only tone
        /// routing; a null FormatComponentInfo at this point fails the assertion.
        /// </summary>
        private void OnFormatComponentInfoReady()
        {
            if (FormatComponentInfo != null)
            {
                if (toneFunction != null)
                    FormatComponentInfo.FormatComponentChangedEvent += OnFormatComponentChanged;
            }
            else
                PriroraAssert.Assert(false);
        }

        private void OnFormatComponentChanged()
        {
            if (toneFunction != null)
            {
                UpdateToneRoute();
            }
        }




        /// <summary>
        /// The cancelList lock keeps allocation from overlapping with release and with route
        /// queries in the base class.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                BuildAssistant = LineCollection.PublishActivity(this);
            }
        }

        /// <summary>
        /// Release happens only when a LineCollection is held; otherwise the current processing
        /// block is left as it is.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (ExitEmulator != null)
                {
                    LineCollection.InsertMethod(ExitEmulator);

                    BuildAssistant = null;
                }
            }
        }











        protected override int OpenMenuItem()
        {
            return DeleteDomain;
        }

        void ClientSite.PrintPane(int index)
        {
            this.ExtractBuilder(index);
        }
        /// <summary>
        /// The tone function works out a source route from the current format component, and that
        /// route is then connected to the DSP input for Tone.
        /// </summary>
        private void UpdateToneRoute()
        {
            if (toneFunction != null)
            {
                int route = toneFunction.RemoveLine(FormatComponent);
                ToggleConnection(route, XmlFileHelper.GetDspInputNumber(XmlFileHelper.Input.Tone));
            }
        }

        /// <summary>
        /// Re-applies tone routing and cancels pre-trim solo only while tone is on; without a
        /// LineCollection nothing happens.
        /// </summary>
        void SymbolCollection.DeleteReference()
        {
            if (ExitEmulator != null)
            {
                UpdateToneRoute();

                if (IsToneOn)
                {
                    // stop pre-trim solo
                    captionEnabled.PublishConnection(false);
                }
            }
        }

        /// <summary>
        /// Cancels pre-trim solo first, then reports the current input and raises namesCache, in
        /// that order.
        /// </summary>
        void SymbolCollection.ResolveSelection()
        {
            if (ExitEmulator != null)
            {
                // stop pre-trim solo
                captionEnabled.PublishConnection(false);
                reasonToken?.Invoke(ClearActivity);
                namesCache?.Invoke();
            }
        }

        public void CopyToolbox()
        {
            RefreshInput();
        }

        /// <summary>
        /// The check for a changed value ends the recursion through slaves and stops repeat
        /// notifications; setting true on a master sets each slave, each slave sets its own slaves,
        /// and a second call with true does nothing.
        /// </summary>
        public void BatchBuildBookmark(bool active)
        {
            // only do anything when it's different
            if (active != cueActive)
            {
                cueActive = active;

                foreach (ContextTree bossBusTrimControlBlock in SlaveBlocks)
                    bossBusTrimControlBlock.BatchBuildBookmark(active);

                if (ExitEmulator != null)
                {
                    reasonToken?.Invoke(ClearActivity);
                    CheckProject();
                }

                // flash the cue LED while cue is active
                if (cueFunction != null)
                    cueFunction.TestServer(cueActive);
            }
        }
        private bool cueActive;
        private void OnMasterGroupsChanged(object sender, EventArgs e)
        {
            // Only the first master is used; with no master of this type, cue is forced off.
            ContextTree masterBlock = GroupingAwareFunction.GetMasterBlocks().FirstOrDefault() as ContextTree;

            if (masterBlock != null)
                BatchBuildBookmark(masterBlock.cueActive);
            else
            {
                BatchBuildBookmark(false);
            }
        }

        void OptionsProvider.AllocateOptions(bool active)
        {
            BatchBuildBookmark(active);
        }

        /// <summary>
        /// Sends the input notification and then namesCache, but only while a LineCollection is
        /// attached.
        /// </summary>
        private void RefreshInput()
        {
            if (ExitEmulator != null)
            {
                RaiseInputChanged();
                CheckProject();
            }
        }
    }
}
