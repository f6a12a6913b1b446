/*
 * Builds seven settings functions, the menu switches for the two weightings and the calibration
 * mode, an input, a reset and two meter outputs, then subscribes to sample-rate changes. Between
 * DisposeCommand, which takes a meter process from the DSP engine's pool, and UnregisterForm,
 * which returns it, the update methods turn each setting into the value the process expects and
 * write it. Every write and both pool calls lock the same base object, so a write either finishes
 * before the release or finds no process. Outside that window every write is skipped.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using ReplaceBuilder = PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// Processing block for one FENLEDEX meter, holding its weighting, calibration and sensitivity
    /// controls and writing them to a pooled meter process while one is held.
    /// </summary>
    class StreamToken : ActionStack, MenuToken
    {
		/// <summary>
		/// Static, so every instance logs to the same source.
		/// </summary>
		public static readonly SeverityTraceSource generatorHandle = new SeverityTraceSource("FenledexMeterBlock");

        #region region Private Members

		/// <summary>
		/// Time-weighting setting, read by ReplaceServer and forced to Fast by EditMethod.
		/// </summary>
		readonly TextFileHelper versionSetAndcancelAvailable;
		/// <summary>
		/// Frequency-weighting setting, read by RemoveSymbol and forced to Zed by EditMethod.
		/// </summary>
		readonly ActivatorSerializer previousQueryAndcancelAvailable;
		/// <summary>
		/// Calibration-mode setting, read by UpdateDomain, HideImage and SearchDisk.
		/// </summary>
		readonly DeploymentConverter queryPositionAndcancelAvailable;
		/// <summary>
		/// Auto-calibration flag, which counts only in Auto mode and is cleared by UpdateDomain
		/// when the mode is anything else.
		/// </summary>
		readonly AssemblyOptions firstUriAndcancelAvailable;
		/// <summary>
		/// Auto-calibration level in dB, turned into a linear gain by ReplacePartition.
		/// </summary>
		readonly ActivatorEventArgs previousLockAndcancelAvailable;
		/// <summary>
		/// Mic sensitivity, written to the process without conversion.
		/// </summary>
		readonly ContextSettings syncObjectPositionAndcancelAvailable;
		/// <summary>
		/// Sensitivity calibration gain in dB, turned into a linear gain by SelectWindow.
		/// </summary>
		readonly StreamInfo variableMapAndcancelAvailable;
		/// <summary>
		/// First meter output (argument 0); its validity follows ClonePath.
		/// </summary>
		readonly OutlineStack nextManagerAndcancelAvailable;
		/// <summary>
		/// Second meter output (argument 1); ClonePath leaves it alone.
		/// </summary>
		readonly OutlineStack handlerIDAndcancelAvailable;

        #endregion Private Members

        /// <summary>
        /// View over the base's process field. The getter uses "as", so it yields null when nothing
        /// is held or the held object is of another type, and every writer checks for null under
        /// the lock.
        /// </summary>
        private FenledexMeterProcess ChangeActivator
        {
            get { return parentNamesAndcancelAvailable as FenledexMeterProcess; }
            set { parentNamesAndcancelAvailable = value; }
        }

        #region public methods

		public StreamToken
            (
                AssignerRegularity parentUri, 
                int cancelAvailable, 
                AutoSection containerDisposed, 
                LedColourType sessionPosition = LedColourType.Mute
            )
            : base(parentUri, cancelAvailable, containerDisposed, sessionPosition)
        {
            // The seven settings are registered first, so they already exist when the menu
            // switches, input and outputs below are created.
            InsertReference(versionSetAndcancelAvailable = new TextFileHelper("FENLEDEXMeterTWeight", cancelAvailable, parentUri, 0, this));
            InsertReference(previousQueryAndcancelAvailable = new ActivatorSerializer("FENLEDEXMeterFWeight", cancelAvailable, parentUri, 0, this));
            InsertReference(queryPositionAndcancelAvailable = new DeploymentConverter("FENLEDEXMeterCalibMode", cancelAvailable, parentUri, 0, this));
            InsertReference(firstUriAndcancelAvailable = new AssemblyOptions("FENLEDEXMeterAutoCalib", cancelAvailable, parentUri, 0, this));
            InsertReference(previousLockAndcancelAvailable = new ActivatorEventArgs("FENLEDEXMeterAutoCalibLevel", cancelAvailable, parentUri, 0, this));
            InsertReference(syncObjectPositionAndcancelAvailable = new ContextSettings("FENLEDEXMeterMicSensitivity", cancelAvailable, parentUri, 0, this));
            InsertReference(variableMapAndcancelAvailable = new StreamInfo("FENLEDEXSensitivityCalibGain", cancelAvailable, parentUri, 0, this));

            DisposeProcess(parentUri, cancelAvailable);
            InsertContext(parentUri, cancelAvailable);
            DeleteDomain(parentUri, cancelAvailable);

            SelectPartition("FENLEDEXMeterIn", true, TreeNodeToken.ServerSite.cancelAvailable, StandardLegends.FxInLegends);
            // The input is marked valid as soon as the input partition has been selected.
            firstAddressAndcancelAvailable.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
            LoadView("FENLEDEXMeterReset");
            SortProcess();

            // The two outputs differ only in name and in the 0 and 1 argument.
            AllocateDrive(nextManagerAndcancelAvailable = new OutlineStack("FENLEDEXMeterFs", parentUri, cancelAvailable, 0, this, wrapperPosition, null, 0, DisplayAs.FenledexMeter_fastGr_slowGren));
            AllocateDrive(handlerIDAndcancelAvailable = new OutlineStack("FENLEDEXMeterFenledex", parentUri, cancelAvailable, 0, this, wrapperPosition, null, 1, DisplayAs.FenledexMeter_fastGr_slowGren));

            // From here on, every sample-rate change reaches BuildLine through FindMenuItem.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += (FindMenuItem);
        }

        protected override void DisposeCommand()
        {
            lock (variableAndcancelAvailable)
            {
                // Takes a process from the pool under the lock that every update method also
                // holds.
                ChangeActivator = ReplaceBuilder.AddCommand.FenledexMeters.Allocate();
            }
        }
        protected override void UnregisterForm()
        {
            lock (variableAndcancelAvailable)
            {
                if (ChangeActivator != null)
                {
                    // Returns the process only when one is held, so a second call frees nothing
                    // twice.
                    ReplaceBuilder.AddCommand.FenledexMeters.Free(ChangeActivator);
                }
                // Cleared inside the lock, so an update that gets the lock next sees null and
                // writes nothing.
                ChangeActivator = null;
            }
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Disables both meter outputs.
        /// </summary>
        void MenuToken.BuildDomain()
        {
            nextManagerAndcancelAvailable.DisableProcess();
            handlerIDAndcancelAvailable.DisableProcess();
        }

        private void DeployAddin()
        {
            
        }

        #endregion private methods

		/// <summary>
		/// Creates the time-weighting menu entries, all under the name FENLEDEXMeterTWeight. The
		/// instances are discarded, so whatever they do happens in their constructors. Each label
		/// array runs from short to long, e.g. "Imp" then "Impulse".
		/// </summary>
		private void DisposeProcess
			(AssignerRegularity parentUri, int cancelAvailable)
		{
			new EnumToSwitch<FenledexMeterTWeight>
				(
					"FENLEDEXMeterTWeight",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterTWeightFast",
					new []{"Fast"},
					FenledexMeterTWeight.Fast,
					AssignerFunctionLocation.OnMenu
				);

			new EnumToSwitch<FenledexMeterTWeight>
				(
					"FENLEDEXMeterTWeight",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterTWeightSlow",
					new []{"Slow"},
					FenledexMeterTWeight.Slow,
					AssignerFunctionLocation.OnMenu
				);

			new EnumToSwitch<FenledexMeterTWeight>
				(
					"FENLEDEXMeterTWeight",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterTWeightImpulse",
					new []{"Imp", "Impulse"},
					FenledexMeterTWeight.Impulse,
					AssignerFunctionLocation.OnMenu
				);

			// Unlike the three entries above, this one passes no fixed weighting: two nulls take
			// the place of the value.
			new EnumToSwitch<FenledexMeterTWeight>
				(
					"FENLEDEXMeterTWeight",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterTWeightCycle",
					new []{"Time", "Time Weight", "Time Weighting"}
					,
					null,
					null,
					AssignerFunctionLocation.OnMenu
				);
		}

		/// <summary>
		/// Creates the frequency-weighting menu entries Z, A and C under FENLEDEXMeterFWeight, plus
		/// one entry with no fixed value, in the same pattern as DisposeProcess.
		/// </summary>
		private void InsertContext
			(AssignerRegularity parentUri, int cancelAvailable)
		{
			new EnumToSwitch<FenledexMeterFWeight>
				(
					"FENLEDEXMeterFWeight",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterFWeightZ",
					new []{"Z"},
					FenledexMeterFWeight.Zed,
					AssignerFunctionLocation.OnMenu
				);

			new EnumToSwitch<FenledexMeterFWeight>
				(
					"FENLEDEXMeterFWeight",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterFWeightA",
					new []{"A"},
					FenledexMeterFWeight.A,
					AssignerFunctionLocation.OnMenu
				);

			new EnumToSwitch<FenledexMeterFWeight>
				(
					"FENLEDEXMeterFWeight",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterFWeightC",
					new []{"C"},
					FenledexMeterFWeight.C,
					AssignerFunctionLocation.OnMenu
				);

			new EnumToSwitch<FenledexMeterFWeight>
				(
					"FENLEDEXMeterFWeight",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterFWeightCycle",
					new []{"Freq", "Freq Weight", "Freq Weighting"}
					,
					null,
					null,
					AssignerFunctionLocation.OnMenu
				);
		}

		/// <summary>
		/// Creates the three calibration-mode entries under FENLEDEXMeterCalibMode. This group has
		/// no entry without a fixed value.
		/// </summary>
		private void DeleteDomain
			( AssignerRegularity parentUri, int cancelAvailable)
		{
			new EnumToSwitch<FenledexMeterCalibrationMode>
				(
					"FENLEDEXMeterCalibMode",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterCalibModeUncalibrated",
					new []{"Unc", "Uncal", "Uncalib", "Uncalibrated"},
					FenledexMeterCalibrationMode.Uncalibrated,
					AssignerFunctionLocation.OnMenu
				);

			new EnumToSwitch<FenledexMeterCalibrationMode>
				(
					"FENLEDEXMeterCalibMode",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterCalibModeAuto",
					new []{"Auto"},
					FenledexMeterCalibrationMode.Auto,
					AssignerFunctionLocation.OnMenu
				);

			new EnumToSwitch<FenledexMeterCalibrationMode>
				(
					"FENLEDEXMeterCalibMode",
					parentUri,
					cancelAvailable,
					0,
					"FENLEDEXMeterCalibModeSensitivity",
					new []{"Sns", "Senstvty", "Sensitivity"},
					FenledexMeterCalibrationMode.MicSensitivity,
					AssignerFunctionLocation.OnMenu
				);
		}

		/// <summary>
		/// Ignores both arguments and only rewrites the sample rate.
		/// </summary>
		private void FindMenuItem(object parentUri, EventArgs cancelAvailable)
		{
			BuildLine();
		}

		protected double AllocateVector()
		{
			// Reads the rate fresh on each call rather than caching it.
			return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
		}

		public void BuildLine()
		{
			lock (variableAndcancelAvailable)
			{
				if (ChangeActivator != null)
				{
					if (ChangeActivator != null)
					{
						// Formatted to a string with "{0}" only for the trace below.
						double d = AllocateVector();
						ChangeActivator.SampleRate = d;
						generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "{0}.UpdateSampleRate() called for \"{1} {2}\". Written DSP value SampleRate={3}", new string[]{"FenledexMeterProcessingBlock", OpenStub, JoinNode, string.Format("{0}", d)});
					}
				}
			}
		}

		public void ReplaceServer()
		{
			lock (variableAndcancelAvailable)
			{
				if (ChangeActivator != null)
				{
					// Time weighting maps to DSP codes Fast 0, Slow 1 and Impulse 2.
					FenledexMeterTWeight fenledexMeterTWeight = versionSetAndcancelAvailable.CurrentEnumValue.EnumValue;
					int num;
					switch (fenledexMeterTWeight)
					{
					case FenledexMeterTWeight.Fast:
						num = 0;
						break;
					case FenledexMeterTWeight.Slow:
						num = 1;
						break;
					case FenledexMeterTWeight.Impulse:
						num = 2;
						break;
					// Any other value logs an error and writes 0, the same code as Fast.
					default:
						num = 0;
						generatorHandle.TraceEvent(TraceEventType.Error, 0, "{0}.UpdateTWeight(): ERROR: Invalid guiWeight {1}", new object[]{"FenledexMeterProcessingBlock", fenledexMeterTWeight});
						break;
					}
					ChangeActivator.TWeight = num;
					generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "{0}.UpdateTWeight() called for \"{1} {2}\". GUI value {3}, written DSP value tWeight={4}", new object[]{"FenledexMeterProcessingBlock", OpenStub, JoinNode, fenledexMeterTWeight, num});
				}
			}
		}

		public void RemoveSymbol()
		{
			lock (variableAndcancelAvailable)
			{
				if (ChangeActivator != null)
				{
					// Frequency weighting maps to DSP codes Zed 0, A 1 and C 2; any other value
					// logs an error and writes 0.
					FenledexMeterFWeight fenledexMeterFWeight = previousQueryAndcancelAvailable.CurrentEnumValue.EnumValue;
					int num;
					switch (fenledexMeterFWeight)
					{
					case FenledexMeterFWeight.Zed:
						num = 0;
						break;
					case FenledexMeterFWeight.A:
						num = 1;
						break;
					case FenledexMeterFWeight.C:
						num = 2;
						break;
					default:
						num = 0;
						generatorHandle.TraceEvent(TraceEventType.Error, 0, "{0}.UpdateFWeight(): ERROR: Invalid guiWeight {1}", new object[]{"FenledexMeterProcessingBlock", fenledexMeterFWeight});
						break;
					}
					ChangeActivator.FWeight = num;
					generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "{0}.UpdateFWeight() called for \"{1} {2}\". GUI value {3}, written DSP value fWeight={4}", new object[]{"FenledexMeterProcessingBlock", OpenStub, JoinNode, fenledexMeterFWeight, num});
				}
			}
		}

		private bool HideImage()
		{
			// True only when the mode is Auto and the flag is set. Auto with the flag cleared, or
			// any other mode, gives false.
			return queryPositionAndcancelAvailable.CurrentEnumValue.EnumValue == FenledexMeterCalibrationMode.Auto && firstUriAndcancelAvailable.CurrentBoolValue.BoolValue;
		}
		public void SearchDisk()
		{
			// Makes the auto-calibration switch valid only in Auto mode. It takes no lock and
			// needs no held process.
			bool validity = queryPositionAndcancelAvailable.CurrentEnumValue.EnumValue == FenledexMeterCalibrationMode.Auto;
			firstUriAndcancelAvailable.GenericAssignerFunction.SetValidity(validity);
		}
		/// <summary>
		/// While not auto-calibrating, both weightings and the first output are valid and the level
		/// input is masked. Otherwise it is the reverse.
		/// </summary>
		public void ClonePath()
		{
			// Like SearchDisk, this changes only validity and works whether or not a process is
			// held.
			if (!HideImage())
			{
				previousQueryAndcancelAvailable.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
				versionSetAndcancelAvailable.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
				previousLockAndcancelAvailable.GenericAssignerFunction.SetInputValidity(InputValidity.Masked, true);
				nextManagerAndcancelAvailable.SetOutputValidity(OutputValidity.Valid, true);
				return;
			}
            previousQueryAndcancelAvailable.GenericAssignerFunction.SetInputValidity(InputValidity.Masked, true);
            versionSetAndcancelAvailable.GenericAssignerFunction.SetInputValidity(InputValidity.Masked, true);
            previousLockAndcancelAvailable.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
            nextManagerAndcancelAvailable.SetOutputValidity(OutputValidity.Invalid, true);
        }

		public void UpdateDomain()
		{
			lock (variableAndcancelAvailable)
			{
				if (ChangeActivator != null)
				{
					// Calibration mode maps to DSP codes Uncalibrated 0, Auto 1 and MicSensitivity
					// 2; any other value logs an error and writes 0.
					FenledexMeterCalibrationMode fenledexMeterCalibrationMode = queryPositionAndcancelAvailable.CurrentEnumValue.EnumValue;
					int num;
					switch (fenledexMeterCalibrationMode)
					{
					case FenledexMeterCalibrationMode.Uncalibrated:
						num = 0;
						break;
					case FenledexMeterCalibrationMode.Auto:
						num = 1;
						break;
					case FenledexMeterCalibrationMode.MicSensitivity:
						num = 2;
						break;
					default:
						num = 0;
						generatorHandle.TraceEvent(TraceEventType.Error, 0, "{0}.UpdateCalibrationMode(): ERROR: Invalid guiMode {1}", new object[]{"FenledexMeterProcessingBlock", fenledexMeterCalibrationMode});
						break;
					}
					// Leaving Auto clears the stored auto-calibration flag before the mode is
					// written. The process's AutoCalib field is written only by EditMethod. This
					// runs only while a process is held.
					if (fenledexMeterCalibrationMode != FenledexMeterCalibrationMode.Auto)
					{
						firstUriAndcancelAvailable.SetValue(BoolValueEventArgs.False, false, default(FunctionNewValueOrigin));
					}
					ChangeActivator.CalibMode = num;
					generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "{0}.UpdateCalibrationMode() called for \"{1} {2}\". GUI value {3}, written DSP value calibMode={4}", new object[]{"FenledexMeterProcessingBlock", OpenStub, JoinNode, fenledexMeterCalibrationMode, num});
				}
			}
		}

		public void EditMethod()
		{
			lock (variableAndcancelAvailable)
			{
				if (ChangeActivator != null)
				{
					// Writes the combined mode-and-flag result rather than the raw flag.
					bool flag = HideImage();
					ChangeActivator.AutoCalib = flag;
					generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "{0}.UpdateAutoCalibration() called for \"{1} {2}\". Written DSP value audition={3}", new object[]{"FenledexMeterProcessingBlock", OpenStub, JoinNode, flag});
					// While auto-calibration is active, the weightings are forced to Fast and Zed.
					if (flag)
					{
						versionSetAndcancelAvailable.SetValue(new EnumValueEventArgs<FenledexMeterTWeight>(FenledexMeterTWeight.Fast), false, default(FunctionNewValueOrigin));
						previousQueryAndcancelAvailable.SetValue(new EnumValueEventArgs<FenledexMeterFWeight>(FenledexMeterFWeight.Zed), false, default(FunctionNewValueOrigin));
					}
				}
			}
			
			
		}
		public void ReplacePartition()
		{
			lock (variableAndcancelAvailable)
			{
				if (ChangeActivator != null)
				{
					double realValue = previousLockAndcancelAvailable.CurrentRealValue.RealValue;
					// dB to linear amplitude as 10^(dB/20): 0 dB gives 1.0, -6 dB gives about
					// 0.501 and 20 dB gives 10.
					float autoCalibLevel = (float)Math.Pow(10.0, realValue / 20.0);
					ChangeActivator.AutoCalibLevel = autoCalibLevel;
					generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "{0}.UpdateAutoCalibrationLevel() called for \"{1} {2}\". Written DSP value AutoCalibLevel={3}", new object[]{"FenledexMeterProcessingBlock", OpenStub, JoinNode, autoCalibLevel});
				}
			}
			
		}
		public void OpenEditor()
		{
			lock (variableAndcancelAvailable)
			{
				if (ChangeActivator != null)
				{
					double realValue = syncObjectPositionAndcancelAvailable.CurrentRealValue.RealValue;
					// Cast to float only; unlike the level and the gain, no dB conversion is
					// applied.
					ChangeActivator.MicSensitivity = (float)realValue;
					generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "{0}.UpdateMicSensitivity() called for \"{1} {2}\". Written DSP value MicSensitivity={3}", new object[]{"FenledexMeterProcessingBlock", OpenStub, JoinNode, (float)realValue});
				}
			}

		}

		public void SelectWindow()
		{
			lock (variableAndcancelAvailable)
			{
				if (ChangeActivator != null)
				{
					double realValue = variableMapAndcancelAvailable.CurrentRealValue.RealValue;
					// Same dB-to-linear conversion as ReplacePartition; e.g. 6 dB gives about
					// 1.995. The trace logs both the dB value and the linear gain.
					float sensitivityCalibGain = (float)Math.Pow(10.0, realValue / 20.0);
					ChangeActivator.SensitivityCalibGain = sensitivityCalibGain;
					generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "{0}.UpdateSensitivityCalibrationGain() called for \"{1} {2}\". GUI val {3}, written DSP value SensitivityCalibGain={4}", new object[]{"FenledexMeterProcessingBlock", OpenStub, JoinNode, realValue, sensitivityCalibGain});
				}
			}
		}
    }
}
