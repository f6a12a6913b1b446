/*
 * Runs a real-time analyser processing block: it allocates an RTA DSP process and exposes scale,
 * speed and peak-mode functions, an input switch, a reset, selector switches for the scale and
 * speed values, and 32 band meters. Each setting function calls back into one of the public update
 * methods here. That method reads the function's current value and writes the matching DSP
 * property under the cancelList lock, and does nothing while no process is allocated. A
 * sample-rate change on the platform settings viewer triggers HideIcon, which writes the current
 * rate to the process.
 */
using System;
using System.Diagnostics;

namespace AudioServer
{
	internal class ToolbarCollection :
		BitmapSettings,
		MemoryQueue
	{
		/// <summary>
		/// Shared trace source; RtaScaleFunction and RtaSpeedFunction also log through it.
		/// </summary>
		public static readonly PRIRORA.Severity.SeverityTraceSource sessionPosition = new PRIRORA.Severity.SeverityTraceSource("RtaBlock");

		/// <summary>
		/// Both the number of meters created and the band count that ShowIcon writes for the
		/// third-octave scale.
		/// </summary>
		private const int MaxBands = 32;

		private PRIRORA.AudioEngineLib.RtaProcess DspProcess
		{
			get
			{
				return messageList as PRIRORA.AudioEngineLib.RtaProcess;
			}
			set
			{
				messageList = value;
			}
		}

		private RtaScaleFunction scaleFunction;
		
		private RtaSpeedFunction speedFunction;

		private StreamType peakModeFunction;

		private PRIRORA.AudioServer.Common.ProcessingBlockLib.GroupAwareMeterAssignerFunction[]  meterFunctions;

		public ToolbarCollection(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular,
PRIRORA.NetworkTypes.AutoSection autoSection,
PRIRORA.NetworkTypes.LedColourType ledColour = PRIRORA.NetworkTypes.LedColourType.Blue) : base(regularity, regular, autoSection, ledColour, false, false)
		{
			// The array has to exist before the loop at the end of the constructor fills it.
			meterFunctions = new PRIRORA.AudioServer.Common.ProcessingBlockLib.GroupAwareMeterAssignerFunction[MaxBands];
StoreFunction(scaleFunction = new RtaScaleFunction("RtaScale", regular, regularity, 0, this));
StoreFunction(speedFunction = new RtaSpeedFunction("RtaSpeed", regular, regularity, 0, this));
			StoreFunction(peakModeFunction = new StreamType("RtaPeakMode", regular, regularity, 0, this));
SelectDrive("RTAIn", true, PathLoader.OptionsHelper.reasonCount, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);
AddResetFunction("RTAReset");
			AddScaleSwitches(regularity, regular);
AddSpeedSwitches(regularity, regular);
			AddGroupAwareFunction();

			for (int band = 0; band < MaxBands; band++)
			{
				// Each meter gets index band + 1, so indices run from 1 to 32, while the slot
				// argument keeps the zero-based band, from 0 to 31.
				meterFunctions[band] = new SolutionList("RtaMeters", regularity, regular, band + 1, this, null, band, PRIRORA.NetworkTypes.DisplayAs.DisplayAsMeter);
StoreAssignerFunction(meterFunctions[band]);
			}
PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
		}

		/// <summary>
		/// Only the third-octave value gets a switch, in line with ShowIcon, which accepts no other
		/// scale.
		/// </summary>
		private void AddScaleSwitches(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular)
		{
			var legends = new[]{"1/3"};
			new PRIRORA.AssignerLib.EnumToSwitch<PRIRORA.NetworkTypes.RtaScale>("RtaScale", regularity, regular, 0, "RtaScaleThirdOctave", legends, PRIRORA.NetworkTypes.RtaScale.ThirdOctave);
		}

		/// <summary>
		/// Creates one switch for each speed value, each bound to its enum value and a short
		/// legend.
		/// </summary>
		private void AddSpeedSwitches(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular)
		{
			var legends = new[]{"Fast"};
			new PRIRORA.AssignerLib.EnumToSwitch<PRIRORA.NetworkTypes.RtaSpeed>("RtaSpeed", regularity, regular, 0, "RtaSpeedSlow", new[]{"Slow"}, PRIRORA.NetworkTypes.RtaSpeed.Slow);
			new PRIRORA.AssignerLib.EnumToSwitch<PRIRORA.NetworkTypes.RtaSpeed>("RtaSpeed", regularity, regular, 0, "RtaSpeedFast", legends, PRIRORA.NetworkTypes.RtaSpeed.Fast);
			new PRIRORA.AssignerLib.EnumToSwitch<PRIRORA.NetworkTypes.RtaSpeed>("RtaSpeed", regularity, regular, 0, "RtaSpeedImpulse", new[]{"Imp"}, PRIRORA.NetworkTypes.RtaSpeed.Impulse);
		}
		
		/// <summary>
		/// Explicit interface implementation, reachable only through a MemoryQueue reference; it
		/// refreshes the source information on all 32 meters.
		/// </summary>
		void MemoryQueue.RemoveIcon()
		{
			for (int band = 0; band < meterFunctions.Length; band++)
			{
				meterFunctions[band].UpdateMeterSourceInfo();
			}
		}


private void OnSampleRateChanged(object sender, EventArgs e)
		{
HideIcon();
		}

/// <summary>
/// Reads the current sample rate from the platform settings viewer.
/// </summary>
protected double TestProcess()
		{
			return PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
		}
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
				DspProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Rtas.Allocate();
			}
		}

		/// <summary>
		/// The reference is cleared even when nothing was allocated, so DspProcess is null
		/// afterwards in both cases.
		/// </summary>
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				if (DspProcess != null)
				{
					PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Rtas.Free(DspProcess);
				}

				DspProcess = null;
			}
		}

		/// <summary>
		/// Band count written to the DSP: ThirdOctave gives 32, and any other value is logged as an
		/// error and writes 0 bands.
		/// </summary>
		public void ShowIcon()
		{
			lock (cancelList)
			{
				if (DspProcess != null)
				{
					var scale = scaleFunction.CurrentEnumValue.EnumValue;
					int numBands;

					switch (scale)
					{
						case PRIRORA.NetworkTypes.RtaScale.ThirdOctave:
							{
								numBands = MaxBands;
								break;
							}
						default:
							{
								numBands = 0;
								sessionPosition.TraceEvent(TraceEventType.Error, 0, "RtaProcessingBlock.UpdateScale(): ERROR: Invalid guiScale {0}", scale);
								break;
							}
					}

					DspProcess.NumBands = numBands;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "RtaProcessingBlock.UpdateScale() called for \"{0} {1}\". GUI value {2}, written DSP value numBands={3}", Regularity, Regular, scale, numBands);
				}
			}
		}

		/// <summary>
		/// Maps the GUI speed to the DSP code: Slow is 0, Fast is 1 and Impulse is 2; an unexpected
		/// value logs an error and falls back to 0, the same code as Slow.
		/// </summary>
		public void CopyControl()
		{
			lock (cancelList)
			{
				if (DspProcess != null)
				{
					var guiSpeed = speedFunction.CurrentEnumValue.EnumValue;
					int speed;

					switch (guiSpeed)
					{
						case PRIRORA.NetworkTypes.RtaSpeed.Slow:
							{
								speed = 0;
								break;
							}
						case PRIRORA.NetworkTypes.RtaSpeed.Fast:
							{
								speed = 1;
								break;
							}
						case PRIRORA.NetworkTypes.RtaSpeed.Impulse:
							{
								speed = 2;
								break;
							}
						default:
							{
								speed = 0;
								sessionPosition.TraceEvent(TraceEventType.Error, 0, "RtaProcessingBlock.UpdateSpeed(): ERROR: Invalid guiSpeed {0}", guiSpeed);
								break;
							}
					}

					DspProcess.Speed = speed;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "RtaProcessingBlock.UpdateSpeed() called for \"{0} {1}\". GUI value {2}, written DSP value speed={3}", Regularity, Regular, guiSpeed, speed);
				}
			}
		}

		/// <summary>
		/// Writes the peak-mode switch's boolean directly to the DSP process.
		/// </summary>
		public void PublishIcon()
		{
			lock (cancelList)
			{
				if (DspProcess != null)
				{
					bool peakMode = peakModeFunction.CurrentBoolValue.BoolValue;
DspProcess.PeakMode = peakMode;
					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "RtaProcessingBlock.UpdatePeakMode() called for \"{0} {1}\". Written DSP value peakMode={2}", Regularity, Regular, peakMode);
				}
			}
		}

		/// <summary>
		/// Writes the current sample rate through the process's ISampleRateAwareProcess interface;
		/// the explicit cast throws if the allocated process does not implement that interface.
		/// </summary>
		public void HideIcon()
		{
			lock (cancelList)
			{
				if (DspProcess != null)
				{
					if (DspProcess != null)
					{
						double sampleRate = TestProcess();
((PRIRORA.AudioEngineLib.ISampleRateAwareProcess)DspProcess).SampleRate = sampleRate;
						sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "RtaProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}", Regularity, Regular, sampleRate);
					}
				}
			}
		}
	}
}
