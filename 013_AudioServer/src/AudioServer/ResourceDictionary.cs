/*
 * Builds and drives the controls for one transfer-function analyser strip: playback, reference and
 * measurement source, reference threshold and delay, averaging mode, FFT length, IR display mode,
 * average lengths, IR zoom and scroll, meters, graphs, labels and the two reset switches. The
 * update methods read a control's current value and, under a lock on cancelList, copy it into the
 * TfAnalyserProcess held in messageList; they do nothing while no process is held. DisposeMenu
 * takes a process from the TfAnalysers pool and SaveFunction returns it. FFT-length legends show
 * the window duration at the current sample rate and are rebuilt when that rate changes. Label
 * controls connect once format info is ready and again on each format change, and resets spread
 * from a master strip to its slaves.
 */
namespace AudioServer {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.AssignerLib;
	using PRIRORA.AudioEngineLib;
	using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
	using PRIRORA.AudioServer.Common.AudioUtils;
	using PRIRORA.AudioServer.Common.ProcessingBlockLib;
	using PRIRORA.DisplayUtils;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.RalneRen.Platform.SettingsViewer;
	using PRIRORA.UtilsLib;

	internal class ResourceDictionary : BitmapSettings, MemoryQueue {
		/// <summary>
		/// Shared by every instance; writes a verbose trace entry each time a value is copied into
		/// the DSP process.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("TfAnalyserBlock");

		/// <summary>
		/// AddEnumToSwitchFunctions looks this up for every TfAnalyserAveragingMode value, so a new
		/// enum value without an entry here throws KeyNotFoundException during construction.
		/// </summary>
		private static readonly Dictionary<TfAnalyserAveragingMode, string[]> captions = new Dictionary<TfAnalyserAveragingMode, string[]> {
			{ TfAnalyserAveragingMode.Polar,      new[] { "Mag", "Magnitude"         } },
			{ TfAnalyserAveragingMode.Complex,    new[] { "M&P", "Mag & Pha", "Magnitude & Phase" } },
		};

		/// <summary>
		/// Same rule as captions: every TfAnalyserIrDisplayMode value needs an entry here, or the
		/// dictionary lookup throws.
		/// </summary>
		private static readonly Dictionary<TfAnalyserIrDisplayMode, string[]> irCaptions = new Dictionary<TfAnalyserIrDisplayMode, string[]> {
			{ TfAnalyserIrDisplayMode.Linear,                        new[] { "Lin", "Linear"             } },
			{ TfAnalyserIrDisplayMode.Log,                  new[] { "Log"                       } },
			{ TfAnalyserIrDisplayMode.Etc,               new[] { "ETC", "Energy Time Curve"  } },
		};

		private static readonly string[] resetTfCaptions = { "TF",  "Reset TF" };
		private static readonly string[] resetIrCaptions = { "IR",  "Reset IR" };

		/// <summary>
		/// Static cache shared across instances, keyed by FFT length and sample rate, so each pair
		/// is formatted once and a new sample rate adds new entries rather than replacing old ones.
		/// </summary>
		private static readonly Dictionary<Tuple<TfAnalyserFftLength, double>, string[]> fftLengthCachedCaptions = new Dictionary<Tuple<TfAnalyserFftLength, double>, string[]>();

		/// <summary>
		/// Read fresh on every access, so callers that need one consistent rate copy it into a
		/// local first.
		/// </summary>
		private static double SampleRate => SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();

		/// <summary>
		/// The process is stored in the inherited messageList field; the getter uses "as", so
		/// anything that is not a TfAnalyserProcess reads as null and the update methods then skip
		/// their DSP writes.
		/// </summary>
		private TfAnalyserProcess AnalyserProcess {
			get => messageList as TfAnalyserProcess;
			set => messageList = value;
		}

		public override int NumInputs => 12;
		public override int NumOutputs => NumInputs;

		/// <summary>
		/// Filters the grouped slave blocks down to this type; slaves of any other type are left
		/// out of label connection and resets.
		/// </summary>
		private IEnumerable<ResourceDictionary> SlaveStrips => GroupingAwareFunction.GetSlaveBlocks().OfType<ResourceDictionary>();

		/// <summary>
		/// Returns the short caption and a long caption that adds the window duration. For example,
		/// if LengthInSamples gives 4096 at 48000 Hz, the duration is about 0.0853 s, which is
		/// under 1 s, so it prints "85.3ms"; 96000 samples at 48000 Hz gives "2.00s".
		/// </summary>
		private static string[] GetFftLengthCaptions(TfAnalyserFftLength fftLength, double sampleRate) {
			var key = new Tuple<TfAnalyserFftLength, double>(fftLength, sampleRate);
			if (!fftLengthCachedCaptions.ContainsKey(key)) {
				var caption = fftLength.ToDescription();
				var lengthInSeconds = TfAnalyserEx.LengthInSamples(fftLength) / sampleRate;
				string lengthCaption = lengthInSeconds >= 1.0 ? $"{lengthInSeconds:F2}s" : $"{lengthInSeconds * 1000:F1}ms";
				fftLengthCachedCaptions.Add(key, new[] { caption, $"{caption} ({lengthCaption})" });
			}
			return fftLengthCachedCaptions[key];
		}

		/// <summary>
		/// Constructs a per-console StreamHelper and discards the reference, so any effect comes
		/// from construction alone.
		/// </summary>
		public static void BatchBuildProcess() => new StreamHelper("TfAnalyser.MeterSlotFreqs", AssignerRegularity.PerConsole, 0, 0);

		private readonly ReadonlyRealAssignerFunction blankThreshFn;

		private readonly TreeNodeType averagingModeFn;
		private readonly TreeNodeTable fftLengthFn;
		private readonly ProcessToken irDisplayModeFn;

		private readonly ConditionInvoker refSourceIndexFn;
		private readonly ConditionInvoker measSourceIndexFn;
		private readonly TemplateSite refThreshDbFn;

		private readonly MemoryAttribute refDelayFn;
		private readonly ComponentAttribute playFn;
		private readonly DiskSettings tfAveLengthFn;
		private readonly DiskSettings irAveLengthFn;

		private readonly ComponentResolver irMeterCentreSampleFn;
		private readonly IconSet zoomAndScrollAssignerFunctions;

		private readonly List<GroupAwareMeterAssignerFunction> groupAwareMeterAssignerFunctions;
		private readonly List<RegistryTree> graphMeterFunctions;
		private readonly RegistryTree magGraphFunction;
		private readonly Dictionary<TfAnalyserFftLength, AssignerFunction> fftLengthSwitchFunctions;

		private readonly ActivityLoader labelFn;

		/// <summary>
		/// Maps a meter value index to an IR sample offset. With 2.5 samples per meter value, index
		/// 3 gives 7.5, which Math.Round rounds to even, giving 8; index 1 gives 2.5, which rounds
		/// to 2.
		/// </summary>
		public int SplitCondition(int meterValueIndex) => (int)Math.Round(meterValueIndex * IrNumSamplesPerMeterValue);

		/// <summary>
		/// Raised each time IrNumSamplesPerMeterValue is recomputed, before the new value is copied
		/// into the DSP process.
		/// </summary>
		public event Action previousTimerAndreasonCount;

		private double irNumSamplesPerMeterValue;

		public double IrNumSamplesPerMeterValue {
			get => irNumSamplesPerMeterValue;
			private set => irNumSamplesPerMeterValue = value;
		}

		/// <summary>
		/// Each of the three enum controls gets one Cycle switch plus one switch per value. Only
		/// the FFT-length switches are kept, so UpdateFftLengthCaptions can later replace their
		/// legends.
		/// </summary>
		private void AddEnumToSwitchFunctions() {
			/* Add EnumToSwitch assigner functions. */
			new EnumToSwitch<TfAnalyserAveragingMode>(averagingModeFn.GenericAssignerFunction.Id, $"{averagingModeFn.GenericAssignerFunction.Id.Name}.Cycle");
			foreach (var mode in Enum.GetValues(typeof(TfAnalyserAveragingMode)).Cast<TfAnalyserAveragingMode>())
				new EnumToSwitch<TfAnalyserAveragingMode>(averagingModeFn.GenericAssignerFunction.Id, $"{averagingModeFn.GenericAssignerFunction.Name}.{mode}", captions[mode], mode);

			new EnumToSwitch<TfAnalyserFftLength>(fftLengthFn.GenericAssignerFunction.Id, $"{fftLengthFn.GenericAssignerFunction.Id.Name}.Cycle");
			// FFT-length switches are made only for the entries of TreeNodeTable.categorySet, not
			// for every enum value; a repeated entry would make Dictionary.Add throw.
			foreach (var fftLength in TreeNodeTable.categorySet) {
				var enumToSwitch = new EnumToSwitch<TfAnalyserFftLength>(fftLengthFn.GenericAssignerFunction.Id, $"{fftLengthFn.GenericAssignerFunction.Name}.{fftLength}", GetFftLengthCaptions(fftLength, SampleRate), fftLength);
				fftLengthSwitchFunctions.Add(fftLength, enumToSwitch.SwitchAssignerFunction);
			}

			new EnumToSwitch<TfAnalyserIrDisplayMode>(irDisplayModeFn.GenericAssignerFunction.Id, $"{irDisplayModeFn.GenericAssignerFunction.Id.Name}.Cycle");
			foreach (var mode in Enum.GetValues(typeof(TfAnalyserIrDisplayMode)).Cast<TfAnalyserIrDisplayMode>())
				new EnumToSwitch<TfAnalyserIrDisplayMode>(irDisplayModeFn.GenericAssignerFunction.Id, $"{irDisplayModeFn.GenericAssignerFunction.Name}.{mode}", irCaptions[mode], mode);
		}

		/* Called when sample rate changes */
		void OnSampleRateChanged(object sender, EventArgs e) => UpdateFftLengthCaptions();

		/// <summary>
		/// Reads the sample rate once so every legend in one pass uses the same rate; lengths not
		/// already cached are formatted and added to the static cache.
		/// </summary>
		void UpdateFftLengthCaptions() {
			double sampleRate = SampleRate;
			foreach (var pair in fftLengthSwitchFunctions)
				pair.Value.ReplaceLegends(GetFftLengthCaptions(pair.Key, sampleRate), true);
		}

		/// <summary>
		/// The step order matters: the lists and dictionary are created first because later steps
		/// fill them, and the switches, validity, threshold and captions are set only after the
		/// functions they read exist.
		/// </summary>
		public ResourceDictionary(AssignerRegularity regularity, int index, AutoSection autoSection) : base(regularity, index, autoSection,
			LedColourType.NotSet, false, false) {
			groupAwareMeterAssignerFunctions = new List<GroupAwareMeterAssignerFunction>();
			graphMeterFunctions = new List<RegistryTree>();
			fftLengthSwitchFunctions = new Dictionary<TfAnalyserFftLength, AssignerFunction>();

			AddGroupAwareFunction();

			SelectDrive("TransferFunctionAnalyserIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
			windowToken.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
			AddResetFunction("TransferFunctionAnalyserReset");

			// Initial value only; it is recomputed from the FFT length and zoom by DisposePage and
			// UncheckActivity.
			IrNumSamplesPerMeterValue = 1.0;

			StoreFunction(playFn = new ComponentAttribute("TfAnalyser.Play", regularity, index, 0, this));
			StoreFunction(refSourceIndexFn = new ConditionInvoker("TfAnalyser.RefSource", regularity, index, 0, this, 0));
			StoreFunction(measSourceIndexFn = new ConditionInvoker("TfAnalyser.MeasSource", regularity, index, 0, this, 1));
			StoreFunction(refThreshDbFn = new TemplateSite("TfAnalyser.RefThresh", regularity, index, 0, this));
			StoreFunction(refDelayFn = new MemoryAttribute("TfAnalyser.RefDelay", regularity, index, 0, this));
			StoreFunction(averagingModeFn = new TreeNodeType("TfAnalyser.AveMode", regularity, index, 0, this));
			StoreFunction(irDisplayModeFn = new ProcessToken("TfAnalyser.IrDisplay", regularity, index, 0, this));
			StoreFunction(tfAveLengthFn = new DiskSettings("TfAnalyser.TfAveLen", regularity, index, 0, this, 64));
			StoreFunction(irAveLengthFn = new DiskSettings("TfAnalyser.IrAveLen", regularity, index, 0, this, 16));
			// Created here but stored only after the zoom function, so the store order is FFT
			// length, zoom, then centre sample.
			fftLengthFn = new TreeNodeTable("TfAnalyser.IrFftLen", regularity, index, 0, this);
			// This function needs to be constructed before ZoomFunction
			irMeterCentreSampleFn = new ComponentResolver("TfAnalyser.IrMeterCentreSample", regularity, index, 0, this);
			zoomAndScrollAssignerFunctions = new IconSet("TfAnalyser.IrZoom", regularity, index, 0, this, irMeterCentreSampleFn);
			StoreFunction(fftLengthFn);
			StoreFunction(zoomAndScrollAssignerFunctions);
			StoreFunction(irMeterCentreSampleFn);
			// Read-only display of the coherence blanking threshold; its value comes only from
			// UpdateBlankingThreshold.
			StoreAssignerFunction(blankThreshFn = new ReadonlyRealAssignerFunction("TfAnalyser.CohBlankThresh", regularity, index, 0, DisplayAs.DisplayAsPercent, 1.0, 0.0, 1.0));
			StoreAssignerFunction(zoomAndScrollAssignerFunctions.ZoomInAssFn);
			StoreAssignerFunction(zoomAndScrollAssignerFunctions.ZoomInAndScrollMeterValsAssFn);
			StoreAssignerFunction(zoomAndScrollAssignerFunctions.ZoomOutAssFn);
			StoreAssignerFunction(zoomAndScrollAssignerFunctions.ZoomOutAndScrollMeterValsAssFn);
			StoreAssignerFunction(zoomAndScrollAssignerFunctions.ZoomResetAssFn);
			StoreAssignerFunction(irMeterCentreSampleFn.ScrollLeftAssFn);
			StoreAssignerFunction(irMeterCentreSampleFn.ScrollRightAssFn);
			StoreAssignerFunction(irMeterCentreSampleFn.ScrollMeterValuesAssFn);
			// The two graph-select objects are constructed with this strip but not stored here,
			// and their references are discarded.
			new FormSet("TfAnalyser.GraphSelect.Main", regularity, index, 0, this, false);
			new FormSet("TfAnalyser.GraphSelect.Alt", regularity, index, 0, this, true);
			// These switches call ResetTransferFunction and ResetImpulseResponse, which also reach
			// slave strips when this strip is the master.
			StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("TfAnalyser.ResetTf", regularity, index, 0, resetTfCaptions, ResetTransferFunction, LedStatus.On, LedStatus.Off, LedColourType.NotSet));
			StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("TfAnalyser.ResetIr", regularity, index, 0, resetIrCaptions, ResetImpulseResponse, LedStatus.On, LedStatus.Off, LedColourType.NotSet));

			/* Add the TfAnalyser meters */
			foreach (TfAnalyserProcess.MeterType meterType in Enum.GetValues(typeof(TfAnalyserProcess.MeterType)).Cast<TfAnalyserProcess.MeterType>()) {
				// One meter function per MeterType value, indexed by ToMeterIndex and kept in a
				// list so RemoveIcon can refresh them.
				var id = $"TfAnalyser.Meter.{meterType}";
				var assignerFunction = new SolutionList(id, regularity, index, 0, this, null, meterType.ToMeterIndex(), DisplayAs.DisplayAsMeter);
				groupAwareMeterAssignerFunctions.Add(assignerFunction);
				StoreAssignerFunction(assignerFunction);
			}

			/* Register individual graph meter source functions */
			foreach (TfAnalyserProcess.GraphType graphType in Enum.GetValues(typeof(TfAnalyserProcess.GraphType)).Cast<TfAnalyserProcess.GraphType>()) {
				// One graph function per GraphType value; the TfMagDb one is also kept so its
				// validity can follow the TF average length.
				var id = $"TfAnalyser.Graph.{graphType}";
				var assignerFunction = new RegistryTree(id, regularity, index, 0, this, graphType.ToGraphIndex(), DisplayAs.DisplayAsGraph);
				graphMeterFunctions.Add(assignerFunction);
				StoreAssignerFunction(assignerFunction);
				if (graphType == TfAnalyserProcess.GraphType.TfMagDb)
					magGraphFunction = assignerFunction;
			}

			// Must come after fftLengthFn exists and before UpdateFftLengthCaptions, which walks
			// the dictionary this call fills.
			AddEnumToSwitchFunctions();
			// Sets the magnitude graph's validity and the threshold display from the default TF
			// average length of 64.
			UpdateMagGraphValidity();
			UpdateBlankingThreshold();

			// Keeps the FFT-length legends in step with later sample-rate changes through
			// OnSampleRateChanged.
			SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;

			UpdateFftLengthCaptions();

			// Created before the deferred ConnectToFormat call, which connects it.
			StoreAssignerFunction(labelFn = new ActivityLoader("TfAnalyser.LegLabels", regularity, index, 0));

			/* defer connect */
			CallWhenFormatInfoReady(ConnectToFormat);
		}

		/// <summary>
		/// Subscribes to format changes only if format info exists at this point; if it is null
		/// there is no subscription and ConnectLabels does nothing.
		/// </summary>
		private void ConnectToFormat() {
			if (FormatInfo != null)
				FormatInfo.FormatChangedEvent += OnFormatChanged;

			ConnectLabels();
		}

		private void OnFormatChanged(FormatChangeType changeType) => ConnectLabels();

		/// <summary>
		/// Reads FormatInfo once into a local, then connects this strip's labels and each slave
		/// strip's labels to the same format and leg count.
		/// </summary>
		private void ConnectLabels() {
			var fInfo = FormatInfo;
			if (fInfo != null) {
				Format format = fInfo.GetFormat();
				labelFn.ConnectDevice(format, fInfo.NumLegs);
				foreach (ResourceDictionary strip in SlaveStrips)
					strip.labelFn.ConnectDevice(format, fInfo.NumLegs);
			}
		}

		/// <summary>
		/// Takes a process from the shared pool under the lock the update methods use, so no update
		/// sees a half-assigned process.
		/// </summary>
		protected override void DisposeMenu() {
			lock (cancelList) {
				AnalyserProcess = AddCommand.TfAnalysers.Allocate();
			}
		}

		/// <summary>
		/// Returns the process to the pool and clears the reference, so a second call does nothing
		/// and later updates skip their DSP writes.
		/// </summary>
		protected override void SaveFunction() {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AddCommand.TfAnalysers.Free(AnalyserProcess);
					AnalyserProcess = null;
				}
			}
		}

		/// <summary>
		/// Refreshes every meter's source info and clears every graph's solution; unlike the update
		/// methods it takes no lock.
		/// </summary>
		public void RemoveIcon() {
			foreach (var groupAwareMeterAssignerFunction in groupAwareMeterAssignerFunctions)
				groupAwareMeterAssignerFunction.UpdateMeterSourceInfo();
			foreach (var graphMeterFunction in graphMeterFunctions)
				graphMeterFunction.CleanSolution();
		}

		public void DisposeProcess() {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AnalyserProcess.Play = playFn.CurrentBoolValue.BoolValue;
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						$"UpdatePlay called for \"{Regularity} {Regular}\"." +
						               $"Set DSP value Play={AnalyserProcess.Play}");
				}
			}
		}

		/// <summary>
		/// Chooses the DSP field by reference identity of the calling function; a function that is
		/// neither source control changes nothing.
		/// </summary>
		public void NavigateTreeNode(ConditionInvoker function) {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					if (function == refSourceIndexFn) {
						AnalyserProcess.ReferenceSourceIndex = (uint)refSourceIndexFn.CurrentIntValue;
						trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
							$"UpdateSourceIndex called for \"{Regularity} {Regular}\"." +
											 $"Set DSP value ReferenceSourceIndex={AnalyserProcess.ReferenceSourceIndex}");
					} else if (function == measSourceIndexFn) {
						AnalyserProcess.MeasurementSourceIndex = (uint)measSourceIndexFn.CurrentIntValue;
						trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
							$"UpdateSourceIndex called for \"{Regularity} {Regular}\"." +
											 $"Set DSP value MeasurementSourceIndex={AnalyserProcess.MeasurementSourceIndex}");
					}
				}
			}
		}

		public void CheckMenuItem() {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AnalyserProcess.RefMagThreshDb = (float)refThreshDbFn.CurrentRealValue.RealValue;
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						$"UpdateRefThreshold called for \"{Regularity} {Regular}\"." +
										 $"Set DSP value RefMagThreshDb={AnalyserProcess.RefMagThreshDb}");
				}
			}
		}

		public void ProcessDatabase() {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AnalyserProcess.TfRefDelay = (uint)refDelayFn.CurrentIntValue;
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, $"UpdateRefDelay called for \"{Regularity} {Regular}\"." + $"Set DSP value TfRefDelay={AnalyserProcess.TfRefDelay}");
				}
			}
		}

		/// <summary>
		/// Polar averaging sets TfUsePolarAve to true; Complex sets it to false.
		/// </summary>
		public void ReplaceDatabase() {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AnalyserProcess.TfUsePolarAve = (averagingModeFn.CurrentEnumValue.EnumValue == TfAnalyserAveragingMode.Polar);
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						$"UpdateAveraging called for \"{Regularity} {Regular}\"." +
										 $"Set DSP value TfUsePolarAve={AnalyserProcess.TfUsePolarAve}");
				}
			}
		}

		/// <summary>
		/// The zoom and centre-sample functions get the new length before the recompute, which
		/// reads the zoom's current value, so the ratio uses the zoom as it stands after that call;
		/// the DSP length is written last.
		/// </summary>
		public void DisposePage() {
			TfAnalyserFftLength newFftLength = fftLengthFn.CurrentEnumValue.EnumValue;
			zoomAndScrollAssignerFunctions.HideDatabase(newFftLength);
			irMeterCentreSampleFn.HideDatabase(newFftLength);

			UpdateIrNumSamplesPerMeterValue();
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AnalyserProcess.IrFftLength = newFftLength;
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						$"UpdateIrFftLen called for \"{Regularity} {Regular}\"." +
										 $"Set DSP value IrFftLength={AnalyserProcess.IrFftLength}");
				}
			}
		}

		public void AddQueue() {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AnalyserProcess.IrDisplay = irDisplayModeFn.CurrentEnumValue.EnumValue;
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						$"UpdateIrDisplayMode called for \"{Regularity} {Regular}\"." +
										 $"Set DSP value IrDisplay={AnalyserProcess.IrDisplay}");
				}
			}
		}

		/// <summary>
		/// Recomputes only the samples-per-meter ratio, which raises the event and copies it into
		/// the DSP process.
		/// </summary>
		public void UncheckActivity() => UpdateIrNumSamplesPerMeterValue();

		public void AddDeployment() {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AnalyserProcess.IrMeterCentreSample = irMeterCentreSampleFn.CurrentIntValue;
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						$"UpdateIrMeterCentreSample called for \"{Regularity} {Regular}\"." +
										 $"Set DSP value IrMeterCentreSample={AnalyserProcess.IrMeterCentreSample}");
				}
			}
		}

		/// <summary>
		/// The lock covers only the DSP writes; a TF average-length change then also updates graph
		/// validity and the blanking threshold, even while no process is held.
		/// </summary>
		public void IncreaseForm(DiskSettings function) {
			lock (cancelList) {
				if (AnalyserProcess != null) {
					if (function == tfAveLengthFn) {
						AnalyserProcess.TfFifoAveLength = (uint)tfAveLengthFn.CurrentIntValue;
						trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, $"UpdateFifoAveLen called for \"{Regularity} {Regular}\"." + $"Set DSP value TfFifoAveLength={AnalyserProcess.TfFifoAveLength}");
					} else if (function == irAveLengthFn) {
						AnalyserProcess.IrFifoAveLength = (uint)irAveLengthFn.CurrentIntValue;
						trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
							$"UpdateFifoAveLen called for \"{Regularity} {Regular}\"." +
											 $"Set DSP value IrFifoAveLength={AnalyserProcess.IrFifoAveLength}");
					}
				}
			}
			if (function == tfAveLengthFn) {
				UpdateMagGraphValidity();
				UpdateBlankingThreshold();
			}
		}

		private void UpdateIrNumSamplesPerMeterValue() {
			// Samples per meter value is the FFT length over 320 times the zoom. For example, 4096
			// samples at zoom 1 gives 12.8, and at zoom 2 gives 6.4; a zoom of 0 gives infinity,
			// since double division does not throw.
			IrNumSamplesPerMeterValue = TfAnalyserEx.LengthInSamples(fftLengthFn.CurrentEnumValue.EnumValue) / (320.0 * zoomAndScrollAssignerFunctions.CurrentRealValue.RealValue);
			// Raised outside the lock and before the DSP write, so listeners see the new ratio
			// even while no process is held.
			previousTimerAndreasonCount?.Invoke();
			lock (cancelList) {
				if (AnalyserProcess != null) {
					AnalyserProcess.IrSamplesPerMeterValue = IrNumSamplesPerMeterValue;
					trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						$"UpdateIrNumSamplesPerMeterValue called for \"{Regularity} {Regular}\"." +
										 $"Set DSP value IrSamplesPerMeterValue={AnalyserProcess.IrSamplesPerMeterValue}");
				}
			}
		}

		/// <summary>
		/// The magnitude graph is valid only when more than one TF average is taken; the null check
		/// covers a GraphType set without TfMagDb.
		/// </summary>
		private void UpdateMagGraphValidity() => magGraphFunction?.SetOutputValidity(tfAveLengthFn.CurrentIntValue > 1 ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);

		/// <summary>
		/// Threshold falls piecewise linearly with the average count and matches at each boundary:
		/// 2 or fewer gives 0.9, 3 gives 0.75, 4 gives 0.6, 6 gives 0.5, 8 gives 0.4, 12 gives 0.3,
		/// and 16 or more gives 0.2.
		/// </summary>
		private void UpdateBlankingThreshold() {
			int numAves = tfAveLengthFn.CurrentIntValue;
			const double lmThreshMax = 0.9;

			double lmThreshFactor;
			if (numAves <= 2) {
				lmThreshFactor = lmThreshMax;
			} else if (numAves <= 4) {
				lmThreshFactor = lmThreshMax - 0.15 * (numAves - 2);
			} else if (numAves <= 8) {
				lmThreshFactor = 0.6 - 0.05 * (numAves - 4);
			} else if (numAves <= 16) {
				lmThreshFactor = 0.4 - 0.025 * (numAves - 8);
			} else {
				lmThreshFactor = 0.2;
			}

			// Sent only to the displays; this value is not copied into the DSP process.
			blankThreshFn.SendToDisplays(new RealValueEventArgs(lmThreshFactor));
		}

		/// <summary>
		/// Resets this strip's process under the lock, then, on a master strip only, calls each
		/// slave's reset; a slave passes the call on only if its own regularity is master.
		/// </summary>
		private void ResetTransferFunction() {
			lock (cancelList) {
				AnalyserProcess?.ResetTransferFunction();
			}
			if (Regularity.IsMasterRegularity()) {
				foreach (var strip in SlaveStrips)
					strip.ResetTransferFunction();
			}
		}

		/// <summary>
		/// Same pattern as ResetTransferFunction, applied to the impulse response.
		/// </summary>
		private void ResetImpulseResponse() {
			lock (cancelList) {
				AnalyserProcess?.ResetImpulseResponse();
			}
			if (Regularity.IsMasterRegularity()) {
				foreach (var strip in SlaveStrips)
					strip.ResetImpulseResponse();
			}
		}
	}
}
