/*
 * Controls a reverb DSP block through eight parameter functions: room size, damp, dry/wet, input
 * and output gain, high-pass and low-pass frequency, and pre-delay. A DSP process is allocated in
 * UncheckXmlFile and released in ChangeConnection. Each function calls back into an update method,
 * which, under the previousSession lock and only while a process exists, converts the current
 * value into DSP units and writes it. The filter frequencies and the pre-delay depend on sample
 * rate, so those three are recomputed when the rate changes. A format index is also stored and
 * forwarded to the process when one exists.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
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
    class TreeNodeConverter : PackageDesigner
    {
        /// <summary>
        /// Every function is built with position 0 and this block as owner, which lets it call back
        /// into this block's update methods when its value changes. After the functions are
        /// registered, the input and reset controls are added and the sample-rate handler is
        /// hooked.
        /// </summary>
        public TreeNodeConverter(AssignerRegularity regularity, int index, AutoSection autoSection, LedColourType ledColour = LedColourType.White)
            : base(regularity, index, autoSection, ledColour, false)
        {
            this.StoreFunction((GenericFunction)(this.roomSizeFunction = new CommandManager("ReverbRoomSize",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.dampFunction = new ViewInvoker("ReverbDamp",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.dryWetFunction = new SolutionHelper("ReverbDryWet",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.inputGainFunction = new ReferenceSite("ReverbInputGain",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.outputGainFunction = new DirectoryType("ReverbOutputGain",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.hpfFreqFunction = new CommandStream("ReverbHPFFreq",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.lpfFreqFunction = new LineList("ReverbLPFFreq",  index, regularity, 0, this)));
            this.StoreFunction((GenericFunction)(this.preDelayFunction = new MenuItemLoader("ReverbPreDelay",  index, regularity, 0, this)));

            // Input controls
            OrderDialog("ReverbIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);

            // Reset function
            AddResetFunction("ReverbReset");

            // Hook the sample rate changed event
            QC.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.OnSampleRateChanged;
        }

        /// <summary>
        /// Recomputes exactly the three values derived from sample rate: the low-pass and high-pass
        /// frequencies in radians, and the pre-delay in samples. Each call takes the lock and does
        /// nothing if no process is allocated.
        /// </summary>
        void OnSampleRateChanged(object sender, EventArgs e)
        {
            this.SelectIcon();
            this.InsertTemplate();
            this.EditView();
        }

		/// <summary>
		/// Static, so every instance logs to the same trace source.
		/// </summary>
		public static readonly SeverityTraceSource rootFont = new SeverityTraceSource("ReverbBlock"); 

		
		private ReverbProcess ReverbDsp
        {
            // The as cast gives null when no reverb process is held or when wrapperEnabled holds
            // another type. The update methods then skip writing.
            get { return this.wrapperEnabled as ReverbProcess; }
            set { this.wrapperEnabled = value; }
        }

		private void SyncCallback()
        {
		}

		protected override void UncheckXmlFile()
        {
            // Allocation shares the lock with the update methods, so no update sees the handle
            // while it is being assigned.
            lock (this.previousSession)
            {
                // Request DSP process
                this.ReverbDsp = DspEngine.AddCommand.Reverbs.Allocate();
            }
        }

        /// <summary>
        /// The process is freed only when present, but the handle is always cleared. A repeated
        /// call finds null, and later updates write nothing.
        /// </summary>
        protected override void ChangeConnection()
        {
            // Release DSP blocks
            lock (this.previousSession)
            {
                if (this.ReverbDsp != null)
                {
                    DspEngine.AddCommand.Reverbs.Free(this.ReverbDsp);
                }
                this.ReverbDsp = null;
            }
        }

		public void BuildPane()
		{
			lock (this.previousSession)
			{
				if (this.ReverbDsp != null)
				{
					// Damp is written raw, not scaled like dry/wet. The owning function's default
					// of 50 reaches the DSP as 50.
					double value = this.dampFunction.CurrentRealValue.RealValue;                 
					this.ReverbDsp.DampLevel =  value;
					TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateDamp() called for \"{0} {1}\". Written value {2}",
						this.Regularity, this.Regular, value);
				}
			}
		}

		public void ExitDomain()
		{
			lock (this.previousSession)
			{
				if (this.ReverbDsp != null)
				{
					double value = this.dryWetFunction.CurrentRealValue.RealValue;
					// Converts a percent to a fraction: 50 becomes 0.5.
					value *= .01;
					this.ReverbDsp.DryWet = value;
					TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateDryWet() called for \"{0} {1}\". Written value {2}",
						this.Regularity, this.Regular, value);
				}
			}
		}

		public void CleanCommand()
		{
			lock (this.previousSession)
			{
				if (this.ReverbDsp != null)
				{
					double value = this.roomSizeFunction.CurrentRealValue.RealValue;
					this.ReverbDsp.RoomSize = value;
					TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateRoomSize() called for \"{0} {1}\". Written value {2}",
						this.Regularity, this.Regular, value);

				}
			}
		}

		public void OrderProject()
		{
			lock (this.previousSession)
			{
				if (this.ReverbDsp != null)
				{
					// The dB value from the function is converted to a linear gain by
					// ProcessingBlockUtils.DBToGain before it is written.
					double value = ProcessingBlockUtils.DBToGain(this.inputGainFunction.CurrentRealValue.RealValue);
					this.ReverbDsp.InputGain = value;
					TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateInputGain() called for \"{0} {1}\". Written value {2}",
						this.Regularity, this.Regular, value);
				}
			}
		}

		public void CloseDockingPane()
		{
			lock (this.previousSession)
			{
				if (this.ReverbDsp != null)
				{
					// The owning function limits output gain to -20..20 dB with a default of 0.
					// That value is converted from dB to linear gain by DBToGain.
					double value = ProcessingBlockUtils.DBToGain(this.outputGainFunction.CurrentRealValue.RealValue);
					this.ReverbDsp.OutputGain = value;
					TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateOutputGain() called for \"{0} {1}\". Written value {2}",
						this.Regularity, this.Regular, value);
				}
			}
		}

		public void InsertTemplate()
		{
			lock (this.previousSession)
			{
				if (this.ReverbDsp != null)
				{
					double filterFreq = this.hpfFreqFunction.CurrentRealValue.RealValue;
					// w0 = 2π·f/fs in radians per sample. For example, 100 Hz at 48000 gives about
					// 0.01309. Because of this division, the value is recomputed on every
					// sample-rate change.
					double filterFreqInRadians = 2 * Math.PI * filterFreq / this.GetSampleRate();
					this.ReverbDsp.HPFFreqW0 = filterFreqInRadians;
					TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateHPFFreq() called for \"{0} {1}\". GUI value {2}, written DSP value {3}",
						this.Regularity, this.Regular, filterFreq, filterFreqInRadians);
				}
			}
		}
		
		public void SelectIcon()
		{
			lock (this.previousSession)
			{
				if (this.ReverbDsp != null)
				{
					double filterFreq = this.lpfFreqFunction.CurrentRealValue.RealValue;
					// Uses the same radians conversion as the high-pass filter: 5000 Hz at 48000
					// gives about 0.6545.
					double filterFreqInRadians = 2 * Math.PI * filterFreq / this.GetSampleRate();
					this.ReverbDsp.LPFFreqW0 = filterFreqInRadians;
					TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateLPFFreq() called for \"{0} {1}\". GUI value {2}, written DSP value {3}",
						this.Regularity, this.Regular, filterFreq, filterFreqInRadians);
				}
			}
		}

        protected double GetSampleRate()
        {
            return QC.TheSettingsViewer.CurrentSampleRate.GetRate();
        }


		public void EditView()
		{
			lock (this.previousSession)
			{
				if (this.ReverbDsp != null)
				{
					// Milliseconds are converted to samples and truncated by the int cast. For
					// example, 20 ms at 48000 gives 960, and 10.01 ms at 44100 gives 441.44, which
					// becomes 441.
					int sampPreDelayInt = (int) (this.preDelayFunction.CurrentRealValue.RealValue / 1000 * this.GetSampleRate());
					this.ReverbDsp.PreDelay = sampPreDelayInt;
					TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
						"UpdatePreDelay() called for \"{0} {1}\". Written value {2}",
						this.Regularity, this.Regular, sampPreDelayInt);
				}
			}
		}

		public override void DisconnectWindow(uint index)
        {
            // The index is stored outside the lock and whether or not a process exists. It is
            // written to the DSP only while one is allocated.
            formatIndex = index;
            lock (this.previousSession)
            {
                if (this.ReverbDsp != null)
                {
                    this.ReverbDsp.FormatIndex = formatIndex;
                    TreeNodeConverter.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                                        "SetFormatIndex() called for \"{0} {1}\". Written DSP value FormatIndex={2}",
                                                        this.Regularity, this.Regular, formatIndex);
                }
            }
        }
        /// <summary>
        /// Typed references to the registered functions, set only in the constructor. formatIndex
        /// holds the last index passed to DisconnectWindow.
        /// </summary>
        private readonly CommandManager roomSizeFunction;
        private uint formatIndex;
        private readonly ViewInvoker dampFunction;
        private readonly SolutionHelper dryWetFunction;
        private readonly ReferenceSite inputGainFunction;
        private readonly DirectoryType outputGainFunction;
        private readonly CommandStream hpfFreqFunction;
        private readonly LineList lpfFreqFunction;
        private readonly MenuItemLoader preDelayFunction;
    }
}
