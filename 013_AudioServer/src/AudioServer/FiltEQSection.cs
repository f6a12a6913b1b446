/*
 * Builds configurable filter sections that turn frequency, gain, Q and a selected filter type into
 * cascaded biquad coefficients, plus a two-band high-pass/low-pass plugin built from them.
 * TemplateHelper owns one section: it creates the section's generic functions, keeps the current
 * type and flat flag, and recalculates its coefficients whenever the type, flat state, first-stage
 * inversion or sample rate changes. ActivityOptions switches select the type and call back into
 * the section, while OptionsLoader only displays the chosen type's legends. VectorInfo creates one
 * section per band from static band tables and pairs allocation and release of its Eq process.
 * ActionToken and ActivityTable turn a switch press into a call on their owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.AssignerLib.Helpers;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib.FunctionViewer;

namespace AudioServer
{
	/// <summary>
	/// One filter section whose stage count is fixed at construction, so every type it is later
	/// given must list at least that many biquad modes.
	/// </summary>
	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Contains Template Helper classes.")]
	class TemplateHelper
	{
		protected const double activeKeywords = 0;

		static readonly SeverityTraceSource trace = new SeverityTraceSource("FiltEQSection");

		readonly bool lowSampleRateCoeffs;
		readonly int sectionIndex;
		readonly int vectorIndex;
		readonly int biquadCount;
		/// <summary>
		/// When true, every stage is computed in Flat mode and the current type's modes are
		/// ignored.
		/// </summary>
		bool flat;
		readonly PluginProvider owner;

		/// <summary>
		/// The gain, frequency and Q handles stay null when their create flags are false, and the
		/// getters then fall back to type overrides or defaults.
		/// </summary>
		readonly EditorScope gainFunction; // Handle to Gain function.
		readonly SymbolStack freqFunction; // Handle to Freq function.
		readonly OptionsList qFunction; // Handle to Q function.

		readonly SymbolSerializer graphFunction; // Handle to Graph function.
		readonly OptionsLoader typeLabelFunction;
		/// <summary>
		/// Serialises changes to currentType, flat, invertFirstStage and coeffs; the getters that
		/// UpdateCoefficients calls lock it again, which Monitor allows on the same thread.
		/// </summary>
		readonly object syncLock = new object();

		static readonly BoolValueEventArgs falseValue = BoolValueEventArgs.False;
		static readonly BoolValueEventArgs trueValue = BoolValueEventArgs.True;
		static readonly FormattedLegendCache resetLegends = new FormattedLegendCache(new[] { "Rset", "Reset", "Reset {0}" });
		readonly AssignerRegularity regularity;

		/// <summary>
		/// Default frequency, used whenever no frequency function exists.
		/// </summary>
		protected readonly double windowCollection;
		/// <summary>
		/// Default Q, used whenever the type gives no override and no Q function exists.
		/// </summary>
		protected readonly double generatorList;
		/// <summary>
		/// One coefficient set per stage, pre-filled with nulls so UpdateCoefficients can assign by
		/// index.
		/// </summary>
		readonly List<BiquadCoeffs> coeffs;
		bool invertFirstStage;
		TeltanexService currentType;

		#region Class Construction

		/// <summary>
		/// The order of steps matters: coefficient slots and the owner's vector are sized from the
		/// first type before any function is created, and the coefficients are first computed only
		/// after every function exists and the sample-rate handler is attached.
		/// </summary>
		public TemplateHelper(int index, PluginProvider owner, AssignerRegularity regularity, int identifier, string namePrefix, string legend,
							  double defaultFreq, List<TeltanexService> types, double minFreq = 0, double maxFreq = 0,
							  double qValue = 1, double defaultQ = 1,
							  bool createGain = true, bool createFreq = true,
							  bool createQ = true, bool createGraph = true,
							  bool createReset = false, bool integerSlopes = false, bool frequencyConstrained = false,
							  List<FiltEQMultiSectionTypeFunction> typeSwitches = null, int defaultTypeIndex = 0, bool lowSampleRateCoeffs = false)
		{
			this.lowSampleRateCoeffs = lowSampleRateCoeffs;
			int number = (index + 1);
			// An empty types list throws here, since the stage count is read from the first type.
			biquadCount = types[0].AddAspect.Count();
			coeffs = new List<BiquadCoeffs>(biquadCount);
			for (int i = 0; i < biquadCount; i++)
				coeffs.Add(null);
			vectorIndex = owner.FindVector(biquadCount);
			this.regularity = regularity;
			sectionIndex = index;
			this.owner = owner;
			windowCollection = defaultFreq;
			generatorList = defaultQ;
			
			// defaultTypeIndex must be a valid index into types; that type supplies the initial Q
			// range and the initial modes.
			currentType = types[defaultTypeIndex];
			invertFirstStage = false;

			// Create Gain function.
			if (createGain)
				gainFunction = new EditorScope(namePrefix + "Gain", regularity, identifier, number,
											  legend, new RealValueEventArgs(0), this);

			// Create Freq function.
			if (createFreq)
				freqFunction = new SymbolStack(namePrefix + "Freq", regularity, identifier, number, legend,
											 new RealValueEventArgs(defaultFreq), minFreq, maxFreq, this, integerSlopes, frequencyConstrained, qValue);

			// Create Q function.
			if (createQ)
				qFunction = new OptionsList(namePrefix + "Q", regularity, identifier, number, legend,
										   new RealValueEventArgs(defaultQ), currentType.CloneView,
										   currentType.AllocateImage, this);

			// Create Graph function.
			if (createGraph)
				this.owner.StoreAssignerFunction(graphFunction = new SymbolSerializer(namePrefix + "Graph", regularity, identifier, number, biquadCount));

			// Reset functions
			if (createReset)
				this.owner.StoreFunction(new SelectiveResetGenericFunction(namePrefix + "SectionReset", regularity, identifier, number, ResettableFunctions, resetLegends.GetLegends(legend)));

			// Create Type functions
			if (types.Count > 1)
			{
				// Without external switches, each type gets its own mutually exclusive switch in
				// one shared IntercancelSet.
				if (typeSwitches == null)
				{
					var indexedTypes = types.Select((projectSet, position) => new { curTypeInfo = projectSet, curListIndex = position });
					IntercancelSet typeSet = new IntercancelSet(false);
					// Only the first type in the list is registered as the set's default, whereas
					// defaultTypeIndex only decides which switch starts true.
					bool isDefault = true;
					foreach (var item in indexedTypes)
					{
						string functionName = namePrefix + "Type" + item.curTypeInfo.ClearView;
						BoolValueEventArgs initialValue = item.curListIndex == defaultTypeIndex ? trueValue : falseValue;
						this.owner.StoreFunction(new ActivityOptions(functionName, regularity, identifier, number, initialValue, item.curTypeInfo, this, typeSet, isDefault));
						isDefault = false;
					}

					this.owner.StoreAssignerFunction(typeLabelFunction = new OptionsLoader(namePrefix + "TypeLabel", regularity, identifier, number, currentType));
				}
				else
				{
					// typeSwitches needs at least types.Count entries; each one receives this
					// section's index and its matching type.
					for (int i = 0; i < types.Count; i++)
					{
						FiltEQMultiSectionTypeFunction typeSwitch = typeSwitches.ElementAt(i);
						TeltanexService type = types.ElementAt(i);
						typeSwitch.ToggleXmlFile(index, type);
					}
				}
			}

			// Gain, frequency and Q are registered with the owner after the type functions.
			if (gainFunction != null)
			{
				this.owner.StoreFunction(gainFunction);
			}

			if (freqFunction != null)
			{
				this.owner.StoreFunction(freqFunction);
			}

			if (qFunction != null)
			{
				this.owner.StoreFunction(qFunction);
			}

			// Every change of the platform's current sample rate triggers a full recalculation
			// through SearchPath.
			PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;

			// Create Coeff values.
			UpdateCoefficients();
		}

		#endregion Class Construction

		#region Properties

		public int CloneStub { get { return vectorIndex; } }

		public int ReplaceVector { get { return biquadCount; } }

		internal PluginProvider ExtractSolution { get { return owner; } }

		public EditorScope ReplaceResource { get { return gainFunction; } }

		public SymbolStack ViewControl { get { return freqFunction; } }

		public OptionsList CloseReference { get { return qFunction; } }

		#endregion Properties

		#region DspPluginId getters

		/// <summary>
		/// Yields only the functions that were created, so the section reset never touches a null
		/// handle.
		/// </summary>
		IEnumerable<GenericFunction> ResettableFunctions
		{
			get
			{
				if (gainFunction != null)
					yield return gainFunction;
				if (freqFunction != null)
					yield return freqFunction;
				if (qFunction != null)
					yield return qFunction;
			}
		}


		#endregion DspPluginId getters

		#region Actions

		/// <summary>
		/// Current frequency: the frequency function's value, or the default frequency when there
		/// is none.
		/// </summary>
		public virtual double ToggleDirectory()
		{
			return (freqFunction != null) ? freqFunction.CurrentRealValue.RealValue : windowCollection;
		}

		/// <summary>
		/// Current gain: a type override in SelectQueue wins, then the gain function, else 0.
		/// </summary>
		public virtual double AddTemplate()
		{
			lock (syncLock)
				return (currentType.SelectQueue.HasValue) ? currentType.SelectQueue.Value :
					   ((gainFunction == null) ? 0 : gainFunction.CurrentRealValue.RealValue);

		}

		/// <summary>
		/// Current Q: a type override in DeleteNetwork wins, then the Q function, else the default
		/// Q.
		/// </summary>
		public double ViewActivator()
		{
			lock (syncLock)
				return (currentType.DeleteNetwork.HasValue) ? currentType.DeleteNetwork.Value :
					   ((qFunction == null) ? generatorList : qFunction.CurrentRealValue.RealValue);
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can iterate it while the section
		/// recalculates.
		/// </summary>
		public List<BiquadCoeffs> UncheckBitmap()
		{
			List<BiquadCoeffs> result;
			lock (syncLock)
				result = new List<BiquadCoeffs>(coeffs);
			return result;
		}

		#endregion Actions

		/// <summary>
		/// Sets whether stage 0 has its CoeffE negated, then recalculates while still holding the
		/// lock.
		/// </summary>
		public void HideTreeNode(bool invert)
		{
			lock (syncLock)
			{
				invertFirstStage = invert;
				SearchPath();
			}
		}

		/// <summary>
		/// For each stage the mode comes from the flat flag or the current type, and the same
		/// frequency, gain and Q are used for every stage.
		/// </summary>
		void UpdateCoefficients()
		{
			lock (syncLock)
			{
				for (int i = 0; i < biquadCount; i++)
				{
					BiquadMode mode;
					if (flat)
						mode = BiquadMode.Flat;
					else
						mode = currentType.AddAspect[i];
					// Example: the HighPass18dB type with flat false gives stage 0 FirstOrderHpf
					// and stage 1 SecondOrderHpf, both at the current frequency.
					coeffs[i] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(mode, ToggleDirectory(), AddTemplate(), ViewActivator()), lowSampleRateCoeffs);
				}

				// Devilish little fact: Our IIR filters produce the same response as analog filters, just that 
				// the phase of a low pass filter is shifted by PI (180 degrees) - we suppose this is because 
				// there are no negative time values to calculate the unit impulse response?
				if (invertFirstStage)
					coeffs[0].CoeffE *= -1;
			}
			// The graph is refreshed after the lock block; ShowBitmap takes its own snapshot
			// through UncheckBitmap.
			ShowBitmap();
		}

		/// <summary>
		/// Does nothing when no graph function was created; otherwise it sends each stage's
		/// coefficients with the current frequency, then the owner's BatchBuildDialog result.
		/// </summary>
		public void ShowBitmap()
		{
			if (graphFunction != null)
			{
				List<BiquadCoeffs> currentCoeffs = UncheckBitmap();
				for (int i = 0; i < biquadCount; i++)
					graphFunction.InsertBitmap(i, currentCoeffs[i], ToggleDirectory(), false);
				graphFunction.EditPlugin(owner.BatchBuildDialog(), true);
			}
		}

		/// <summary>
		/// Requires the function's assigner function to be a DisableableAssignerFunction; the cast
		/// throws otherwise.
		/// </summary>
		void SetDisabled(GenericFunction function, bool disabled)
		{
			((DisableableAssignerFunction)function.GenericAssignerFunction).SetValidity(!disabled);
		}

		/// <summary>
		/// Switches the section to a type: gain is disabled when the type's PublishView is set, Q
		/// is disabled when OpenFile is set and gets the type's Q range, and the label shows the
		/// type's legends.
		/// </summary>
		public void RebuildBookmark(TeltanexService type)
		{
			lock (syncLock)
				currentType = type;

			if (gainFunction != null)
			{
				SetDisabled(gainFunction, type.PublishView);
			}

			if (qFunction != null)
			{
				SetDisabled(qFunction, type.OpenFile);
				qFunction.FindImage(type.CloneView, type.AllocateImage);
			}

			if (typeLabelFunction != null)
				typeLabelFunction.TestDirectory(type);

			// Recalculates coefficients and informs the owner that this section changed.
			SearchPath();
		}

		/// <summary>
		/// Common update path: traces the inputs at Verbose level, recomputes the coefficients,
		/// then passes sectionIndex to the owner's RegisterTreeNode.
		/// </summary>
		public void SearchPath()
		{
			trace.TraceEvent(TraceEventType.Verbose, 0,
								  "FiltEQSection.Update() called. Gain {0}, Freq {1}, Q {2}", AddTemplate(), ToggleDirectory(),
								  ViewActivator());
			UpdateCoefficients();
			owner.RegisterTreeNode(sectionIndex);
		}

		/// <summary>
		/// With update false only the flag changes, so a caller can set flat without recalculating
		/// and update later.
		/// </summary>
		public void RemoveXmlFile(bool isFlat, bool update = true)
		{
			lock (syncLock)
				flat = isFlat;
			if (update)
				SearchPath();
		}

		/// <summary>
		/// Reads the flag without taking syncLock.
		/// </summary>
		public bool ReduceProcess()
		{
			return flat;
		}

		void OnSampleRateChanged(object sender, EventArgs e)
		{
			SearchPath();
		}
	}

	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Contains Template Helper classes.")]
	class ActivityOptions : IntercancellingBoolGenericFunction
	{
		readonly TemplateHelper section;
		readonly TeltanexService type;

		/// <summary>
		/// Builds a switch labelled with the type's ClearStore legends, stored in the owning
		/// plugin's AutoSection snapshot storage and linked for master/slave grouping.
		/// </summary>
		public ActivityOptions(string name, AssignerRegularity regularity, int identifier, int number, BoolValueEventArgs initialValue, TeltanexService type, TemplateHelper section, IntercancelSet typeSet, bool isDefault) :
			base(typeSet, initialValue)
		{
			// Create Type function
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, identifier, number,
														  type.ClearStore, this),
						new SnapshotStorageGenericStorage(this, section.ExtractSolution.AutoSection),
						new LinkToMasterSlaveGenericGrouping(this));

			// Only the switch flagged as default is registered as the set's default function.
			if (isDefault)
				typeSet.SetDefaultFunction(this);

			this.type = type;
			this.section = section;
		}

		/// <summary>
		/// Generic Function state has changed.
		/// </summary>
		protected override void UpdateHardware()
		{
			// Only the switch turning on applies its type, so the switch a mutually exclusive set
			// turns off triggers no second rebuild.
			if (CurrentBoolValue.BoolValue)
				section.RebuildBookmark(type);
		}

	}

	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Contains Template Helper classes.")]
	class OptionsLoader : DisableableAssignerFunction
	{
		static readonly string[] typeLegends = new[] { "Type" };

		/// <summary>
		/// Display-only string list that starts out showing the given type's legends.
		/// </summary>
		public OptionsLoader(string name, AssignerRegularity regularity, int identifier, int number, TeltanexService type) :
			base(name, regularity, identifier, number, DisplayAs.DisplayAsStringList, null, InputValidity.InputValid,
				 OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
		{
			SetInputValidity(InputValidity.InputValid, true);
			AddLegends(typeLegends);
			TestDirectory(type);
		}

		/// <summary>
		/// Input is ignored, so the label changes only through TestDirectory.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		/// <summary>
		/// Sends the type's ClearStore legends to the displays.
		/// </summary>
		public void TestDirectory(TeltanexService type)
		{
			SendToDisplays(new StringListValueEventArgs(type.ClearStore.ToList()));
		}

	}

	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Contains Template Helper classes.")]
	class VectorInfo : PluginProvider
	{
		#region Constants

		/// <summary>
		/// Number of bands; index 0 is the high-pass filter and index 1 the low-pass filter,
		/// matching every static band table.
		/// </summary>
		public const int pathHandleAndreasonCount = 2;

		#endregion Constants

		#region Bands Definitions
		static readonly string[] bandLegends;
		static readonly List<TeltanexService>[] bandTypes;
		static readonly double[] minFrequencies;
		static readonly double[] maxFrequencies;
		#endregion Bands Definitions

		#region Default Frequencies
		// These arrays specify the initial and default frequencies of each of the filters 
		readonly static double[] defaultFrequencies;
		#endregion Default Frequencies

		#region Q Values

		// For A and B versions of this filter.
		readonly static double[] qValues;
		#endregion Q Values

		#region Slopes

		// There are two of each type of filter, so these are values which are (getter) 
		// constant but where we can modify each one (setter) to give integer slopes to 
		// only certain filters, a useful debugging feature.
		// E.g. If ( HpfSlopesAreIntegers[0] ) => order of HPFA slope == (integer) 2 => slope=24dB/oct
		readonly static bool[] slopesAreIntegers;
		#endregion Slopes

		#region Frequency Constrained

		// For furrther debugging in the scenario where we suspect implausible delays are being
		// introduced into the low level calls, or that the maths used to convert from frequency
		// domain to analog to z-pointers is messed up.
		readonly static bool[] frequencyConstrained;
		#endregion Frequency Constrained

		/// <summary>
		/// Each band section is created without gain or Q functions but with frequency, graph and
		/// section reset; Q therefore comes from type overrides or 1/√2 ≈ 0.7071, while qValues
		/// only goes to the frequency function.
		/// </summary>
		public VectorInfo(AssignerRegularity regularity, int identifier, AutoSection autoSection, bool isDefaulted, LedColourType muteColour = LedColourType.NotSet) :
			// AssignerRegularity, identifier, AutoSection, is defaulted, initial parameter mute value.
			base(pathHandleAndreasonCount, regularity, identifier, autoSection, muteColour, true)
		{
			for (int band = 0; band < pathHandleAndreasonCount; band++)
			{
				// defaultTypeIndex 0 makes the 24 dB/oct type the starting type of each band, and
				// with three types per band type switches and a type label are created.
				logInstanceAndreasonCount[band] = new TemplateHelper(band, this, regularity, identifier, "Filter", bandLegends[band],
															  defaultFrequencies[band], bandTypes[band],
															  minFrequencies[band], maxFrequencies[band],
															  qValues[band], 1.0 / Math.Sqrt(2.0), false, true, false,
															  true, true,
															  slopesAreIntegers[band], frequencyConstrained[band], null, 0,
															  Options.Options.PathEqUsesLowSampleRateBiquadCoeffCalculator);
			}
			SelectDrive("FilterIn", isDefaulted, PathLoader.OptionsHelper.reasonCount, null);
			// Reset Functions.
			AddResetFunction("FilterReset");
		}

		#region Bands Definitions

		/// <summary>
		/// Assignment order matters: defaultFrequencies reads minFrequencies and maxFrequencies, so
		/// both must be set first.
		/// </summary>
		static VectorInfo()
		{
			bandLegends = new string[] { "HPF", "LPF" };
			bandTypes = new[]
			{
				new List<TeltanexService>()
				{
					// Each type lists two biquad modes, giving two stages per band: 24 dB/oct uses
					// two second-order stages, 18 dB/oct one first-order and one second-order, 12
					// dB/oct two first-order.
					new TeltanexService("HighPass24dB", new[] {"HP24", "HPF 24dB", "High Pass 24dB/oct"},
						new List<BiquadMode>() {BiquadMode.SecondOrderHpf, BiquadMode.SecondOrderHpf}),
					new TeltanexService("HighPass18dB", new[] {"HP18", "HPF 18dB", "High Pass 18dB/oct"},
						new List<BiquadMode>() {BiquadMode.FirstOrderHpf, BiquadMode.SecondOrderHpf}),
					new TeltanexService("HighPass12dB", new[] {"HP12", "HPF 12dB", "High Pass 12dB/oct"},
						new List<BiquadMode>() { BiquadMode.FirstOrderHpf, BiquadMode.FirstOrderHpf }),
				},
				new List<TeltanexService>()
				{
					new TeltanexService("LowPass24dB", new[] {"LP24", "LPF 24dB", "Low Pass 24dB/oct"},
						new List<BiquadMode>() {BiquadMode.SecondOrderLpf, BiquadMode.SecondOrderLpf}),
					new TeltanexService("LowPass18dB", new[] {"LP18", "LPF 18dB", "Low Pass 18dB/oct"},
						new List<BiquadMode>() {BiquadMode.FirstOrderLpf, BiquadMode.SecondOrderLpf}),
					new TeltanexService("LowPass12dB", new[] {"LP12", "LPF 12dB", "Low Pass 12dB/oct"},
						new List<BiquadMode>() { BiquadMode.FirstOrderLpf, BiquadMode.FirstOrderLpf }),
				},
			};
			#endregion Bands Definitions

			#region Default Frequencies
			// Choose default frequencies that are flat (no filtering).
			minFrequencies = new[] { 20.0, 20.0 };

			#endregion Default Frequencies

			#region Max/Min Frequencies

			maxFrequencies = new[] { 20000.0, 20000.0 };

			#endregion Max/Min Frequencies

			#region Simple Mode Frequencies

			// The high-pass default comes from the 20 Hz minimum and the low-pass default from the
			// 20000 Hz maximum.
			defaultFrequencies = new[] { ProcessingBlockUtils.GetLowFlatFreq(minFrequencies[0]), ProcessingBlockUtils.GetHighFlatFreq(maxFrequencies[1]) };
			#endregion Simple Mode Frequencies

			#region Q Values

			qValues = new[] { 0.4, 0.4 };

			#endregion Q Values

			// Only the high-pass band gets integer slopes and only the low-pass band is frequency
			// constrained.
			slopesAreIntegers = new[] { true, false };
			frequencyConstrained = new[] { false, true };
		}

		#region Dispose Method
		/// <summary>
		/// Under cancelList, allocates a new Eq process as QuoteImage before NavigateOptions.
		/// </summary>
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
				QuoteImage = DspEngine.AddCommand.Eqs.Allocate();

				// Still need to restore ourselves to a valid default process
				// (to be valid, should contain at least as many filters as 
				// this object expects to use).
				NavigateOptions();
			}
		}
		#endregion Dispose Method

		#region SaveFunction Method

		/// <summary>
		/// Returns the Eq process to the engine pool only if QuoteImage actually holds one, then
		/// clears it so it cannot be freed twice.
		/// </summary>
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				// The Eq process is no longer valid...
				EqProcess process = QuoteImage as EqProcess;
				if (process != null)
					DspEngine.AddCommand.Eqs.Free(process);
				QuoteImage = null;
			}
		}
		#endregion SaveFunction Method
	}

	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Contains Template Helper classes.")]
	class ActionToken : BoolGenericFunction
	{
		static readonly BoolValueEventArgs falseValue = BoolValueEventArgs.False;
		/// <summary>
		/// Formatted with the one-based band number, so band 0 gives legends built from 1, such as
		/// "Band 1".
		/// </summary>
		static readonly FormattedLegendCache bandLegends = new FormattedLegendCache(new[] { "{0}", "B{0}", "Band {0}" });

		readonly SymbolEventArgs owner;

		/// <summary>
		/// Starts false and keeps no stored state.
		/// </summary>
		public ActionToken(string name, AssignerRegularity regularity, int identifier, int number, int band, SymbolEventArgs owner) :
			base(falseValue, false)
		{
			this.owner = owner;

			SetFunctions(new ActivityTable(name, regularity, identifier, number,
											bandLegends.GetLegends(band + 1), this),
						new NoGenericStorage(this),
						new LinkToMasterSlaveGenericGrouping(this));
		}

		/// <summary>
		/// Generic Function state has changed.
		/// </summary>
		protected override void UpdateHardware()
		{
			// ViewBuilder is called only when the value becomes false.
			if (!CurrentBoolValue.BoolValue)
				owner.ViewBuilder();
		}
	}

	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Contains Template Helper classes.")]
	class ActivityTable : SwitchGenericAssignerFunction
	{
		public ActivityTable(string name, AssignerRegularity regularity, int identifier, int number, string[] legends, ActionToken function) :
			base(name, regularity, identifier, number, legends, function)
		{
		}

		/// <summary>
		/// Accepts only a switch Press as raw input, ignores anything else including non-switch
		/// values, and returns False for every accepted press, the value on which ActionToken calls
		/// its owner.
		/// </summary>
		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue,
													   ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
			SwitchValueEventArgs switchValue = linkedRawInputVal as SwitchValueEventArgs;
			ignoreAction = switchValue == null || (switchValue.SwitchValue != SwitchEventType.Press && switchValue.SwitchValue != SwitchEventType.Press);

			return BoolValueEventArgs.False;
		}
	}
}
