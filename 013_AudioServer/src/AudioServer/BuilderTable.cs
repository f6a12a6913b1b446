/*
 * Runs a compressor processing block that owns its control functions and writes their values into
 * a DSP object taken from a shared pool. HideBookmark allocates that DSP object and SelectPath
 * returns it to the pool. Each update method takes the same lock and does nothing while no DSP
 * object is held, so updates that arrive before allocation or after freeing are dropped. An update
 * reads its function's current value, converts it to DSP units, writes it and traces it; for
 * example, MemorySet.UpdateHardware calls AttachDirectory. The solo-feed members record which solo
 * bus to feed, answer whether a given bus is fed, and report the DSP output slot used as the solo
 * source.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class BuilderTable : SymbolFactory, MenuHelper, SymbolManager
    {
        /// <summary>
        /// Shared with this block's function classes, such as MemorySet, so their verbose traces go
        /// to the same source as the block's own.
        /// </summary>
        public static readonly SeverityTraceSource sessionHandle = new SeverityTraceSource("ListenMicCompBlock");

        /// <summary>
        /// The output index passed to GetOutputSlot in SortTextFile, which picks the DSP output
        /// reported as the solo source.
        /// </summary>
        private const int ScSoloOutputSlot = 1;

        /// <summary>
        /// Each function is created with this block as its host, so a change to its value can call
        /// back into the matching update method.
        /// </summary>
        public BuilderTable(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.Blue)
            : base(regularity, regular, autoSection, ledColour, true)
        {
            StoreFunction(m_boolFunction = new ProjectCollection("ListenMicCompEqIn", regular, regularity, 0, this));
            StoreFunction(m_amountFunction = new StoreDesigner("ListenMicCompAmount", regular, regularity, 0, this));
            StoreFunction(m_makeUpFunction = new ContextHelper("ListenMicCompMakeUp", regular, regularity, 0, this));
            StoreFunction(m_mixFunction = new MemorySet("ListenMicCompMix", regular, regularity, 0, this));
            StoreFunction(m_useExternalKeyFunction = new MenuItemStack("ListenMicCompUseExternalKey", regularity, regular, 0, this));

            ReduceToolbar("ListenMicCompIn", true, PaneStream.XmlFileInvoker.parentLock, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);

            AddResetFunction("ListenMicCompReset");
            // The solo-feed function is the only one stored with a yellow LED; the rest use the
            // colour given to the constructor, blue by default.
            StoreFunction(m_captureAudioFeedGroup = new AssemblyContext("ListenMicCompScSolo", regularity, regular, 0, this, null, null, null, false),
                          LedColourType.Yellow);

            // No reference to this switch is kept; it is built only for its effect of binding the
            // solo function's name to a separate momentary name.
            new LatchToMomentarySwitch("ListenMicCompScSolo", base.Regularity, base.Regular, 0, "ListenMicCompMomentaryScSolo", true, null, AssignerFunctionLocation.Inside);
        }

        /// <summary>
        /// The count is constant and does not change when the external key is switched on or off.
        /// </summary>
        public override int NumInputs
        {
            get { return 2; }
        }

        #region DynamicsDsp Dsp Processing Control

        /// <summary>
        /// Allocation happens under the same lock the update methods use, so an update never sees a
        /// half-set DSP reference.
        /// </summary>
        protected override void HideBookmark()
        {
            lock (lastCaptionAndparentLock)
            {
                this.ListenMicCompDsp = AddCommand.ListenMicComps.Allocate();
            }
        }

        /// <summary>
        /// Kept in an inherited field of a more general type; the "as" cast yields null if that
        /// field holds any other type, and every caller treats null as "no DSP allocated".
        /// </summary>
        private ListenMicCompProcess ListenMicCompDsp
        {
            get
            {
                return this.keywordsInitializedAndparentLock as ListenMicCompProcess;
            }
            set
            {
                this.keywordsInitializedAndparentLock = value;
            }
        }

        /// <summary>
        /// Frees only a held object and then clears the reference, so later updates are skipped and
        /// a second call does not free the same object twice.
        /// </summary>
        protected override void SelectPath()
        {
            lock (lastCaptionAndparentLock)
            {
                if (this.ListenMicCompDsp != null)
                {
                    AddCommand.ListenMicComps.Free(this.ListenMicCompDsp);
                }

                this.ListenMicCompDsp = null;
            }
        }

        public void NavigateReference()
        {
            lock (lastCaptionAndparentLock)
            {
                if (this.ListenMicCompDsp != null)
                {
                    bool eqIn = this.m_boolFunction.CurrentBoolValue.BoolValue;
                    this.ListenMicCompDsp.EqIn = eqIn;

                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                               "ListenMicCompProcessingBlock.UpdateEqIn() called for \"{0} {1}\". Written DSP value EqIn={2}", base.Regularity, base.Regular, eqIn);
                }
            }
        }

        public void GenerateProject()
        {
            lock (lastCaptionAndparentLock)
            {
                if (this.ListenMicCompDsp != null)
                {
                    double amount = this.m_amountFunction.CurrentRealValue.RealValue;
                    // The GUI gives a percentage and the DSP expects a fraction, so 75 becomes
                    // 0.75.
                    float amountToDsp = (float)(amount / 100);
                    this.ListenMicCompDsp.Amount = amountToDsp;

                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                               "ListenMicCompProcessingBlock.UpdateAmount() called for \"{0} {1}\". GUI value {2}, written DSP value amount={3}", 
                               base.Regularity, base.Regular, amount, amountToDsp);
                }
            }
        }

        public void FindDomain()
        {
            lock (lastCaptionAndparentLock)
            {
                if (this.ListenMicCompDsp != null)
                {
                    double makeUp = this.m_makeUpFunction.CurrentRealValue.RealValue;
                    // The GUI value is in decibels and ProcessingBlockUtils.DBToGain turns it into
                    // the linear gain written to the DSP.
                    float makeUpToDsp = (float)ProcessingBlockUtils.DBToGain(makeUp);
                    this.ListenMicCompDsp.MakeUp = makeUpToDsp;

                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "ListenMicCompProcessingBlock.UpdateMakeUp() called for \"{0} {1}\". GUI value {2}, written DSP value makeUp={3}",
                        base.Regularity, base.Regular, makeUp, makeUpToDsp);
                }
            }
        }

        public void AttachDirectory()
        {
            lock (lastCaptionAndparentLock)
            {
                if (this.ListenMicCompDsp != null)
                {
                    double mix = this.m_mixFunction.CurrentRealValue.RealValue;
                    // MemorySet limits mix to 0 to 100, so the DSP receives 0.0 to 1.0; a value of
                    // 50 is written as 0.5.
                    float mixToDsp = (float)(mix / 100);
                    this.ListenMicCompDsp.Mix = mixToDsp;

                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "ListenMicCompProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value mix={3}",
                        base.Regularity, base.Regular, mix, mixToDsp);
                 }
            }
        }

    #endregion DynamicsDsp Dsp Processing Control

        #region Dsp Connectivity control

        public void ExitVector()
        {
            lock (lastCaptionAndparentLock)
            {
                if (this.ListenMicCompDsp != null)
                {
                    // The flag goes to the DSP unchanged, with no conversion.
                    bool useExternalKey = this.m_useExternalKeyFunction.CurrentBoolValue.BoolValue;
                    this.ListenMicCompDsp.UseExternalKey = useExternalKey;
                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, 
                        "UpdateUseExternalKey({0}) called for \"{1} {2}\"", useExternalKey, base.Regularity, base.Regular);
                }
            }
        }

    #endregion Dsp Connectivity control

    #region ScSolo Updating and control

        /// <summary>
        /// Stores the bus that CloneControl later checks, then asks the solo-feed function to
        /// refresh its connection so the new bus takes effect.
        /// </summary>
        void MenuHelper.IncreaseTeltanex(SoloBusToFeed soloBusId)
        {
            this.m_captureSoloBusFeed = soloBusId;

            if (this.m_captureAudioFeedGroup != null)
            {
                this.m_captureAudioFeedGroup.OrderConnection();
            }
        }

        /// <summary>
        /// Reads the bus stored by IncreaseTeltanex without taking the lock.
        /// </summary>
        bool SymbolManager.CloneControl(AssignerRegularity regularity, int regular)
        {
            return SoloFeedHelpers.FeedsSoloBus(this.m_captureSoloBusFeed, regularity, regular);
        }

        /// <summary>
        /// Returns null while no DSP object is allocated, or otherwise the slot that DSP output
        /// ScSoloOutputSlot maps to.
        /// </summary>
        int? SymbolManager.SortTextFile()
        {
            int? scSoloSourceSlot = null;

            lock (lastCaptionAndparentLock)
            {
                if (this.ListenMicCompDsp != null)
                {
                    // The cast to ProcessBlock is what gives access to GetOutputSlot.
                    scSoloSourceSlot = ((ProcessBlock)this.ListenMicCompDsp).GetOutputSlot(ScSoloOutputSlot);
                }
            }

            return scSoloSourceSlot;
        }

        /// <summary>
        /// Refreshes the solo-feed connection without changing the stored bus.
        /// </summary>
        void SymbolManager.RemoveToolbox()
        {
            if (this.m_captureAudioFeedGroup != null)
            {
                this.m_captureAudioFeedGroup.OrderConnection();
            }
        }

        /// <summary>
        /// This block supplies no panner gains.
        /// </summary>
        IPannerGains SymbolManager.Rebuild()
        {
            return null;
        }

        FormatComponent SymbolManager.SaveDrive
        {
            get { return null; }
        }

    #endregion ScSolo Updating and control

        /// <summary>
        /// Written by IncreaseTeltanex and read by CloneControl, in both cases without the lock.
        /// </summary>
        private SoloBusToFeed m_captureSoloBusFeed;
        private readonly AssemblyContext m_captureAudioFeedGroup;
        private readonly ProjectCollection m_boolFunction;
        private readonly StoreDesigner m_amountFunction;
        private readonly ContextHelper m_makeUpFunction;
        private readonly MemorySet m_mixFunction;
        private readonly MenuItemStack m_useExternalKeyFunction;

    }
}
