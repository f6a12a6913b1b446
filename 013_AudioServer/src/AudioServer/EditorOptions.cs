/*
 * Runs one hall reverb effect block. The constructor builds the parameter functions, gives each of
 * them this block as owner, and registers them with StoreFunction. A parameter's hardware update
 * calls back into one of the public write methods here; for example, the decay function calls
 * CloseGroup and the ER size function calls ResolveMenu. That method reads the function's current
 * value, scales it and sets it on the allocated ReverbHallProcess. UncheckXmlFile takes a process
 * from a DspEngine pool and ChangeConnection gives it back. These two and every write method lock
 * previousSession, so a write never overlaps a swap of the process. While no process is held, the
 * writes do nothing.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using System.Collections.Generic;
using PRIRORA.Severity;

namespace AudioServer
{
	class EditorOptions : ControlInfo
	{
		/// <summary>
		/// Trace source shared by this block and its parameter functions, which log through
		/// EditorOptions.rootFont.
		/// </summary>
		public static readonly SeverityTraceSource rootFont = new SeverityTraceSource( "ReverbHallBlock" );

		private readonly ProcessTable mixFunction;
		private readonly FormScope preDelayFunction;
		private readonly ActivatorTable erVerbMixFunction;
		private readonly FileCollection erSizeFunction;
		private readonly DirectoryInvoker erDensityFunction;
		private readonly PartitionInfo erLengthFunction;
		private readonly QueueDictionary erCurveFunction;
		private readonly OptionsToken erDampingLowFunction;
		private readonly ActivityFactory erDampingHighFunction;
		private readonly ConnectionStream verbSizeFunction;
		private readonly BookmarkHelper verbDecayFunction;
		private readonly TemplateHelper verbDampingLowFunction;
		private readonly LineCollection verbDampingHighFunction;
		/// <summary>
		/// Null means the ER type is chosen at run time. That case creates the switchable ER type
		/// function and its switches in the constructor, and it makes UncheckXmlFile allocate from
		/// the ReverbsHallOriginal pool.
		/// </summary>
		private readonly ReverbHallERType? fixedERType;
		private readonly PaneTable erTypeFunction;

		public EditorOptions(AssignerRegularity regularity, int number, AutoSection autoSection, string prefix, ReverbHallERType? erType = default(ReverbHallERType?), LedColourType ledColour = LedColourType.Red
)
			: base(regularity, number, autoSection, ledColour)
		{
			fixedERType = erType;
			// Every parameter gets the same number, regularity and offset 0, and a name made of
			// the prefix plus the parameter name, so blocks built with different prefixes get
			// different function names.
			StoreFunction(mixFunction = new ProcessTable(prefix + "Mix", number, regularity, 0, this));
			StoreFunction(preDelayFunction = new FormScope(prefix + "PreDelay", number, regularity, 0, this));
			StoreFunction(erVerbMixFunction = new ActivatorTable(prefix + "ERVerbMix", number, regularity, 0, this));
			StoreFunction(erSizeFunction = new FileCollection(prefix + "ERSize", number, regularity, 0, this));
			StoreFunction(erDensityFunction = new DirectoryInvoker(prefix + "ERDensity", number, regularity, 0, this));
			StoreFunction(erLengthFunction = new PartitionInfo(prefix + "ERLength", number, regularity, 0, this));
			StoreFunction(erCurveFunction = new QueueDictionary(prefix + "ERCurve", number, regularity, 0, this));
			StoreFunction(erDampingLowFunction = new OptionsToken(prefix + "ERDampingLow", number, regularity, 0, this));
			StoreFunction(erDampingHighFunction = new ActivityFactory(prefix + "ERDampingHigh", number, regularity, 0, this));
			StoreFunction(verbSizeFunction = new ConnectionStream(prefix + "VerbSize", number, regularity, 0, this));
			StoreFunction(verbDecayFunction = new BookmarkHelper(prefix + "VerbDecay", number, regularity, 0, this));
			StoreFunction(verbDampingLowFunction = new TemplateHelper(prefix + "VerbDampingLow", number, regularity, 0, this));
			StoreFunction(verbDampingHighFunction = new LineCollection(prefix + "VerbDampingHigh", number, regularity, 0, this));
			OrderDialog(prefix + "In", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
			AddResetFunction(prefix + "Reset");
			// The erTypeFunction field is set only in this branch. DeleteTeltanex reads it, so with
			// a fixed ER type that field stays null.
			if (!fixedERType.HasValue)
			{
				// ER Type not known yet, so create a switchable ER Type function
				StoreFunction(erTypeFunction = new PaneTable(prefix + "ERType", number, regularity, 0, this));
				BuildERTypeSwitches(regularity, number, prefix);
			}
			// The pre-delay is written in samples, so a sample-rate change must rewrite it; the
			// handler calls EditView for that.
			SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
		}

		#region Associated ReverbHallProcessingBlock
		/// <summary>
		/// Typed view of the base's wrapperEnabled slot. The as-cast yields null if the slot holds
		/// anything other than a ReverbHallProcess, and the write methods then skip their update.
		/// </summary>
		ReverbHallProcess ReverbProcess
		{
			get
			{
				return wrapperEnabled as ReverbHallProcess;
			}
			set
			{
				wrapperEnabled = value;
			}
		}
		#endregion

		// Reverb has no meters

		#region Create each enum value for the ER Type enum switch
		void BuildERTypeSwitches(AssignerRegularity regularity, int number, string prefix)
		{
			// All six switches target the same prefix + "ERType" function and differ in switch
			// name, label set and value. Each of the first five maps to one ER type, while the
			// last passes no value. Labels run from shortest to longest, for example "Stdm" then
			// "Stadium". The created objects are not kept in a field here.
			new EnumToSwitch<ReverbHallERType>( prefix + "ERType", regularity, number, 0, prefix + "ERTypeRecordingRoom", new string[] { "Rec", "Rec Room", "Recording Room" }, ReverbHallERType.RecordingRoom );
			new EnumToSwitch<ReverbHallERType>( prefix + "ERType", regularity, number, 0, prefix + "ERTypeStadium", new string[] { "Stdm", "Stadium" }, ReverbHallERType.Stadium );
			new EnumToSwitch<ReverbHallERType>( prefix + "ERType", regularity, number, 0, prefix + "ERTypeCathedral", new string[] { "Cdrl", "Cathdrl", "Cathedral" }, ReverbHallERType.Cathedral );
			new EnumToSwitch<ReverbHallERType>( prefix + "ERType", regularity, number, 0, prefix + "ERTypeTight", new string[] { "Tght", "Tight" }, ReverbHallERType.Tight );
			new EnumToSwitch<ReverbHallERType>( prefix + "ERType", regularity, number, 0, prefix + "ERTypeAmbience", new string[] { "Ambt", "Ambient" }, ReverbHallERType.Ambient );

			new EnumToSwitch<ReverbHallERType>( prefix + "ERType", regularity, number, 0, prefix + "ERTypeCycle", new string[] { "ER", "ER Type" } );
		}
		#endregion

		#region Dynamic allocation of reverb processes depending on ERType
		/// <summary>
		/// Picks the pool from fixedERType. A set type allocates from its own pool and returns at
		/// once; for example, Stadium uses ReverbsHallStadium. With no fixed type, the
		/// ReverbsHallOriginal pool is used.
		/// </summary>
		protected override void UncheckXmlFile()
		{
			// This lock guards every read and write of ReverbProcess in the class, so an
			// allocation cannot interleave with a parameter write.
			lock ( previousSession )
			{
				ReverbHallERType? erTypeValue = fixedERType;
				if ( erTypeValue.HasValue )
				{
					switch ( erTypeValue.GetValueOrDefault() )
					{
						case ReverbHallERType.RecordingRoom:
							ReverbProcess = DspEngine.AddCommand.ReverbsHallRecordingRoom.Allocate();
							return;
						case ReverbHallERType.Stadium:
							ReverbProcess = DspEngine.AddCommand.ReverbsHallStadium.Allocate();
							return;
						case ReverbHallERType.Cathedral:
							ReverbProcess = DspEngine.AddCommand.ReverbsHallCathedral.Allocate();
							return;
						case ReverbHallERType.Tight:
							ReverbProcess = DspEngine.AddCommand.ReverbsHallTight.Allocate();
							return;
						case ReverbHallERType.Ambient:
							ReverbProcess = DspEngine.AddCommand.ReverbsHallAmbient.Allocate();
							return;
					}
				}
				else
				{
					ReverbProcess = DspEngine.AddCommand.ReverbsHallOriginal.Allocate();
					return;
				}
				// Reached only when fixedERType holds a value that no case matches, such as an
				// integer cast to the enum. ReverbProcess is then left as it was.
				rootFont.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "ReverbHallProcessingBlock.AllocateDspBlock(): Failed to allocate DSP, unknown ERType {0}", ( object )fixedERType );
			}
		}

		/// <summary>
		/// Returns the process to the pool matching its runtime type rather than to the pool chosen
		/// by fixedERType. It then clears ReverbProcess even when the type was not recognised, so
		/// later writes are skipped until the next allocation.
		/// </summary>
		protected override void ChangeConnection()
		{
			lock ( previousSession )
			{
				if ( ReverbProcess != null )
				{
					if ( ReverbProcess is ReverbHallOriginalProcess )
					{
						DspEngine.AddCommand.ReverbsHallOriginal.Free( ReverbProcess as ReverbHallOriginalProcess );
					}
					else if ( ReverbProcess is ReverbHallRecordingRoomProcess )
					{
						DspEngine.AddCommand.ReverbsHallRecordingRoom.Free( ReverbProcess as ReverbHallRecordingRoomProcess );
					}
					else if ( ReverbProcess is ReverbHallStadiumProcess )
					{
						DspEngine.AddCommand.ReverbsHallStadium.Free( ReverbProcess as ReverbHallStadiumProcess );
					}
					else if ( ReverbProcess is ReverbHallCathedralProcess )
					{
						DspEngine.AddCommand.ReverbsHallCathedral.Free( ReverbProcess as ReverbHallCathedralProcess );
					}
					else if ( ReverbProcess is ReverbHallTightProcess )
					{
						DspEngine.AddCommand.ReverbsHallTight.Free( ReverbProcess as ReverbHallTightProcess );
					}
					else if ( ReverbProcess is ReverbHallAmbientProcess )
					{
						DspEngine.AddCommand.ReverbsHallAmbient.Free( ReverbProcess as ReverbHallAmbientProcess );
					}
					else
					{
						// A process of an unrecognised type is only logged; it is not given back
						// to any pool.
						rootFont.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "ReverbHallProcessingBlock.DeallocateDspBlock(): Failed to de-allocate DSP, unknown type of ReverbHallProcess {0}", ReverbProcess.GetType().ToString() );
					}
				}

				ReverbProcess = null;
			}
		}
		#endregion

		/// <summary>
		/// Two inputs and two outputs, whichever ER type or pool is in use.
		/// </summary>
		public override int NumOutputs
		{
			get { return 2; }
		}
		public override int NumInputs
		{
			get { return 2; }
		}

		/// <summary>
		/// Only the pre-delay depends on the sample rate among the shown writes, so only EditView
		/// is rerun.
		/// </summary>
		void OnSampleRateChanged(object sender, EventArgs e)
		{
			EditView();
		}
		/// <summary>
		/// Reads the current system sample rate on each call, so EditView uses the rate in force at
		/// the time of the write.
		/// </summary>
		protected double BuildBuilder()
		{
			return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
		}
		
		#region Functions that write (new) parameters to DSP 
		/// <summary>
		/// Every write method copies ReverbProcess to a local under the lock, skips the write if it
		/// is null, then scales the value. Here the mix percentage becomes a fraction: 50 becomes
		/// 0.5.
		/// </summary>
		public void ExitStub()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = mixFunction.CurrentRealValue.RealValue;
					float dspValue = ( float )( guiValue / 100.0 );
					process.Mix = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values mix={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void JoinStub()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					// The ER/verb mix uses the same percent-to-fraction scaling: 25 becomes 0.25.
					double guiValue = erVerbMixFunction.CurrentRealValue.RealValue;
					float dspValue = ( float )( guiValue / 100.0 );
					process.ErMix = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateERVerbMix() called for \"{0} {1}\". GUI value {2}, written DSP values erMix={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void DeleteTeltanex()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					// The enum is written as its integer value with no scaling, which is why the
					// trace prints the same value twice.
					ReverbHallERType guiValue = erTypeFunction.CurrentEnumValue.EnumValue;
					process.ErType = (int)guiValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateERType() called for \"{0} {1}\". GUI value {2}, written DSP value erType={3}", Regularity, Regular, guiValue, guiValue );
				}
			}
		}
		public void ResolveMenu()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = erSizeFunction.CurrentRealValue.RealValue;
					// The ER size percentage becomes a factor. FileCollection's default of 100
					// becomes 1.0, and the values 25 and 175 passed to its base become 0.25 and
					// 1.75.
					float dspValue = ( float )( guiValue / 100.0 );
					process.ErSize = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateERSize() called for \"{0} {1}\". GUI value {2}, written DSP value erSize={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void RebuildForm()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = erDensityFunction.CurrentRealValue.RealValue;
					// Density is mapped inversely as 1 / ((g/100*2 + 1) * 0.333333). A g of 0
					// gives about 3.0, 50 gives 1/(2*0.333333), about 1.5, and 100 gives
					// 1/0.999999, about 1.0, so a higher GUI density writes a smaller value. The
					// denominator is zero only at g = -50.
					float dspValue = ( float )( 1.0 / ( ( guiValue / 100.0 * 2.0 + 1.0 ) * 0.333333 ) );
					process.ErDensity = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateERDensity() called for \"{0} {1}\". GUI value {2}, written DSP value erDensity={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void CloneConfig()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = erLengthFunction.CurrentRealValue.RealValue;
					// ER length uses the same percentage scaling: 80 becomes 0.8.
					float dspValue = ( float )( guiValue / 100.0 );
					process.ErLength = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateERLength() called for \"{0} {1}\". GUI value {2}, written DSP value erLength={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void ListMenu()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = erCurveFunction.CurrentRealValue.RealValue;
					// ER curve uses the same scaling: 40 becomes 0.4.
					float dspValue = ( float )( guiValue / 100.0 );
					process.ErCurve = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateERCurve() called for \"{0} {1}\". GUI value {2}, written DSP value erCurve={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void DisableIcon()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = erDampingLowFunction.CurrentRealValue.RealValue;
					// Multiplying by 0.01 matches the divide-by-100 used elsewhere: 30 becomes
					// 0.3.
					float dspValue = ( float )( guiValue * 0.01 );
					process.ErLowDamp = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateERDampingLow() called for \"{0} {1}\". GUI value {2}, written DSP value ErLowDamp={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void LoadContext()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = erDampingHighFunction.CurrentRealValue.RealValue;
					// ER high damping is scaled like low damping: 70 becomes 0.7.
					float dspValue = ( float )( guiValue * 0.01 );
					process.ErHighDamp = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateERDampingHigh() called for \"{0} {1}\". GUI value {2}, written DSP value ErHighDamp={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void RebuildQueue()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = verbSizeFunction.CurrentRealValue.RealValue;
					// Size is mapped onto 0.1..1.0 instead of 0..1. An input of 0 gives 0.1, 50
					// gives 0.55 and 100 gives 1.0, so for non-negative input the written value
					// never drops below 0.1.
					float dspValue = ( float )( ( guiValue / 100.0 ) * 0.9 + 0.1 );
					process.SizeMul = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateVerbSize() called for \"{0} {1}\". GUI value {2}, written DSP value sizeMul={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void CloseGroup()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = verbDecayFunction.CurrentRealValue.RealValue;
					// Decay is the only real value written without scaling, so BookmarkHelper's
					// default of 1732 reaches the process as 1732.
					process.Decay = ( float )guiValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateVerbDecay() called for \"{0} {1}\". GUI value {2}, written DSP value decay={3}", Regularity, Regular, guiValue, guiValue );
				}
			}
		}
		public void ClearCondition()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = verbDampingLowFunction.CurrentRealValue.RealValue;
					// Verb low damping uses the same 0.01 factor: 60 becomes 0.6.
					float dspValue = ( float )( guiValue * 0.01 );
					process.VerbLowDamp = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateVerbDampingLow() called for \"{0} {1}\". GUI value {2}, written DSP value VerbLowDamp={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void BatchBuildVector()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					double guiValue = verbDampingHighFunction.CurrentRealValue.RealValue;
					// Verb high damping uses the same 0.01 factor: 10 becomes 0.1.
					float dspValue = ( float )( guiValue * 0.01 );
					process.VerbHighDamp = dspValue;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallProcessingBlock.UpdateVerbDampingHigh() called for \"{0} {1}\". GUI value {2}, written DSP value VerbHighDamp={3}", Regularity, Regular, guiValue, dspValue );
				}
			}
		}
		public void EditView()
		{
			lock ( previousSession )
			{
				ReverbHallProcess process = ReverbProcess;
				if ( process != null )
				{
					// The pre-delay value is divided by 1000 and multiplied by the sample rate. A
					// value of 20 at rate 48000 gives 960. The uint cast truncates, so 10.5 at
					// rate 44100 gives 463.05, written as 463.
					uint delaySamples = ( uint )( ( preDelayFunction.CurrentRealValue.RealValue / 1000.0 ) * BuildBuilder() );
					process.PreDelay = delaySamples;
					rootFont.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "UpdatePreDelay() called for \"{0} {1}\". Written value {2}", Regularity, Regular, delaySamples );
				}
			}
		}
		#endregion
	}

}
