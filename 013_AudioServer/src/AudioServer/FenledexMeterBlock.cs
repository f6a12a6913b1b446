/*
 * Builds the controls for one DSP meter processing block and writes their values into a DSP meter
 * instance taken from the engine's pool. The constructor registers the time weighting, frequency
 * weighting, calibration mode, auto-calibration, calibration level, mic sensitivity and
 * sensitivity calibration gain controls with the base block, then their switches, the two meter
 * assigners and a sample rate subscription. DisposeMenu allocates the DSP instance and
 * SaveFunction frees it. Each Update method takes the cancelList lock, does nothing while no
 * instance is held, and otherwise turns the control's current value into a DSP value and traces
 * it. The control classes below call back into these Update methods from their UpdateHardware
 * overrides.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
	/// <summary>
	///   Processing block that drives a DSP FENLEDEX meter.
	/// </summary>
	internal class FenledexMeterBlock : BitmapSettings, MemoryQueue
	{
		/// <summary>
		/// Time weighting control. Its UpdateHardware calls UpdateTWeight, and
		/// UpdateAutoCalibration forces it back to Fast when auto calibration turns on.
		/// </summary>
		private readonly TWeightGenericFunction tWeight;
		/// <summary>
		/// Frequency weighting control, read through CurrentEnumValue in UpdateFWeight and forced
		/// to Z when auto calibration turns on.
		/// </summary>
		private readonly MethodOptions fWeight;
		private readonly FenledexMeterCalibrationModeFunction calibrationMode;
		/// <summary>
		/// Boolean auto-calibration button. AutoCalibratEnabled counts it only while the
		/// calibration mode is Auto.
		/// </summary>
		private readonly LineHelper autoCalib;
		/// <summary>
		/// Calibration level in dB, converted to a linear factor in UpdateAutoCalibrationLevel.
		/// </summary>
		private readonly SolutionFactory autoCalibLevel;
		/// <summary>
		/// Mic sensitivity, passed to the DSP unchanged apart from narrowing to float.
		/// </summary>
		private readonly PackageInfo micSensitivity;
		private readonly SensitivityCalibrationGainGenericFunction sensitivityCalibrationGain;

		/// <summary>
		/// Assigner with index 0, whose output validity UpdateAutoCalibrationEnabledStatus sets;
		/// meterData below uses index 1.
		/// </summary>
		private readonly GroupAwareMeterAssignerFunction meterSource;
		private readonly GroupAwareMeterAssignerFunction meterData;

		/// <summary>
		/// Standard Constructor
		/// </summary>
		public FenledexMeterBlock(AssignerRegularity procBlockName, int procBlockIndex,
			AutoSection section,
			LedColourType ledMakeBreakColour = LedColourType.NotSet)
			: base(procBlockName, procBlockIndex, section, ledMakeBreakColour, false, false)
		{
			// Each control is assigned to its field inside the StoreFunction call, so the base
			// block holds it and the Update methods can read its current value through the field.
			base.StoreFunction(tWeight = new TWeightGenericFunction("FENLEDEXMeterTWeight", procBlockIndex, procBlockName, 0, this));
			base.StoreFunction(fWeight = new MethodOptions("FENLEDEXMeterFWeight", procBlockIndex, procBlockName, 0, this));
			base.StoreFunction(calibrationMode = new FenledexMeterCalibrationModeFunction("FENLEDEXMeterCalibMode", procBlockIndex, procBlockName, 0, this));
			base.StoreFunction(autoCalib = new LineHelper("FENLEDEXMeterAutoCalib", procBlockIndex, procBlockName, 0, this));
			base.StoreFunction(autoCalibLevel = new SolutionFactory("FENLEDEXMeterAutoCalibLevel", procBlockIndex, procBlockName, 0, this));
			base.StoreFunction(micSensitivity = new PackageInfo("FENLEDEXMeterMicSensitivity", procBlockIndex, procBlockName, 0, this));
			base.StoreFunction(sensitivityCalibrationGain = new SensitivityCalibrationGainGenericFunction("FENLEDEXSensitivityCalibGain", procBlockIndex, procBlockName, 0, this));
			// The switches reuse each control's id (for example FENLEDEXMeterTWeight), so they are
			// created after the controls they select.
			this.SetupTWeightSwitches(procBlockName, procBlockIndex);
			this.SetupFWeightSwitches(procBlockName, procBlockIndex);
			this.SetupCalibrationModeSwitches(procBlockName, procBlockIndex);
			this.SelectDrive("FENLEDEXMeterIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
			windowToken.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true); // Connect to a Single Input "Mixer Input"
			base.AddResetFunction("FENLEDEXMeterReset");
			base.AddGroupAwareFunction(); // Enable Group Control for Mono Source
			// The meter source and meter data assigners share one name pattern and differ only in
			// index: 0 is the source and 1 is the FENLEDEX data.
			GroupAwareMeterAssignerFunction meterSourceFunction = meterSource = new SolutionList("FENLEDEXMeterFs", procBlockName, procBlockIndex, 0, this, null, 0, DisplayAs.DisplayAsNothing);
			base.StoreAssignerFunction(meterSourceFunction);
			GroupAwareMeterAssignerFunction meterDataFunction = meterData = new SolutionList("FENLEDEXMeterFenledex", procBlockName, procBlockIndex, 0, this, null, 1, DisplayAs.DisplayAsNothing);
			base.StoreAssignerFunction(meterDataFunction);

			// Subscribe to Hardware Sample Rate Changes so that we can update the DSP when this happens
			SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += HardwareSampleRateValueChanged;
		}

		/// <summary>
		/// Static, so every block instance and the control classes below trace under one source
		/// name.
		/// </summary>
		public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("FenledexMeterBlock");

		#region DSP

		/// <summary>
		/// Wraps the base messageList field. The getter uses "as", so it yields null both before
		/// allocation and if messageList holds another type; every writer checks for null.
		/// </summary>
		private FenledexMeterProcess DspFenledexMeter
		{
			get { return messageList as FenledexMeterProcess; }
			set { messageList = value; }
		}

		#endregion DSP

		#region Assigners

		private void SetupTWeightSwitches(AssignerRegularity procBlockName, int procBlockIndex)
		{
			new EnumToSwitch<FenledexMeterTWeight>("FENLEDEXMeterTWeight", procBlockName, procBlockIndex, 0, "FENLEDEXMeterTWeightFast", new string[] { "Fast" }, FenledexMeterTWeight.Fast);
			new EnumToSwitch<FenledexMeterTWeight>("FENLEDEXMeterTWeight", procBlockName, procBlockIndex, 0, "FENLEDEXMeterTWeightSlow", new string[] { "Slow" }, FenledexMeterTWeight.Slow);
			new EnumToSwitch<FenledexMeterTWeight>("FENLEDEXMeterTWeight", procBlockName, procBlockIndex, 0, "FENLEDEXMeterTWeightImpulse", new string[] { "Imp", "Impulse" }, FenledexMeterTWeight.Impulse);
			new EnumToSwitch<FenledexMeterTWeight>("FENLEDEXMeterTWeight", procBlockName, procBlockIndex, 0, "FENLEDEXMeterTWeightCycle", new string[] { "Time", "Time Weight", "Time Weighting" });
		}

		private void SetupFWeightSwitches(AssignerRegularity procBlockName, int procBlockIndex)
		{
			new EnumToSwitch<FenledexMeterFWeight>("FENLEDEXMeterFWeight", procBlockName, procBlockIndex, 0, "FENLEDEXMeterFWeightZ", new string[] { "Z" }, FenledexMeterFWeight.Z);
			new EnumToSwitch<FenledexMeterFWeight>("FENLEDEXMeterFWeight", procBlockName, procBlockIndex, 0, "FENLEDEXMeterFWeightA", new string[] { "A" }, FenledexMeterFWeight.A);
			new EnumToSwitch<FenledexMeterFWeight>("FENLEDEXMeterFWeight", procBlockName, procBlockIndex, 0, "FENLEDEXMeterFWeightC", new string[] { "C" }, FenledexMeterFWeight.C);
			new EnumToSwitch<FenledexMeterFWeight>("FENLEDEXMeterFWeight", procBlockName, procBlockIndex, 0, "FENLEDEXMeterFWeightCycle", new string[] { "Freq", "Freq Weight", "Freq Weighting" });
		}

		private void SetupCalibrationModeSwitches(AssignerRegularity procBlockName, int procBlockIndex)
		{
			new EnumToSwitch<FenledexMeterCalibrationMode>("FENLEDEXMeterCalibMode", procBlockName, procBlockIndex, 0, "FENLEDEXMeterCalibModeUncalibrated", new string[] { "Unc", "Uncal", "Uncalib", "Uncalibrated" },
				FenledexMeterCalibrationMode.Uncalibrated);
			new EnumToSwitch<FenledexMeterCalibrationMode>("FENLEDEXMeterCalibMode", procBlockName, procBlockIndex, 0, "FENLEDEXMeterCalibModeAuto", new string[] { "Auto" },
				FenledexMeterCalibrationMode.Auto);
			new EnumToSwitch<FenledexMeterCalibrationMode>("FENLEDEXMeterCalibMode", procBlockName, procBlockIndex, 0, "FENLEDEXMeterCalibModeSensitivity", new string[] { "Sns", "Senstvty", "Sensitivity" },
				FenledexMeterCalibrationMode.Sensitivity);
		}

		#endregion Assigners

		#region DSP Allocation

		protected override void DisposeMenu()
		{
			// The same cancelList lock guards every Update method, so none of them can write to an
			// instance while it is being swapped in.
			lock (cancelList)
			{
				// The meter instance comes from the engine's FENLEDEX meter pool and stays held until
				// SaveFunction returns it.
				DspFenledexMeter = DspEngine.AddCommand.FenledexMeters.Allocate();
			}
		}

		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					// An instance is freed only if one is held. Setting the field to null
					// afterwards turns every Update call into a no-op until DisposeMenu allocates
					// again.
					DspEngine.AddCommand.FenledexMeters.Free(DspFenledexMeter);
				}
				DspFenledexMeter = null;
			}
		}

		#endregion DSP Allocation

		#region MemoryQueue Members
		void MemoryQueue.RemoveIcon()
		{
			// this is what allows the correct inputs sources for this meter to show up in its settings dialogue
			meterSource.UpdateMeterSourceInfo();
			meterData.UpdateMeterSourceInfo();
		}
		#endregion

		/// <summary>
		/// Called by hardware sample rate data when it changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HardwareSampleRateValueChanged(object sender, EventArgs e)
		{
			// Runs on whichever thread raises ValueChanged; the locking happens inside
			// UpdateSampleRate.
			UpdateSampleRate();
		}

		/// <summary>
		/// Reads the live rate on each call rather than caching it, so the DSP gets the rate that
		/// is current when the write happens.
		/// </summary>
		protected double GetHardwareRate()
		{
			return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
		}

		/// <summary>
		/// Writes the current hardware sample rate to the DSP block instance.
		/// </summary>
		public void UpdateSampleRate()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					if (DspFenledexMeter != null)
					{
						// The rate is read inside the lock. The explicit interface cast throws
						// InvalidCastException if the process does not implement
						// ISampleRateAwareProcess.
						double newRate = GetHardwareRate();
						((ISampleRateAwareProcess)DspFenledexMeter).SampleRate = newRate;
						FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
															 "FenledexMeterProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
															 base.Regularity, base.Regular, newRate);
					}
				}
			}
		}


		/// <summary>
		/// Write the current TWeight to the DSP for this instance.
		/// </summary>
		public void UpdateTWeight()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					// Maps Fast to 0, Slow to 1 and Impulse to 2. Any other value is traced as an
					// error and falls back to 0, so the DSP only ever receives 0 to 2.
					FenledexMeterTWeight guiWeight = tWeight.CurrentEnumValue.EnumValue;
					int newTWeight;
					switch (guiWeight)
					{
						case FenledexMeterTWeight.Fast:
							newTWeight = 0;
							break;
						case FenledexMeterTWeight.Slow:
							newTWeight = 1;
							break;
						case FenledexMeterTWeight.Impulse:
							newTWeight = 2;
							break;
						default:
							newTWeight = 0;
							FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Error, 0,
																 "FenledexMeterProcessingBlock.UpdateTWeight(): ERROR: Invalid guiWeight {0}",
																 guiWeight);
							break;
					}

					// Written even after the default branch, so an invalid GUI value leaves the
					// DSP on Fast rather than on the previous setting.
					DspFenledexMeter.TWeight = newTWeight;
					FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
														 "FenledexMeterProcessingBlock.UpdateTWeight() called for \"{0} {1}\". GUI value {2}, written DSP value tWeight={3}",
														 base.Regularity, base.Regular, guiWeight, newTWeight);
				}
			}
		}

		/// <summary>
		/// Write the current FWeight to the DSP for this instance.
		/// </summary>
		public void UpdateFWeight()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					// Maps Z to 0, A to 1 and C to 2. Any other value is traced as an error and
					// falls back to 0 (Z).
					FenledexMeterFWeight guiWeight = fWeight.CurrentEnumValue.EnumValue;
					int newFWeight;
					switch (guiWeight)
					{
						case FenledexMeterFWeight.Z:
							newFWeight = 0;
							break;
						case FenledexMeterFWeight.A:
							newFWeight = 1;
							break;
						case FenledexMeterFWeight.C:
							newFWeight = 2;
							break;
						default:
							newFWeight = 0;
							FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Error, 0,
																 "FenledexMeterProcessingBlock.UpdateFWeight(): ERROR: Invalid guiWeight {0}",
																 guiWeight);
							break;
					}

					DspFenledexMeter.FWeight = newFWeight;
					FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
														 "FenledexMeterProcessingBlock.UpdateFWeight() called for \"{0} {1}\". GUI value {2}, written DSP value fWeight={3}",
														 base.Regularity, base.Regular, guiWeight, newFWeight);
				}
			}
		}

		/// <summary>
		/// Gets whether auto calibration is enabled
		/// </summary>
		/// <returns></returns>
		private bool AutoCalibratEnabled()
		{
			// Both conditions must hold. For example, mode Sensitivity with the button still true
			// returns false.
			return ((calibrationMode.CurrentEnumValue.EnumValue == FenledexMeterCalibrationMode.Auto) &&
					(autoCalib.CurrentBoolValue.BoolValue));
		}

		public void UpdateAutoCibrationLevelEditability()
		{
			// The auto-calibration button is made valid only while the mode is Auto.
			bool enableCalibEdit = (calibrationMode.CurrentEnumValue.EnumValue == FenledexMeterCalibrationMode.Auto);
			autoCalib.GenericAssignerFunction.SetValidity(enableCalibEdit);
		}

		/// <summary>
		/// Call this when the something has changed that means we may want to update our Auto Calibration Enabled status. 
		/// </summary>
		public void UpdateAutoCalibrationEnabledStatus()
		{
			if (AutoCalibratEnabled())
			{
				fWeight.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
				tWeight.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);

				autoCalibLevel.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
				meterSource.SetOutputValidity(OutputValidity.OutputValid, true);
			}
			else
			{
				fWeight.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
				tWeight.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);

				autoCalibLevel.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
				meterSource.SetOutputValidity(OutputValidity.OutputValid, true);
			}
		}

		/// <summary>
		/// Write the current CalibrationMode to the DSP for this instance.
		/// </summary>
		public void UpdateCalibrationMode()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					// Maps Uncalibrated to 0, Auto to 1 and Sensitivity to 2, with 0 as the traced
					// fallback for anything else.
					FenledexMeterCalibrationMode guiMode = calibrationMode.CurrentEnumValue.EnumValue;
					int newCalibrationMode;
					switch (guiMode)
					{
						case FenledexMeterCalibrationMode.Uncalibrated:
							newCalibrationMode = 0;
							break;
						case FenledexMeterCalibrationMode.Auto:
							newCalibrationMode = 1;
							break;
						case FenledexMeterCalibrationMode.Sensitivity:
							newCalibrationMode = 2;
							break;
						default:
							newCalibrationMode = 0;
							FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Error, 0,
																 "FenledexMeterProcessingBlock.UpdateCalibrationMode(): ERROR: Invalid guiMode {0}",
																 guiMode);
							break;
					}

					// if the selected calibration mode is not Auto then we want to turn off the AutoCalib button
					// so that the user does not need to twice to enable Auto Calibration Mode (and the audio is not changed
					// each time the button is pressed.
					if (guiMode != FenledexMeterCalibrationMode.Auto)
					{
						autoCalib.SetValue(BoolValueEventArgs.False, false);
					}

					// The mode reaches the DSP after the button has been cleared, so leaving Auto
					// never writes a mode change while the button still reads true.
					DspFenledexMeter.CalibMode = newCalibrationMode;
					FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
														 "FenledexMeterProcessingBlock.UpdateCalibrationMode() called for \"{0} {1}\". GUI value {2}, written DSP value calibMode={3}",
														 base.Regularity, base.Regular, guiMode, newCalibrationMode);
				}
			}
		}

		/// <summary>
		/// Write the current AutoCalib value to the DSP for this instance.
		/// </summary>
		public void UpdateAutoCalibration()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					// Combines mode and button, so a button left true in a non-Auto mode writes
					// false.
					bool newAutoCalib = AutoCalibratEnabled();

					DspFenledexMeter.AutoCalib = newAutoCalib;
					FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
														 "FenledexMeterProcessingBlock.UpdateAutoCalibration() called for \"{0} {1}\". Written DSP value audition={2}",
														 base.Regularity, base.Regular, newAutoCalib);

					if (newAutoCalib)
					{
						// if we have turned auto calibration on then we need to ensure that the weightings are correct
						// because  they may have previously be set to non default values so we are resetting them here.
						tWeight.SetValue(EnumValueEventArgs<FenledexMeterTWeight>.GetEnumValueEventArgs(FenledexMeterTWeight.Fast), false);
						fWeight.SetValue(EnumValueEventArgs<FenledexMeterFWeight>.GetEnumValueEventArgs(FenledexMeterFWeight.Z), false);
					}
				}
			}
		}


		/// <summary>
		/// Write the current CalibLevel to the DSP for this instance.
		/// </summary>
		public void UpdateAutoCalibrationLevel()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					double guiVal = autoCalibLevel.CurrentRealValue.RealValue;
					// Converts dB to a linear amplitude factor, 10^(dB/20). For example, 0 dB
					// gives 1.0, 20 dB gives 10.0 and -6 dB gives about 0.501.
					float newVal = (float)Math.Pow(10, guiVal / 20.0);

					DspFenledexMeter.AutoCalibLevel = newVal;
					FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
														 "FenledexMeterProcessingBlock.UpdateAutoCalibrationLevel() called for \"{0} {1}\". Written DSP value AutoCalibLevel={2}",
														 base.Regularity, base.Regular, newVal);
				}
			}
		}

		/// <summary>
		/// Write the current MicSensitivity to the DSP for this instance.
		/// </summary>
		public void UpdateMicSensitivity()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					double guiVal = micSensitivity.CurrentRealValue.RealValue;
					// Unlike the level and gain values, sensitivity is sent without a dB
					// conversion.
					DspFenledexMeter.MicSensitivity = (float)guiVal;
					FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
														 "FenledexMeterProcessingBlock.UpdateMicSensitivity() called for \"{0} {1}\". Written DSP value MicSensitivity={2}",
														 base.Regularity, base.Regular, (float)guiVal);
				}
			}
		}

		/// <summary>
		/// Write the current sensitivityCalibrationGain  to the DSP for this instance.
		/// </summary>
		public void UpdateSensitivityCalibrationGain()
		{
			lock (cancelList)
			{
				if (DspFenledexMeter != null)
				{
					double guiVal = sensitivityCalibrationGain.CurrentRealValue.RealValue;
					// Uses the same dB-to-linear conversion. The control's -120 to 120 dB range
					// gives factors from 1e-6 to 1e6, both within float range.
					float newVal = (float)(Math.Pow(10, (guiVal / 20.0)));
					DspFenledexMeter.SensitivityCalibGain = newVal;
					FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
														 "FenledexMeterProcessingBlock.UpdateSensitivityCalibrationGain() called for \"{0} {1}\". GUI val {2}, written DSP value SensitivityCalibGain={3}",
														 base.Regularity, base.Regular, guiVal, newVal);
				}
			}
		}

	}

	#region FENLEDEX Meter Assigners

	/// <summary>
	/// Controls the TWeight
	/// </summary>
	internal class TWeightGenericFunction : EnumGenericFunction<FenledexMeterTWeight>
	{
		/// <summary>
		/// Block whose UpdateTWeight runs whenever this control's value reaches the hardware.
		/// </summary>
		private readonly FenledexMeterBlock parentBlock;
		/// <summary>
		/// The constructor takes the block number before the block name, the reverse of
		/// RmsGainOptionGenericFunction. The control is assembled from an enum assigner carrying
		/// controlId and urls, snapshot storage bound to the parent's AutoSection, and master/slave
		/// grouping.
		/// </summary>
		public TWeightGenericFunction(string controlId, int parentBlockNumber, AssignerRegularity parentBlockName, int numParams, FenledexMeterBlock parent) :
			base(defaultValue, null, false)
		{
			parentBlock = parent;
			SetFunctions(
				new EnumGenericAssignerFunction<FenledexMeterTWeight>(controlId, parentBlockName, parentBlockNumber, numParams, urls, this, DisplayAs.DisplayAsEnum),
				new SnapshotStorageGenericStorage(this, parent.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		/// <summary>
		/// This static field is initialized before any instance constructor runs, so the
		/// base(defaultValue, ...) call always sees Fast rather than null.
		/// </summary>
		static readonly EnumValueEventArgs<FenledexMeterTWeight> defaultValue = EnumValueEventArgs<FenledexMeterTWeight>.GetEnumValueEventArgs(FenledexMeterTWeight.Fast);
		static readonly string[] urls = new string[] { "TWgt", "TimeWght", "Time Weight" };

		/// <summary>
		/// Traces the new value, then forwards to the parent, which does nothing if no DSP instance
		/// is allocated.
		/// </summary>
		protected override void UpdateHardware()
		{
			FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
				"FenledexMeterTWeightFunction: Update Hardware called with value {0}",
				CurrentEnumValue.EnumValue);

			parentBlock.UpdateTWeight();
		}
	}

	/// <summary>
	/// Controls the sensitivityCalibrationGain
	/// </summary>
	internal class SensitivityCalibrationGainGenericFunction : RealGenericFunction
	{
		private readonly FenledexMeterBlock parentBlock;
		/// <summary>
		/// The base receives a default of 0 dB and limits of kMin to kMax.
		/// </summary>
		public SensitivityCalibrationGainGenericFunction(string controlId, int parentBlockNumber, AssignerRegularity parentBlockName, int numParams, FenledexMeterBlock parent) :
			base(defaultValue, kMin, kMax, double.NaN, double.NaN, false)
		{
			parentBlock = parent;
			SetFunctions(
				new KnobGenericAssignerFunction(controlId, parentBlockName, parentBlockNumber, numParams, DisplayAs.DisplayAsGain, urls, this, false),
				new SnapshotStorageGenericStorage(this, parent.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
		static readonly string[] urls = new string[] { "SCG", "SnsCalGn", "Sens Cal Gn", "Sens Calib Gain" };
		/// <summary>
		/// The limits are in dB; 120 dB corresponds to a linear factor of 1e6 after
		/// UpdateSensitivityCalibrationGain converts it.
		/// </summary>
		const double kMin = -120.0;
		const double kMax = 120.0;

		protected override void UpdateHardware()
		{
			FenledexMeterBlock.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
				"FenledexMeterSensitivityCalibrationGainFunction: Update Hardware called with value {0}",
				CurrentRealValue.RealValue);

			// Forwards to the parent block, which converts the dB value and writes it to the DSP.
			parentBlock.UpdateSensitivityCalibrationGain();
		}

	}

	#endregion FENLEDEX Meter Assigners
}
