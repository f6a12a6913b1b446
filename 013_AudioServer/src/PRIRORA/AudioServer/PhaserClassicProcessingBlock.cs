/*
 * Drives a classic phaser DSP process from six generic functions: mix, poles, centre frequency,
 * feedback, modulation rate and modulation depth. Each Update method reads its function's current
 * value, scales it, and writes it to the process together with any smoothing coefficient, under
 * the cancelList lock. Each does nothing while no process is allocated. The smoothing coefficients
 * and the LFO step depend on the sample rate, so a sample-rate change reruns all six updates.
 * DisposeMenu takes a process from the shared pool, and SaveFunction returns it and clears the
 * slot.
 */
using System;
using System.Diagnostics;
using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using DspUtils = PRIRORA.AudioServer.AudioUtilsLib.DspEngine;

namespace PRIRORA.AudioServer {
	class PhaserClassicProcessingBlock : BitmapSettings {
		public readonly static SeverityTraceSource TraceSource = new SeverityTraceSource("PhaserClassicBlock");

		private ConnectionResolver MixGenericFunction;
		private Partition PolesGenericFunction;
		private DomainLoader FrequencyGenericFunction;
		private global::AudioServer.ProcessInfo FeedbackGenericFunction;
		private TeltanexTree ModRateGenericFunction;
		private ActivatorScope ModDepthGenericFunction;

		/// <summary>
		/// Views the inherited messageList as the phaser process; it is null until DisposeMenu
		/// allocates one.
		/// </summary>
		private PhaserClassicProcess Phaser {
			get { return messageList as PhaserClassicProcess; }
			set { messageList = value; }
		}

		public PhaserClassicProcessingBlock(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength,
			LedColourType activeKeywords = LedColourType.NotSet)
			: base(nameToken, reasonCount, syncObjectLength, activeKeywords) {

			StoreFunction(MixGenericFunction = new ConnectionResolver(	"PhaserClassicMix",			reasonCount, nameToken, 0, this));
			StoreFunction(PolesGenericFunction = new Partition(			"PhaserClassicPoles", 		reasonCount, nameToken, 0, this));
			StoreFunction(FrequencyGenericFunction = new DomainLoader(	"PhaserClassicFrequency",	reasonCount, nameToken, 0, this));
			StoreFunction(FeedbackGenericFunction = new global::AudioServer.ProcessInfo(		"PhaserClassicFeedback",	reasonCount, nameToken, 0, this));
			StoreFunction(ModRateGenericFunction = new TeltanexTree(		"PhaserClassicModRate",		reasonCount, nameToken, 0, this));
			StoreFunction(ModDepthGenericFunction = new ActivatorScope(	"PhaserClassicModDepth",	reasonCount, nameToken, 0, this));

			SelectDrive("PhaserClassicIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
			AddResetFunction("PhaserClassicReset");

			// Subscribed here so that the values already written are recomputed against the new Fs
			// whenever the rate changes.
			SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += SampleRateChangedEvent;
		}

		/// <summary>
		/// Each update reads Fs afresh and writes its own fields. Mix, Feedback and ModDepth all
		/// write the same DezipCoeff with the same value, so the call order does not change the
		/// result.
		/// </summary>
		void SampleRateChangedEvent(object sender, EventArgs e){
			UpdateMix();
			UpdatePoles();
			UpdateFrequency();
			UpdateFeedback();
			UpdateModRate();
			UpdateModDepth();
		}

		protected override void DisposeMenu() {
			lock (cancelList) {
				Phaser = DspUtils.AddCommand.PhasersClassic.Allocate();
			}
		}

		protected override void SaveFunction() {
			lock (cancelList) {
				if (Phaser != null) {
					DspUtils.AddCommand.PhasersClassic.Free(Phaser);
				}
				Phaser = null;
			}
		}

		/// <summary>
		/// Read on every call rather than cached, so each update uses the rate current at that
		/// moment.
		/// </summary>
		protected double Fs { get { return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate(); } }


		public void UpdateMix() {
			lock (cancelList) {
				if (Phaser != null) {
					double guivalue = MixGenericFunction.CurrentRealValue.RealValue;
					// Percent to fraction: a GUI value of 50 is written as 0.5.
					double dspvalue = guivalue/100;
					// One-pole smoothing coefficient 1 - exp(-2π·2.5/Fs). At Fs = 48000 the
					// exponent is about -0.000327, giving about 0.000327.
					float	dezip = (float)(1 - Math.Exp( -2 * Math.PI * (2.5/Fs) ) );
					Phaser.Mix        = dspvalue;
					Phaser.DezipCoeff = dezip;
					TraceSource.TraceEvent( TraceEventType.Verbose, 0, "PhaserClassicProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values Mix={3}, DezipCoeff={4}", Regularity, Regular, guivalue, dspvalue, dezip ) ;
				}
			}
		}
		public void UpdatePoles() {
			lock (cancelList) {
				if (Phaser != null) {
					int guivalue = PolesGenericFunction.CurrentRealValue.RealValueAsInt;
					int dspvalue = guivalue;
					// Same form with 10 in place of 2.5, so pole changes settle faster; at 48000
					// it is about 0.00131.
					float	dezip = (float)(1 - Math.Exp( -2 * Math.PI * (10/Fs) ) );
					Phaser.Poles          = dspvalue;
					Phaser.DezipCoeffPoles = dezip;
					TraceSource.TraceEvent( TraceEventType.Verbose, 0, "PhaserClassicProcessingBlock.UpdatePoles() called for \"{0} {1}\". GUI value {2}, written DSP values Poles={3}, DezipCoeffPoles={4}", Regularity, Regular, guivalue, dspvalue, dezip ) ;
				}
			}
		}
		public void UpdateFrequency() {
			lock (cancelList) {
				// The frequency is written unscaled, and the sample rate is written alongside it
				// through the ISampleRateAwareProcess interface.
				if (Phaser != null && Phaser != null) {
					double guivalue = FrequencyGenericFunction.CurrentRealValue.RealValue;
					float dspvalue = (float)guivalue;
					double fs = Fs;
					Phaser.CenterFreq = dspvalue;
					((ISampleRateAwareProcess)Phaser).SampleRate   = fs;
					TraceSource.TraceEvent( TraceEventType.Verbose, 0, "PhaserClassicProcessingBlock.UpdateFrequency() called for \"{0} {1}\". GUI value {2}, written DSP values CenterFreq={3}, SampleRate={4}", Regularity, Regular, guivalue, dspvalue, fs ) ;
				}
			}
		}
		public void UpdateFeedback() {
			lock (cancelList) {
				if (Phaser != null) {
					double guivalue = FeedbackGenericFunction.CurrentRealValue.RealValue;
					// Percent to fraction as in UpdateMix; the DezipCoeff written here is the same
					// field and the same value that UpdateMix writes.
					double dspvalue = guivalue/100;
					float dezip = (float)(1 - Math.Exp( -2 * Math.PI * (2.5/Fs) ) );
					Phaser.Feedback   = dspvalue;
					Phaser.DezipCoeff = dezip;
					TraceSource.TraceEvent( TraceEventType.Verbose, 0, "PhaserClassicProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP values Feedback={3}, DezipCoeff={4}", Regularity, Regular, guivalue, dspvalue, dezip ) ;
				}
			}
		}
		public void UpdateModRate() {
			lock (cancelList) {
				if (Phaser != null) {
					double guivalue = ModRateGenericFunction.CurrentRealValue.RealValue;
					// Rate divided by Fs gives the LFO step per sample, so 1 at 48000 gives about
					// 0.0000208. No smoothing coefficient is written for this value.
					float dspvalue = (float)(guivalue/Fs);
					Phaser.LfoDelta   = dspvalue;
					TraceSource.TraceEvent( TraceEventType.Verbose, 0, "PhaserClassicProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODelta={3}", Regularity, Regular, guivalue, dspvalue) ;
				}
			}
		}
		public void UpdateModDepth() {
			lock (cancelList) {
				if (Phaser != null) {
					double guivalue = ModDepthGenericFunction.CurrentRealValue.RealValue;
					// Percent to fraction; this shares DezipCoeff with Mix and Feedback.
					double dspvalue = guivalue/100;
					float dezip = (float)(1 - Math.Exp( -2 * Math.PI * (2.5/Fs) ) );
					Phaser.LfoDepth   = dspvalue;
					Phaser.DezipCoeff= dezip;
					TraceSource.TraceEvent( TraceEventType.Verbose, 0, "PhaserClassicProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepth={3}, DezipCoeff={4}", Regularity, Regular, guivalue, dspvalue, dezip ) ;
				}
			}
		}

	}
}
