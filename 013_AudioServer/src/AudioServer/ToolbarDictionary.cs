/*
 * Builds the expander block's controls and forwards their values to a DSP process object. The
 * constructor registers every parameter function, two solo helpers, enum switches and one meter
 * per meter type. DisposeMenu takes a process from the engine's PrimarySourceExpanders pool, and
 * SaveFunction returns it. Each update method takes the cancelList lock and copies one function's
 * current value into the process only while a process is held; otherwise the call does nothing.
 * The parameter functions call these methods from UpdateHardware. ClientDesigner reads output
 * slots under the same lock.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	internal class ToolbarDictionary : BitmapSettings, MemoryQueue, GroupInfo
	{
		public ToolbarDictionary( AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength )
			: base( nameToken, reasonCount, syncObjectLength, LedColourType.Orange, allocateDsp: false, isInOutSwitchable: false )
		{
			// Created first, because the meter loop at the end of the constructor adds to it.
			this.meterFunctions = new List<GroupAwareMeterAssignerFunction>();
			// Each function gets this block as its owner, so its UpdateHardware can call back into
			// the update methods below. The optional StoreFunction argument gives its LED colour.
			base.StoreFunction( thresholdFn = new IconDesigner( "PSEThresh", nameToken, reasonCount, 0, this ), LedColourType.Yellow );
			base.StoreFunction( timeConstFn = new AssemblyStack( "PSETimeConst", nameToken, reasonCount, 0, this ) );
			base.StoreFunction( detectModeFn = new DuckingDetectorModeFunction( "PSEDetectMode", nameToken, reasonCount, 0, this ), LedColourType.Cyan );
			base.StoreFunction( depthFn = new DuckingSecondaryDepthFunction( "PSEDepth", nameToken, reasonCount, 0, this ), LedColourType.Red );
			base.StoreFunction( lpfFreqFn = new DuckingLowPassFrequencyFunction( "PSELpfFreq", nameToken, reasonCount, 0, this ) );
			base.StoreFunction( hpfFreqFn = new DuckingHighPassFrequencyFunction( "PSEHpfFreq", nameToken, reasonCount, 0, this ) );
			base.StoreFunction( duckOnFn = new DuckingOnFunction( "PSEDuckOn", nameToken, reasonCount, 0, this ) );
			base.StoreFunction( duckGainFn = new DuckingDepthFunction( "PSEDuckGain", nameToken, reasonCount, 0, this ) );
			base.StoreFunction( useExtKeyFn = new NetworkStack( "PSEUseExtKey", nameToken, reasonCount, 0, this ) );
			base.StoreFunction( extKeyDelayFn = new DuckingProcessDelayFunction( "PSEExtKeyDly", nameToken, reasonCount, 0, this ) );

			// Each solo helper registers its own solo function on this block and serves one
			// sidechain output of the process, chosen by the index constant.
			expanderSolo = new ClientDesigner( this, "PSEExpScSolo", expanderSoloLegends, PrimarySourceExpanderProcess.ExpanderSidechainOutputIndex );
			duckerSolo = new ClientDesigner( this, "PSEDuckScSolo", duckerSoloLegends, PrimarySourceExpanderProcess.DuckerSidechainOutputIndex );

			// These four functions start out invalid. duckerSolo must already exist, because its
			// SoloFn is reached here.
			duckOnFn.GenericAssignerFunction.SetValidity( false );
			duckGainFn.GenericAssignerFunction.SetValidity( false );
			duckerSolo.SoloFn.GenericAssignerFunction.SetValidity( false );
			extKeyDelayFn.GenericAssignerFunction.SetValidity( false );

			SelectDrive( "PrimarySourceExpanderIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends );

			base.AddResetFunction( "PrimarySourceExpanderReset" );

			// One cycle switch for the time constant, then one switch per enum value. For Medium
			// the switch is named after the function's Name plus ".Medium", takes the legends Med
			// and Medium, and gets Cyan from GetTimeConstantColour. The switches are not stored.
			new EnumToSwitch<PrimarySourceExpanderTimeConstant>( timeConstFn.GenericAssignerFunction.Id, timeConstFn.GenericAssignerFunction.Id.Name + ".Cycle", null, null, null, AssignerFunctionLocation.Here, null, null, null, true );

			foreach ( var tc in typeof( PrimarySourceExpanderTimeConstant ).GetEnumValues().Cast<PrimarySourceExpanderTimeConstant>() )
			{
				new EnumToSwitch<PrimarySourceExpanderTimeConstant>( timeConstFn.GenericAssignerFunction.Id, timeConstFn.GenericAssignerFunction.Name + "." + tc, timeConstantLegends[tc], tc, AssignerFunctionLocation.Here, GetTimeConstantColour( tc ), null, true );
			}

			// The detector mode follows the same pattern without colours, taking its legends from
			// detectorModeLegends.
			new EnumToSwitch<PrimarySourceExpanderDetectorMode>( detectModeFn.GenericAssignerFunction.Id, detectModeFn.GenericAssignerFunction.Id.Name + ".Cycle", null, null, null, AssignerFunctionLocation.Here, null, null, null, true );

			foreach ( var dm in typeof( PrimarySourceExpanderDetectorMode ).GetEnumValues().Cast<PrimarySourceExpanderDetectorMode>() )
			{
				new EnumToSwitch<PrimarySourceExpanderDetectorMode>( detectModeFn.GenericAssignerFunction.Id, detectModeFn.GenericAssignerFunction.Name + "." + dm, detectorModeLegends[dm], dm, AssignerFunctionLocation.Here, null, null, true );
			}


			base.AddGroupAwareFunction();

			// One meter function per MeterType, named "PSEMeter." plus the value and bound to the
			// index from GetMeterIndex. Each is kept in meterFunctions so RemoveIcon can refresh
			// them all.
			foreach ( PrimarySourceExpanderProcess.MeterType mt in typeof( PrimarySourceExpanderProcess.MeterType ).GetEnumValues())
			{
				SolutionList meterfn = new SolutionList( "PSEMeter." + mt.ToString(), nameToken, reasonCount, 0, this, null, PrimarySourceExpanderProcess.GetMeterIndex( mt ), DisplayAs.DisplayAsMeter );
				this.meterFunctions.Add( meterfn );
				base.StoreAssignerFunction( meterfn, GetMeterColour( mt ) );
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource( "PrimarySourceExpanderBlock" );

		/// <summary>
		/// Short and long display forms for each time constant. Every enum value needs an entry, or
		/// the indexer in the constructor throws KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<PrimarySourceExpanderTimeConstant, string[]> timeConstantLegends = new Dictionary<PrimarySourceExpanderTimeConstant, string[]>()
		{
			{ PrimarySourceExpanderTimeConstant.Slowest,	new[] {"Swst", "Slowest"} },
			{ PrimarySourceExpanderTimeConstant.Slow,	new[] {"Slow"} },
			{ PrimarySourceExpanderTimeConstant.Medium,	new[] {"Med", "Medium"} },
			{ PrimarySourceExpanderTimeConstant.Fast,	new[] {"Fast"} },
			{ PrimarySourceExpanderTimeConstant.Fastest,new[] {"Ftst", "Fastest"} }
		};

		/// <summary>
		/// The same rule holds here: a detector mode without an entry makes the constructor throw.
		/// </summary>
		private static readonly Dictionary<PrimarySourceExpanderDetectorMode, string[]> detectorModeLegends = new Dictionary<PrimarySourceExpanderDetectorMode, string[]>()
		{
			{ PrimarySourceExpanderDetectorMode.Peak,	new[] {"Peak"} },
			{ PrimarySourceExpanderDetectorMode.Rms,	new[] {"RMS"} }
		};


		private static readonly string[] expanderSoloLegends = new string[] { "Solo", "Sidechain Solo" };
		private static readonly string[] duckerSoloLegends = new string[] { "DkSo", "Duck Solo", "Ducker Sidechain Solo" };

		/// <summary>
		/// Medium gives Cyan, Fast and Fastest give Magenta, and any other value, such as Slowest
		/// or Slow, falls through to Green.
		/// </summary>
		private static LedColourType GetTimeConstantColour( PrimarySourceExpanderTimeConstant tc )
		{
			switch ( tc )
			{
				case PrimarySourceExpanderTimeConstant.Medium:
					return LedColourType.Cyan;

				case PrimarySourceExpanderTimeConstant.Fast:
				case PrimarySourceExpanderTimeConstant.Fastest:
					return LedColourType.Magenta;
			}

			return LedColourType.Green;
		}

		/// <summary>
		/// DuckerGainLn gives Red, ExpanderGain gives Yellow, and any other meter type gives
		/// Orange.
		/// </summary>
		private static LedColourType GetMeterColour( PrimarySourceExpanderProcess.MeterType mt )
		{
			switch ( mt )
			{
				case PrimarySourceExpanderProcess.MeterType.DuckerGainLn:
					return LedColourType.Red;
				case PrimarySourceExpanderProcess.MeterType.ExpanderGain:
					return LedColourType.Yellow;
			}
			return LedColourType.Orange;
		}

		/// <summary>
		/// Hands the same solo feed to both solo helpers. Each stores it for later solo-bus checks
		/// and refreshes its solo function.
		/// </summary>
		public void FormatPath( SoloBusToFeed soloFeed )
		{
			expanderSolo.BuildPath( soloFeed );
			duckerSolo.BuildPath( soloFeed );
		}

		/// <summary>
		/// Typed view of base.messageList. The as-cast yields null when it holds nothing of this
		/// type, and every update method treats null as having no process.
		/// </summary>
		private PrimarySourceExpanderProcess ExpanderProcess
		{
			get => base.messageList as PrimarySourceExpanderProcess;
			set => base.messageList = value;
		}

		public override int NumInputs => 2;

		/// <summary>
		/// Takes a process from the pool under cancelList, the lock every reader of ExpanderProcess
		/// uses.
		/// </summary>
		protected override void DisposeMenu()
		{
			lock (cancelList)
			{
				ExpanderProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.PrimarySourceExpanders.Allocate();
			}
		}

		/// <summary>
		/// Returns the process to the pool and clears the reference, so later updates and
		/// QuoteConfig see null and do nothing. A repeated call finds null and frees nothing.
		/// </summary>
		protected override void SaveFunction()
		{
			lock (cancelList)
			{
				if ( null != ExpanderProcess )
				{
					PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.PrimarySourceExpanders.Free( ExpanderProcess );
					ExpanderProcess = null;
				}
			}
		}

		public void RemoveIcon()
		{
			// Asks every meter function to refresh its source info.
			foreach ( var meterFn in this.meterFunctions )
			{
				meterFn.UpdateMeterSourceInfo();
			}
		}

		/// <summary>
		/// Writes the threshold as a float in dB. The methods below follow the same lock, check,
		/// copy and trace steps, one parameter each.
		/// </summary>
		public void ViewAssistant()
		{
			lock (cancelList)
			{
				if ( null != ExpanderProcess )
				{
					// The double-to-float narrowing can drop precision.
					ExpanderProcess.ThresholdDb = ( float ) thresholdFn.CurrentRealValue.RealValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateThreshold called for \"{base.Regularity} {base.Regular}\". Set DSP value ThresholdDb={ExpanderProcess.ThresholdDb}" );
				}
			}
		}

		public void SavePartition()
		{
			lock ( cancelList )
			{
				if ( null != ExpanderProcess )
				{
					// Enum values pass through unchanged, so Medium here becomes TimeConst Medium.
					ExpanderProcess.TimeConst = timeConstFn.CurrentEnumValue.EnumValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateTimeConstant called for \"{base.Regularity} {base.Regular}\". Set DSP value TimeConst={ExpanderProcess.TimeConst}" );
				}
			}
		}

		public void ViewLine()
		{
			lock ( cancelList )
			{
				if ( null != ExpanderProcess )
				{
					ExpanderProcess.DetectMode = detectModeFn.CurrentEnumValue.EnumValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateDetectorMode called for \"{base.Regularity} {base.Regular}\". Set DSP value DetectMode={ExpanderProcess.DetectMode}" );
				}
			}
		}

		public void ConnectComponent()
		{
			lock ( cancelList )
			{
				if ( null != ExpanderProcess )
				{
					ExpanderProcess.DepthDb = ( float ) depthFn.CurrentRealValue.RealValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateDepth called for \"{base.Regularity} {base.Regular}\". Set DSP value DepthDb={ExpanderProcess.DepthDb}" );
				}
			}
		}

		public void ToggleView()
		{
			lock ( cancelList )
			{
				if ( null != ExpanderProcess )
				{
					ExpanderProcess.LpfFreqHz = ( float ) lpfFreqFn.CurrentRealValue.RealValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateLpfFreq called for \"{base.Regularity} {base.Regular}\". Set DSP value LpfFreqHz={ExpanderProcess.LpfFreqHz}" );
				}
			}
		}

		public void ShowView()
		{
			lock ( cancelList )
			{
				if ( null != ExpanderProcess )
				{
					ExpanderProcess.HpfFreqHz = ( float ) hpfFreqFn.CurrentRealValue.RealValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateHpfFreq called for \"{base.Regularity} {base.Regular}\". Set DSP value HpfFreqHz={ExpanderProcess.HpfFreqHz}" );
				}
			}
		}

		public void ReplaceAction()
		{
			lock ( cancelList )
			{
				if (null != ExpanderProcess)
				{
					// Boolean state is copied as is. This function starts invalid in the
					// constructor, but its value is still forwarded.
					ExpanderProcess.DuckOn = duckOnFn.CurrentBoolValue.BoolValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateDuckOn called for \"{base.Regularity} {base.Regular}\". Set DSP value DuckOn={ExpanderProcess.DuckOn}" );
				}
			}
		}

		public void DisconnectDockingPane()
		{
			lock (cancelList)
			{
				if (null != ExpanderProcess)
				{
					ExpanderProcess.DuckGainDb = (float)duckGainFn.CurrentRealValue.RealValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateDuckGain called for \"{base.Regularity} {base.Regular}\". Set DSP value DuckGainDb={ExpanderProcess.DuckGainDb}" );
				}
			}
		}

		public void IncreasePartition()
		{ 
			lock(cancelList)
			{
				if (null != ExpanderProcess)
				{
					ExpanderProcess.UseExtKey = useExtKeyFn.CurrentBoolValue.BoolValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateUseExternalKey called for \"{base.Regularity} {base.Regular}\". Set DSP value UseExtKey={ExpanderProcess.UseExtKey}" );
				}
			}
		}

		public void IncreaseBookmark()
		{
			lock ( cancelList )
			{
				if ( null != ExpanderProcess )
				{
					// The int becomes a uint. In the default unchecked context a negative value
					// wraps, for example -1 becomes 4294967295.
					ExpanderProcess.ExtKeyDelay = (uint)extKeyDelayFn.CurrentIntValue;
					trace.TraceEvent( TraceEventType.Verbose, 0,
						$"UpdateExternalKeyDelay called for \"{base.Regularity} {base.Regular}\". Set DSP value ExtKeyDelay={ExpanderProcess.ExtKeyDelay}" );
				}
			}
		}

		private readonly ClientDesigner expanderSolo;
		private readonly ClientDesigner duckerSolo;
		private readonly IconDesigner thresholdFn;
		private readonly AssemblyStack timeConstFn;
		private readonly DuckingDetectorModeFunction detectModeFn;
		private readonly DuckingSecondaryDepthFunction depthFn;
		private readonly DuckingLowPassFrequencyFunction lpfFreqFn;
		private readonly DuckingHighPassFrequencyFunction hpfFreqFn;
		private readonly DuckingOnFunction duckOnFn;
		private readonly DuckingDepthFunction duckGainFn;
		private readonly NetworkStack useExtKeyFn;
		private readonly DuckingProcessDelayFunction extKeyDelayFn;
		private readonly List<GroupAwareMeterAssignerFunction> meterFunctions;

		/// <summary>
		/// Solo helper for one sidechain output of the owner's process. It owns a solo function
		/// with a momentary variant and answers slot and solo-bus queries for that output.
		/// </summary>
		private class ClientDesigner : TeltanexHelper
		{
			public ClientDesigner( ToolbarDictionary owner, string name, string[] legends, int outputIndex )
			{
				block = owner;
				this.outputIndex = outputIndex;
				// Uses the owner's Regularity and Regular, so the owner's base constructor must
				// already have run.
				block.StoreFunction( soloFn = new PluginDictionary( name, block.Regularity, block.Regular, 0, this,
					legends, null, null, false ), LedColourType.Cyan );
				// Adds a momentary variant named after the solo function plus ".Momentary". The
				// object is not kept.
				new LatchToMomentarySwitch( SoloFn.GenericAssignerFunction.Id, SoloFn.GenericAssignerFunction.Name + ".Momentary", true, null );
			}

			public FormatComponent CleanEditor => block.FormatComponent;
			public PluginDictionary SoloFn => soloFn;

			/// <summary>
			/// Reads the output slot for outputIndex under the owner's lock. The result is null
			/// while no process is allocated.
			/// </summary>
			public int? QuoteConfig()
			{
				int? result;
				lock (block.cancelList)
				{
					result = (block.ExpanderProcess)?.GetOutputSlot(outputIndex);
				}
				return result;
			}

			public void AllocateBuilder()
			{
				SoloFn.NavigateActivator();
			}

			public IPannerGains NavigateMemory()
			{
				// This helper never supplies panner gains.
				return null;
			}
			/// <summary>
			/// Checks the feed last given to BuildPath. Before any BuildPath call, soloFeed is
			/// still null.
			/// </summary>
			public bool OrderDeployment( AssignerRegularity nameToken, int reasonCount )
			{
				return SoloFeedHelpers.FeedsSoloBus(soloFeed, nameToken, reasonCount);
			}
			/// <summary>
			/// Stores the feed before refreshing, so any OrderDeployment call made during the
			/// refresh already sees the new feed.
			/// </summary>
			public void BuildPath(SoloBusToFeed feed)
			{
				soloFeed = feed;
				AllocateBuilder();
			}

			private readonly ToolbarDictionary block;
			private readonly int outputIndex;
			private SoloBusToFeed soloFeed;

			readonly PluginDictionary soloFn;
		}
	}
}
