/*
 * Controls a plate reverb DSP block. The constructor creates eight parameter functions, registers
 * them, adds input and reset controls, and subscribes to sample-rate changes. UncheckXmlFile
 * allocates a DSP process and ChangeConnection releases it; in between, the handle lives in
 * wrapperEnabled. Each parameter function calls back into one of the public update methods. That
 * method takes the previousSession lock, reads the function's current value, scales it into DSP
 * units and writes it, and does nothing when no process is allocated. Only the colour coefficient
 * depends on sample rate, so a rate change recomputes only that value.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Xml.XPath;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.BlockCommon.Surrounds;
using PRIRORA.AudioServer.Common.DSP;
using PRIRORA.AudioServer.Common.ParameterBlockLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.MixerLib;
using PRIRORA.MixerLib.MainView;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.PriroraRugOsc;
using PRIRORA.Utils;
using QC = PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer;


namespace AudioServer

{
    class GroupToken : ControlInfo
    {
        /// <summary>
        /// Every function is built with position 0 and this block as owner, so when its value
        /// changes it can call back into the matching update method here. The functions are
        /// registered through StoreFunction before the input and reset controls are added.
        /// </summary>
        public GroupToken(AssignerRegularity regularity, int index, AutoSection autoSection, LedColourType ledColour = LedColourType.White)
            : base(regularity, index, autoSection, ledColour, false, false)
        {
            // Assigning inside the cast keeps a typed field for the update methods, while the base
            // only receives a GenericFunction. The eight function fields are set only here.
            this.StoreFunction((GenericFunction)(this.mixFunction = new MemoryLoader("ReverbPlateMix",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.erVerbMixFunction = new GroupScope("ReverbPlateERVerbMix",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.verbSizeFunction = new ContextContext("ReverbPlateVerbSize",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.verbDecayFunction = new DialogCollection("ReverbPlateVerbDecay",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.verbDiffusionFunction = new WindowProvider("ReverbPlateVerbDiffusion",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.verbDampingLowFunction = new TreeNodeStack("ReverbPlateVerbDampingLow",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.verbDampingHighFunction = new ActionDesigner("ReverbPlateVerbDampingHigh",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.verbColourFunction = new FormSet("ReverbPlateVerbColour",  index, regularity, 0, this)));

            // Input controls
            OrderDialog("ReverbPlateIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);

            // Reset function
            AddResetFunction("ReverbPlateReset");

            // Hook the sample rate changed event
            QC.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.OnSampleRateChanged;
        }

		/// <summary>
		/// Static, so one trace source is shared by every instance and by the function classes,
		/// which log through GroupToken.rootFont.
		/// </summary>
		public static readonly SeverityTraceSource rootFont = new SeverityTraceSource("ReverbPlateBlock");
		private ReverbPlateProcess ReverbPlateDsp
        {
            // The as cast gives null when wrapperEnabled holds no plate process or holds another
            // type. Every update method treats null as nothing allocated and returns without
            // writing.
            get { return this.wrapperEnabled as ReverbPlateProcess; }
            set { this.wrapperEnabled = value; }
        }

		private void SyncCallback()
        {
		}

		/// <summary>
		/// Allocates under the same lock the update methods take, so no update sees the handle
		/// while it is being set. This method writes no parameter values itself.
		/// </summary>
		protected override void UncheckXmlFile()
        {
            lock (this.previousSession)
            {
                // Request DSP process
                this.ReverbPlateDsp = DspEngine.AddCommand.ReverbsPlate.Allocate();
            }
        }

        /// <summary>
        /// Frees the process only when one is held, but always clears the handle. Later callbacks
        /// then fall through their null checks, and a second call finds null and frees nothing.
        /// </summary>
        protected override void ChangeConnection()
        {
            // Release DSP blocks
            lock (this.previousSession)
            {
                if (this.ReverbPlateDsp != null)
                {
                    DspEngine.AddCommand.ReverbsPlate.Free(this.ReverbPlateDsp);
                }
                this.ReverbPlateDsp = null;
            }
        }

        #region IGroupFunction Members

        /// <summary>
        /// The fixed two outputs and two inputs do not depend on whether a DSP process is
        /// allocated.
        /// </summary>
        public override int NumOutputs
        {
            get { return 2; }
        }

        public override int NumInputs
        {
            get { return 2; }
        }


        #endregion

        /// <summary>
        /// The colour coefficient is the only value here that uses the sample rate, so it is the
        /// only one recomputed when the rate changes.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            this.ListToolbar();
        }

        protected double GetSampleRate()
        {
            // The rate is read fresh on every call rather than cached, so the coefficient always
            // matches the rate current at the time of the update.
            return QC.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        // Public interface functions called by contained Functions to perform callback
		public void ExitStub()
		{
			// All update methods lock previousSession, the same lock used by allocate and release.
			// A parameter write therefore never overlaps ChangeConnection freeing the handle.
			lock (this.previousSession)
			{
				if (this.ReverbPlateDsp != null)
				{
					double guiValue = this.mixFunction.CurrentRealValue.RealValue;
					// Mix value 0 to 100%
					float mix = (float) (guiValue / 100);
					// The GUI percent is divided by 100, so 50 becomes 0.5 and 100 becomes 1.0.
					this.ReverbPlateDsp.Mix = mix;
					GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0,
					                                       "ReverbPlateProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value mix={3}",
					                                       this.Regularity, this.Regular, guiValue, mix);
				}
			}
		}

		public void JoinStub()
		{
			lock (this.previousSession)
			{
				if (this.ReverbPlateDsp != null)
				{
					double guiValue = this.erVerbMixFunction.CurrentRealValue.RealValue;
					// ER Verb Mix 0 to 100%
					float erMix = (float) (guiValue / 100);
					// Uses the same percent-to-fraction scaling as the mix: a GUI value of 25
					// becomes 0.25.
					this.ReverbPlateDsp.ErVerbMix = erMix;
					GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0,
					                                       "ReverbPlateProcessingBlock.UpdateERVerbMix() called for \"{0} {1}\". GUI value {2}, written DSP values erMix={3}",
					                                       this.Regularity, this.Regular, guiValue, erMix);
				}
			}
		}

		public void RebuildQueue()
		{
			lock (this.previousSession)
			{
				if (this.ReverbPlateDsp != null)
				{
					double guiValue = this.verbSizeFunction.CurrentRealValue.RealValue;
					// Verb Size 20% to 100%
					float sizeMul = (float) (guiValue / 100 * 0.8 + 0.2);
					// Maps 0..100 onto 0.2..1.0, so the size multiplier never reaches zero. For
					// example, 0 gives 0.2, 50 gives 0.6 and 100 gives 1.0.
					this.ReverbPlateDsp.SizeMul = sizeMul;
					GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0,
					                                       "ReverbPlateProcessingBlock.UpdateVerbSize() called for \"{0} {1}\". GUI value {2}, written DSP values sizeMul={3}",
					                                       this.Regularity, this.Regular, guiValue, sizeMul);
				}
			}
		}

		public void CloseGroup()
        {
            lock (this.previousSession)
            {
                if (this.ReverbPlateDsp != null)
                {
                    // Decay is passed through unscaled. The owning function limits it to
                    // 100..30000 with a default of 1732, which reaches the DSP as 1732.0f.
                    double guiValue = this.verbDecayFunction.CurrentRealValue.RealValue;
                    // Verb Decay 100 to 30000 msec
                    this.ReverbPlateDsp.Decay = (float) guiValue;
                    GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                                           "ReverbPlateProcessingBlock.UpdateVerbDecay() called for \"{0} {1}\". GUI value {2}, written DSP value decay={3}",
                                                           this.Regularity, this.Regular, guiValue, guiValue);
                }
            }
        }

        public void ToggleView()
        {
            lock (this.previousSession)
            {
                if (this.ReverbPlateDsp != null)
                {
                    double guiValue = this.verbDiffusionFunction.CurrentRealValue.RealValue;
                    // Verb Diffusion 0 to 100 %
                    float diffusion = (float) (guiValue / 100);
                    // The owning function's default of 80 becomes a diffusion of 0.8.
                    this.ReverbPlateDsp.Diffusion = diffusion;
                    GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                                           "ReverbPlateProcessingBlock.UpdateVerbDiffusion() called for \"{0} {1}\". GUI value {2}, written DSP value diffusion={3}",
                                                           this.Regularity, this.Regular, guiValue, diffusion);
                }
            }
        }

        public void ClearCondition()
        {
            lock (this.previousSession)
            {
                if (this.ReverbPlateDsp != null)
                {
                    double guiValue = this.verbDampingLowFunction.CurrentRealValue.RealValue;
                    // Verb Damping Low 0 to 100 %
                    float lowDamp = (float) (guiValue / 100);
                    // Same percent scaling as diffusion, so a GUI value of 0 writes 0 and 100
                    // writes 1.0.
                    this.ReverbPlateDsp.LowDamp = lowDamp;
                    GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                                           "ReverbPlateProcessingBlock.UpdateVerbDampingLow() called for \"{0} {1}\". GUI value {2}, written DSP value lowDamp={3}",
                                                           this.Regularity, this.Regular, guiValue, lowDamp);
                }
            }
        }

        public void BatchBuildVector()
        {
            lock (this.previousSession)
            {
                if (this.ReverbPlateDsp != null)
                {
                    double guiValue = this.verbDampingHighFunction.CurrentRealValue.RealValue;
                    // Verb Damping High 0 to 100 %
                    float highDamp = (float) (guiValue / 100);
                    // The owning function's default of 65 becomes 0.65.
                    this.ReverbPlateDsp.HighDamp = highDamp;
                    GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                                           "ReverbPlateProcessingBlock.UpdateVerbDampingHigh() called for \"{0} {1}\". GUI value {2}, written DSP value highDamp={3}",
                                                           this.Regularity, this.Regular, guiValue, highDamp);
                }
            }
        }

        public void ListToolbar()
        {
            lock (this.previousSession)
            {
                if (this.ReverbPlateDsp != null)
                {
                    // The rate is read inside the lock on each call because the coefficient below
                    // is only valid for the rate it was computed with.
                    double sampleRate = GetSampleRate();
                    double guiValue = this.verbColourFunction.CurrentRealValue.RealValue;
                    // Verb Colour 0 to 100 %
                    float coeffLowPass = (float) (1.0 - Math.Exp(-2 * Math.PI * (guiValue / 100 * 11500 + 500) / sampleRate));
                    this.ReverbPlateDsp.CoeffLP = coeffLowPass;
                    GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                                           "ReverbPlateProcessingBlock.UpdateVerbColour() called for \"{0} {1}\". GUI value {2}, written DSP value coeffLP={3}",
                                                           this.Regularity, this.Regular, guiValue, coeffLowPass);
                }
            }
        }
        /// <summary>
        /// Typed references to the functions registered in the constructor. The update methods read
        /// their current values from these.
        /// </summary>
        private readonly MemoryLoader mixFunction;
        private readonly GroupScope erVerbMixFunction;
        private readonly ContextContext verbSizeFunction;
        private readonly DialogCollection verbDecayFunction;
        private readonly WindowProvider verbDiffusionFunction;
        private readonly TreeNodeStack verbDampingLowFunction;
        private readonly ActionDesigner verbDampingHighFunction;
        private readonly FormSet verbColourFunction;
    }
}
