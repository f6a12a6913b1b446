using System;
using System.Collections.Generic;

using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.AssignerLib;

namespace AudioServer
{
	/// <summary>
	/// Class managing the Function Generator Frequency assigners
	/// </summary>
	class ActivatorType: IntRealGenericFunction
	{
		#region Construction
		public ActivatorType(String name, Int32 number, AssignerRegularity regularity, Int32 subNumber, AspectToken block)
            : base(DefaultFrequency, 20.0, 20000.0, double.NaN, double.NaN, false)
		{
    		generatorBlock = block;

            // A log scale suits the 20 Hz to 20 kHz range. Snapshots and grouping treat the
            // frequency as a factor, so relative changes scale the value rather than offset it.
            base.SetFunctions(new KnobGenericAssignerFunction(
                    name, regularity, number, subNumber, DisplayAs.DisplayAsFreq, StandardLegends.FreqLegends
					, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 0.4, DisplayUnits.DisplayUnitsHz
					, KnobGenericAssignerFunction.LinkBehaviour.Independent),
				new FactorRealSnapshotStorageGenericStorage(this, generatorBlock.AutoSection), 
				new FactorRelativeMasterSlaveGenericGrouping(this));
		}
		#endregion

		#region Defaults
		/// <summary>
		/// Default frequency
		/// </summary>
        private static readonly RealValueEventArgs DefaultFrequency = new RealValueEventArgs(1000);

		#endregion

		#region Hardware Updates
		/// <summary>
		/// Respond to a change in the frequency value (that's passed to the Processing Block)
		/// </summary>
		protected override void UpdateHardware()
		{
			generatorBlock.DeleteOutline();
		}
		#endregion

		#region Fields
		/// <summary>
		/// The correct Function Generator processing block
		/// </summary>
		private readonly AspectToken generatorBlock;
		#endregion
	}

	/// <summary>
	/// Class managing the Generator Function Type assigners
	/// </summary>
    class ToolboxSettings : EnumGenericFunction<GeneratorFunction>
	{
		#region Construction
		public ToolboxSettings(String name, Int32 number, AssignerRegularity regularity, Int32 subNumber, AspectToken block)
			: base(DefaultFunction, null, false)
		{
			generatorBlock = block;

			// The type is stored in snapshots and linked between master and slave by value, not
			// relatively.
			base.SetFunctions(
				new EnumGenericAssignerFunction<GeneratorFunction>(name, regularity, number, subNumber, nextCategory, this, DisplayAs.DisplayAsEnum),
				new SnapshotStorageGenericStorage(this, generatorBlock.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}
		#endregion

		#region Defaults
		/// <summary>
		/// Default Function Generator Type is the 1kHz tone
		/// </summary>
		private static readonly EnumValueEventArgs<GeneratorFunction> DefaultFunction = EnumValueEventArgs<GeneratorFunction>.GetEnumValueEventArgs(GeneratorFunction.Generate1KTone);
		#endregion

		#region Legends
		/// <summary>
		/// Shared with the cycle switch in AspectToken, so both show the same legends.
		/// </summary>
		internal static readonly String[] nextCategory = new String[] { "Func", "Func Type", "Function Type" };
		#endregion

		#region Hardware Updates
		/// <summary>
		/// Respond to a change in the function type value (that's passed to the Processing Block)
		/// </summary>
		protected override void UpdateHardware()
		{
			generatorBlock.DisconnectSymbol();
		}
		#endregion

		#region Fields
		/// <summary>
		/// The correct Function Generator processing block
		/// </summary>
		private readonly AspectToken generatorBlock;
		#endregion
	}

	/// <summary>
	/// Class managing the Function Generator Gain assigners
	/// </summary>
	class PaneScope : RealGenericFunction
	{
		#region Construction
		public PaneScope(String name, Int32 number, AssignerRegularity regularity, Int32 subNumber, Double defaultGain, AspectToken block)
			: base(new RealValueEventArgs(defaultGain), -10000, 0, -85, double.NaN, false)
		{
			generatorBlock = block;

			base.SetFunctions(
				new KnobGenericAssignerFunction(name, regularity, number, subNumber, DisplayAs.DisplayAsGain, StandardLegends.GainLegends, this, false,
					ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
				new OffsetRealSnapshotStorageGenericStorage(this, generatorBlock.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		#endregion

		#region Hardware Updates
		/// <summary>
		/// Respond to a change in the gain value (that's passed to the Processing Block)
		/// </summary>
		protected override void UpdateHardware()
		{
            generatorBlock.RegisterProcess();
		}
		#endregion

		#region Fields
		/// <summary>
		/// The correct Function Generator processing block
		/// </summary>
		private readonly AspectToken generatorBlock;
		#endregion
	}

	/// <summary>
	/// Class managing the Generator Band Pass Centre Frequency assigners
	/// </summary>
    class DockingPaneResolver : RealGenericFunction
	{
		#region Construction
		/// <summary>
		/// This is bound to a TeltanexAttribute, since only the Plus block has band pass settings.
		/// </summary>
		public DockingPaneResolver(String name, AssignerRegularity regularity, Int32 number, Int32 subNumber, TeltanexAttribute block)
            : base(DefaultFrequency, 20.0, 20000.0, double.NaN, double.NaN, false)
		{
			generatorBlock = block;

            base.SetFunctions(new KnobGenericAssignerFunction(
                    name, regularity, number, subNumber, DisplayAs.DisplayAsFreq, StandardLegends.FreqLegends, this, false,
                    ScaleType.Logarithmic, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsHz,
                    KnobGenericAssignerFunction.LinkBehaviour.Independent),
				new FactorRealSnapshotStorageGenericStorage(this, generatorBlock.AutoSection),
				new FactorRelativeMasterSlaveGenericGrouping(this));
		}
		#endregion

		#region Defaults
		/// <summary>
		/// Default centre frequency
		/// </summary>
		private static readonly RealValueEventArgs DefaultFrequency = new RealValueEventArgs(1000);
		#endregion

		#region Hardware Updates
		/// <summary>
		/// Respond to a change in the centre frequency value (that's passed to the Processing Block)
		/// </summary>
		protected override void UpdateHardware()
		{
            generatorBlock.ResolveEmulator();
		}
		#endregion

		#region Fields
		/// <summary>
		/// The correct Function Generator processing block
		/// </summary>
		private readonly TeltanexAttribute generatorBlock;
		#endregion
	}

	/// <summary>
	/// Class managing the Function Generator Band Pass In assigners
	/// </summary>
    class NetworkResolver : BoolGenericFunction
	{
		#region Construction
		public NetworkResolver(String name, AssignerRegularity regularity, Int32 number, Int32 subNumber, TeltanexAttribute block)
			: base(DefaultState, false)
		{
			generatorBlock = block;

			base.SetFunctions(
				new SwitchGenericAssignerFunction(name, regularity, number, subNumber, Legends, this), 
				new SnapshotStorageGenericStorage(this, generatorBlock.AutoSection),
				new BoolRelativeMasterSlaveGenericGrouping(this));
		}

		static private readonly String[] Legends = new String[] { "IN", "Band Limit IN" };

		#endregion

		#region Defaults
		/// <summary>
		/// Start band pass in state off
		/// </summary>
        private static readonly BoolValueEventArgs DefaultState = BoolValueEventArgs.False;
		#endregion

		#region Hardware Updates
		/// <summary>
		/// Respond to a change in the band pass in value (that's passed to the Processing Block)
		/// </summary>
		protected override void UpdateHardware()
		{
            generatorBlock.DeployTeltanex();
		}
		#endregion

		#region Fields
		/// <summary>
		/// The correct part of the Processing Block
		/// </summary>
		private readonly TeltanexAttribute generatorBlock;
		#endregion
	}

	/// <summary>
	/// Class to manage all of the Generator+ assigners (for a single channel)
	/// </summary>
	class TeltanexAttribute : AspectToken
	{
		#region Construction
		public TeltanexAttribute(AssignerRegularity regularity, Int32 number, AutoSection autoSection, LedColourType colour = LedColourType.NotSet) : base(regularity, number, autoSection, colour, "Plus")
		{
            // The band pass functions sit alongside the base generator functions, but only on the
            // Plus block.
            base.StoreFunction(bandPassIn = new NetworkResolver("GeneratorPlusBandPassIn", regularity, number, 0, this));
			base.StoreFunction(bandPassCentreFreq = new DockingPaneResolver("GeneratorPlusBandPassCentreFreq", regularity, number, 0, this));
			base.StoreFunction(bandPassWidth = new AssistantOptions("GeneratorPlusBandPassBandwidth", regularity, number, 0, this));

			// BED-2227: Show a button in Hz for a number of common filters
			Tuple<Double, String[]>[] centreFrequencies = new[] {
			   new Tuple<Double, String[]>(40, new [] { "40Hz", "40Hz Centre"} ),
			   new Tuple<Double, String[]>(1000, new [] { "1KHz", "1KHz Centre"} )
			};

			foreach (var centre in centreFrequencies)
			{
			   // Each switch sets the centre frequency function to its fixed value, 40 Hz or 1000
			   // Hz. The name suffix comes from Double.ToString, which gives "40" and "1000".
			   new RealToSwitch("GeneratorPlusBandPassCentreFreq", regularity, number, 0, "GeneratorPlusBandPassCentreFreq." + centre.Item1.ToString(), centre.Item2, centre.Item1);
			}
            // The handler runs after every function type write, so the band pass assigners follow
            // the type chosen. The direct call below sets their validity from the type held at
            // construction.
            dataInitializedAndreasonCount += OnFunctionTypeChanged;
            UpdateBandPassValidity();
		}
		#endregion

		#region Device Properties
		/// <summary>
		/// The Function Generator+ channel
		/// </summary>
		FunctionGeneratorPlusProcess FunctionGeneratorPlus
		{
            get { return messageList as FunctionGeneratorPlusProcess; }
            set { messageList = value; }
        }
    #endregion

		#region Functions
        private readonly NetworkResolver bandPassIn;
        private readonly DockingPaneResolver bandPassCentreFreq;
        private readonly AssistantOptions bandPassWidth;
		#endregion

		#region Validity
		/// <summary>
		/// Enable the band pass assigners only while the generator produces pink noise
		/// </summary>
		private void UpdateBandPassValidity()
		{
			// All three band pass assigners are enabled or disabled together, and only pink noise
			// enables them.
			bool actual = SearchClient == GeneratorFunction.GeneratePinkNoise;

            this.bandPassIn.GenericAssignerFunction.SetValidity(actual);
            this.bandPassCentreFreq.GenericAssignerFunction.SetValidity(actual);
            this.bandPassWidth.GenericAssignerFunction.SetValidity(actual);
		}

		/// <summary>
		/// Respond to a change in the function type
		/// </summary>
		private void OnFunctionTypeChanged()
		{
            UpdateBandPassValidity();
		}
		#endregion

		#region Allocation
		/// <summary>
		/// Allocate the Function Generator+
		/// </summary>
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
                // This allocates from the Plus pool. The base generator fields are reached through
                // IFunctionGeneratorProcess on this same object.
                FunctionGeneratorPlus = AddCommand.FunctionGeneratorPluses.Allocate();
			}
		}

		/// <summary>
		/// Free the Function Generator+
		/// </summary>
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
                if (FunctionGeneratorPlus != null)
				{
					AddCommand.FunctionGeneratorPluses.Free(FunctionGeneratorPlus);
				}

                FunctionGeneratorPlus = null;
			}
		}
		#endregion

		#region Hardware Updates
		/// <summary>
		/// Respond to a change in the band pass in value (that's passed to the Processing Block)
		/// </summary>
        public void DeployTeltanex()
		{
			lock (cancelList)
			{
                // Writes are skipped while nothing is allocated. The function keeps its value
                // until the next change is written.
                if (FunctionGeneratorPlus != null)
				{
                    bool band_state = bandPassIn.CurrentBoolValue.BoolValue;
                    FunctionGeneratorPlus.BandPassInState = band_state;
                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
				"UpdateBandPassInState() called for \"{0} {1}\". Function value {2}, written DSP value {3}",
						Regularity, Regular, band_state, FunctionGeneratorPlus.BandPassInState);
				}
			}
		}

		/// <summary>
		/// Respond to a change in the band pass centre frequency value (that's passed to the Processing Block)
		/// </summary>
        public void ResolveEmulator()
		{
			lock (cancelList)
			{
                if (FunctionGeneratorPlus != null)
				{
                    double band_centre = bandPassCentreFreq.CurrentRealValue.RealValue;
                    // Narrowed to float for the DSP field, so the traced written value can differ
                    // slightly from the function value.
                    FunctionGeneratorPlus.BandPassCentreFreqHz = (float)band_centre;
                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						"UpdateBandPassCentreFreq() called for \"{0} {1}\". Function value {2}, written DSP value {3}",
                        Regularity, Regular, band_centre, FunctionGeneratorPlus.BandPassCentreFreqHz);
				}
			}
		}

		/// <summary>
		/// Respond to a change in the band pass width value (that's passed to the Processing Block)
		/// </summary>
        public void CopyEmulator()
		{
			lock (cancelList)
			{
                if (FunctionGeneratorPlus != null)
				{
                    double band_width = bandPassWidth.CurrentRealValue.RealValue;
                    FunctionGeneratorPlus.BandPassWidthOct = (float)band_width;
                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						"UpdateBandPassWidth() called for \"{0} {1}\". Function value {2}, written DSP value {3}",
                        Regularity, Regular, band_width, FunctionGeneratorPlus.BandPassWidthOct);
				}
			}
		}
		#endregion
    }

	/// <summary>
	/// Represents a Function Generator processing block and its settings
	/// </summary>
	class AspectToken : BitmapSettings
	{
		#region Construction
		public AspectToken( AssignerRegularity regularity, Int32 number, AutoSection autoSection, LedColourType colour = LedColourType.NotSet, String prefix = "")
			: base(regularity, number, autoSection, colour, false, false)
		{
			base.StoreFunction(functionTypeFunction = new ToolboxSettings("Generator" + prefix + "Function", number, regularity, 0, this));
			base.StoreFunction(gainFunction = new PaneScope("Generator" + prefix + "Gain", number, regularity, 0, -20, this));
			base.StoreFunction(frequencyFunction = new ActivatorType("Generator" + prefix + "Frequency", number, regularity, 0, this));

			// Validity is set once here because no type change has happened yet to trigger it.
			UpdateFrequencyValidity();

			CreateFunctionSwitches(regularity, number, prefix);

			//Add Function Button Accelerators
			SelectDrive("FuncGen" + prefix + "In");

			//Add Function Resetter
			AddResetFunction("FuncGen" + prefix + "Reset");
            // The reset function is always created. When the option is off, only its input is
            // disabled.
            if (!Options.Options.HasToneGeneratorResetButton)
			{
				// Read options to determine whether to disable this reset.
				m_resetFunction.GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
			}
		}
		#endregion

		#region Shared Data
		/// <summary>
		/// Trace source for function generator blocks.
		/// </summary>
		protected static readonly PRIRORA.Severity.SeverityTraceSource nameToken = new PRIRORA.Severity.SeverityTraceSource("FuncGenBlock");

		/// <summary>
		/// Frequency shown while the 1kHz tone is selected
		/// </summary>
		static private readonly RealValueEventArgs ToneFrequencyDisplay = new RealValueEventArgs(1000);

		/// <summary>
		/// Raised when the function type has been written.
		/// </summary>
		protected event Action dataInitializedAndreasonCount;
		#endregion

		#region Properties
		/// <summary>
		/// The Function Generator FunctionType
		/// </summary>
		protected GeneratorFunction SearchClient
		{
            get { return functionTypeFunction.CurrentEnumValue.EnumValue; }
        }

		/// <summary>
		/// The correct function generator, whatever its FunctionType
		/// </summary>
		private IFunctionGeneratorProcess FunctionGenerator
		{
            get { return messageList as IFunctionGeneratorProcess; }
        }

		#endregion

		#region Functions
        private readonly ToolboxSettings functionTypeFunction;
        private readonly PaneScope gainFunction;
        private readonly ActivatorType frequencyFunction;
		#endregion

		#region Setup
		/// <summary>
		/// Set up a set of Function Generator Type channel selectors
		/// </summary>
		/// <param name="regularity">new component filter</param>
		/// <param name="number">new component number</param>
		/// <param name="prefix">Interface string</param>
		private void CreateFunctionSwitches( AssignerRegularity regularity, Int32 number, String prefix)
		{
			new EnumToSwitch<GeneratorFunction>("Generator" + prefix + "Function", regularity, number, 0,
				 "Generator" + prefix + "FunctionGenerate1KTone", new String[] { "1K", "1kHz Tone" }, GeneratorFunction.Generate1KTone);

			new EnumToSwitch<GeneratorFunction>("Generator" + prefix + "Function", regularity, number, 0,
				"Generator" + prefix + "FunctionGenerateVariableTone", new String[] { "Osc", "Oscillator" }, GeneratorFunction.GenerateVariableTone);

			new EnumToSwitch<GeneratorFunction>("Generator" + prefix + "Function", regularity, number, 0,
				"Generator" + prefix + "FunctionGeneratePinkNoise", new String[] { "Pink", "Pink Noise" }, GeneratorFunction.GeneratePinkNoise);

			new EnumToSwitch<GeneratorFunction>("Generator" + prefix + "Function", regularity, number, 0,
				"Generator" + prefix + "FunctionGenerateWhiteNoise", new String[] { "Wht", "White", "White Noise" }, GeneratorFunction.GenerateWhiteNoise);

			// This switch steps through the four types in this order.
			new EnumToSwitch<GeneratorFunction>("Generator" + prefix + "Function", regularity, number, 0,
				"Generator" + prefix + "FunctionCycle", ToolboxSettings.nextCategory, new List<GeneratorFunction>() { GeneratorFunction.Generate1KTone,
				GeneratorFunction.GenerateVariableTone, GeneratorFunction.GeneratePinkNoise, GeneratorFunction.GenerateWhiteNoise });
		}

		/// <summary>
		/// Allocate the function generator
		/// </summary>
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
                messageList = AddCommand.FunctionGenerators.Allocate();
			}
		}

		/// <summary>
		/// Free the function generator
		/// </summary>
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
                // Only a FunctionGeneratorProcess is handed back to the FunctionGenerators pool.
                // The reference is cleared either way, so a later update finds null and writes
                // nothing.
                if (messageList as FunctionGeneratorProcess != null)
				{
                    AddCommand.FunctionGenerators.Free(messageList as FunctionGeneratorProcess);
				}

                messageList = null;
			}
		}
		#endregion

		#region Hardware Updates
		/// <summary>
		/// Respond to a change in the fn_freq data value (that's passed to the Processing Block)
		/// </summary>
        public void DeleteOutline()
		{
			lock (cancelList)
			{
                if (FunctionGenerator != null)
				{
                    // Taken as an int and cast to UInt32. The function's range of 20 to 20000 Hz
                    // keeps the value positive.
                    var fn_freq = frequencyFunction.CurrentRealValue.RealValueAsInt;
                    FunctionGenerator.VariableToneFreqHz = (UInt32)fn_freq;
                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						"UpdateGeneratorFreq() called for \"{0} {1}\". Function value {2}, written DSP value {3}",
                        Regularity, Regular, fn_freq, FunctionGenerator.VariableToneFreqHz);
				}
			}
		}

		/// <summary>
		/// Respond to a change in the fn_gain data value (that's passed to the Processing Block)
		/// </summary>
        public void RegisterProcess()
		{
			lock (cancelList)
			{
                if (FunctionGenerator != null)
				{
                    double fn_gain = gainFunction.CurrentRealValue.RealValue;
                    // The control holds dB from -10000 to 0, converted to a linear gain. At 0 dB
                    // the gain is 1, and at the -20 dB default it is 0.1.
                    FunctionGenerator.Gain = (Single)ProcessingBlockUtils.DBToGain(fn_gain);
                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						"UpdateGeneratorGain() called for \"{0} {1}\". Function value {2}, written DSP value {3}",
                        Regularity, Regular, fn_gain, FunctionGenerator.Gain);
				}
			}
		}

		/// <summary>
		/// Respond to a change in the fn_type data value (that's passed to the Processing Block)
		/// </summary>
        public void DisconnectSymbol()
		{
            // Validity is updated before the lock and before the allocation check, so the controls
            // follow the type even while no DSP block is allocated.
            UpdateFrequencyValidity();

			lock (cancelList)
			{
                if (FunctionGenerator != null)
				{
                    GeneratorFunction fnType = functionTypeFunction.CurrentEnumValue.EnumValue;

                    FunctionGenerator.FunctionType = fnType;

                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
						"UpdateGeneratorFunction() called for \"{0} {1}\". Function type {2}", Regularity, Regular, fnType);
				}
			}

			//Tell the plugin something has changed
            Action functionInitialized = this.dataInitializedAndreasonCount;
			if (functionInitialized != null)
			{
				functionInitialized();
			}
		}
		#endregion

		#region Validity
		/// <summary>
		/// Set the active state of the Frequency assigners depending on the Function Generator Type
		/// </summary>
        private void UpdateFrequencyValidity()
		{
			GeneratorFunction newGeneratorFunction = functionTypeFunction.CurrentEnumValue.EnumValue;

			InputValidity newInputType = newGeneratorFunction == GeneratorFunction.GenerateVariableTone ? InputValidity.InputValid : InputValidity.InputInvalid;
			// A fixed 1kHz tone still shows a frequency, but only the variable tone accepts input.
			// Noise types neither accept nor show one.
			OutputValidity newOutputValitity = (newGeneratorFunction == GeneratorFunction.GenerateVariableTone || newGeneratorFunction == GeneratorFunction.Generate1KTone) ? OutputValidity.OutputValid : OutputValidity.OutputInvalid;
			// A null value removes any forced display, so the knob goes back to showing its own
			// stored value.
			RealValueEventArgs forceDisplay = newGeneratorFunction == GeneratorFunction.Generate1KTone ? ToneFrequencyDisplay : null;

			GenericAssignerFunction fnFreqAssigner = frequencyFunction.GenericAssignerFunction;
			fnFreqAssigner.SetInputValidity(newInputType, true);
			fnFreqAssigner.SetOutputValidity(newOutputValitity, true);
			fnFreqAssigner.ForceDisplay(forceDisplay);
		}
		#endregion
	}
}
