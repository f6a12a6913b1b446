/*
 * Builds the insert effect selector for every path regularity with two inserts, and the extra
 * per-rack functions for an insert rack type. CloseDeployment collects the function-group
 * specifiers of those regularities into one array. It passes them, three shared values from
 * MemoryTypeDriveConverter and a table from rack type to function name to a new
 * InsertEffectGroupSelector. FreeGroup reads the rack type, regularity and regular from its event
 * arguments and creates the matching tap tempo, cycle or momentary switch functions. Neither
 * method keeps the objects it creates, so any lasting effect comes from their constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.TempoTapTimer;
using PRIRORA.UIConfig;

namespace SmallScreen
{
	/// <summary>
	/// This group builder creates the insert effect group selector for paths with two inserts.
	///
	/// It maps each <see cref="EffectsRackType"/> to its "ControlTilePathEncodersFunctions.Ins" function,
	/// used to jump to the effect page according to the control encoder.
	/// It also adds the extra functions (tap tempo, cycle switches, momentary switches) of some insert rack types.
	///</summary>		
	internal partial class PaneTokenDriveConverter : GroupBuilder
	{
		#region Methods

		private void CloseDeployment( )
		{
			// The regularities are first filtered by HasTwoInserts, and SelectMany then flattens
			// each one's specifiers into a single array. If no regularity has two inserts, the
			// selector still gets built with an empty array. The dictionary is filled by
			// collection-initializer Add calls, so listing a rack type twice throws
			// ArgumentException here. Function names need not match the enum member names; for
			// example, TransientShaper maps to "Ins.TShaper" and ChorusBandSplit maps to
			// "Ins.BSChorus".
			new InsertEffectGroupSelector( PRIRORA.UIConfig.PathRegularityConfig.AllPathRegularities.Where( x => PathRegularityConfig.HasTwoInserts( x ) ).SelectMany( x => GetFunctionGroupSpecifiers( x ) ).ToArray( ), MemoryTypeDriveConverter.queryInitialized, MemoryTypeDriveConverter.handlerInstance, "ControlTilePathEncodersFunctions.InsertPage", "EffectGroup", MemoryTypeDriveConverter.nameAvailable, new Dictionary<EffectsRackType, String>( )
			{
				{EffectsRackType.NoType, "ControlTilePathEncodersFunctions.Ins.NoEffect"},
				{EffectsRackType.DynamicEQ, "ControlTilePathEncodersFunctions.Ins.DynamicEQ"},
				{EffectsRackType.DynamicEQ2, "ControlTilePathEncodersFunctions.Ins.DynamicEQ2"},
				{EffectsRackType.DynamicEQ1, "ControlTilePathEncodersFunctions.Ins.DynamicEQ1"},
				{EffectsRackType.AutoGain4, "ControlTilePathEncodersFunctions.Ins.AutoGain4"},
				{EffectsRackType.AutoGain8, "ControlTilePathEncodersFunctions.Ins.AutoGain8"},
				{EffectsRackType.AutoGain12, "ControlTilePathEncodersFunctions.Ins.AutoGain12"},
				{EffectsRackType.AutoGain16, "ControlTilePathEncodersFunctions.Ins.AutoGain16"},
				{EffectsRackType.AutoGain24, "ControlTilePathEncodersFunctions.Ins.AutoGain24"},
				{EffectsRackType.FFTAnalyser, "ControlTilePathEncodersFunctions.Ins.FPPO"},
				{EffectsRackType.RackGate, "ControlTilePathEncodersFunctions.Ins.RackGate"},
				{EffectsRackType.ReverbDegen, "ControlTilePathEncodersFunctions.Ins.DegenerativeReverb"},
				{EffectsRackType.FuncGen, "ControlTilePathEncodersFunctions.Ins.FuncGen"},

				{EffectsRackType.ReverbHall, "ControlTilePathEncodersFunctions.Ins.ReverbHall"},
				{EffectsRackType.ReverbHallRecordingRoom, "ControlTilePathEncodersFunctions.Ins.ReverbHallRecordingRoom"},
				{EffectsRackType.ReverbHallStadium, "ControlTilePathEncodersFunctions.Ins.ReverbHallStadium"},
				{EffectsRackType.ReverbHallCathedral, "ControlTilePathEncodersFunctions.Ins.ReverbHallCathedral"},
				{EffectsRackType.ReverbHallTight, "ControlTilePathEncodersFunctions.Ins.ReverbHallTight"},
				{EffectsRackType.ReverbHallAmbient, "ControlTilePathEncodersFunctions.Ins.ReverbHallAmbient"},

				{EffectsRackType.ReverbGated, "ControlTilePathEncodersFunctions.Ins.GatedReverb"},
				{EffectsRackType.Reverb, "ControlTilePathEncodersFunctions.Ins.LeVerb"},
				{EffectsRackType.ReverbPlate, "ControlTilePathEncodersFunctions.Ins.PlateVerb"},
				{EffectsRackType.GraphicEQ, "ControlTilePathEncodersFunctions.Ins.GEQ"},

				{EffectsRackType.MEQ8, "ControlTilePathEncodersFunctions.Ins.MEQ8"},
				{EffectsRackType.MEQ16, "ControlTilePathEncodersFunctions.Ins.MEQ16"},
				{EffectsRackType.MEQ24, "ControlTilePathEncodersFunctions.Ins.MEQ24"},
				{EffectsRackType.DrawEQ, "ControlTilePathEncodersFunctions.Ins.DrawEQ"},
				{EffectsRackType.ParametricEQ, "ControlTilePathEncodersFunctions.Ins.ParametricEQ"},
				{EffectsRackType.Parametric6EQ, "ControlTilePathEncodersFunctions.Ins.Parametric6EQ"},

				{EffectsRackType.SimpleDelay, "ControlTilePathEncodersFunctions.Ins.SimpleDelay"},
				{EffectsRackType.ShortSimpleDelay, "ControlTilePathEncodersFunctions.Ins.ShortSimpleDelay"},
				{EffectsRackType.MultiTapDelay, "ControlTilePathEncodersFunctions.Ins.MultiTapDelay"},
				{EffectsRackType.Multi4TapDelay, "ControlTilePathEncodersFunctions.Ins.Multi4TapDelay"},
				{EffectsRackType.Multi2TapDelay, "ControlTilePathEncodersFunctions.Ins.Multi2TapDelay"},
				{EffectsRackType.BusComp, "ControlTilePathEncodersFunctions.Ins.BusComp"},
				{EffectsRackType.TransientShaper, "ControlTilePathEncodersFunctions.Ins.TShaper"},
				{EffectsRackType.DeEsser, "ControlTilePathEncodersFunctions.Ins.DeEsser"},
				
				{EffectsRackType.ChorusBandSplit, "ControlTilePathEncodersFunctions.Ins.BSChorus"},
				{EffectsRackType.ChorusGuitar, "ControlTilePathEncodersFunctions.Ins.GuitarChorus"},
				{EffectsRackType.ChorusStereo, "ControlTilePathEncodersFunctions.Ins.StereoChorus"},
				{EffectsRackType.ChorusVocal, "ControlTilePathEncodersFunctions.Ins.VocalChorus"},

				{EffectsRackType.FlangerBandsplit, "ControlTilePathEncodersFunctions.Ins.BSFlanger"},
				{EffectsRackType.FlangerClassic, "ControlTilePathEncodersFunctions.Ins.ClassicFlanger"},
				{EffectsRackType.FlangerEnvelope, "ControlTilePathEncodersFunctions.Ins.EnvelopeFlanger"},
				{EffectsRackType.FlangerPanning, "ControlTilePathEncodersFunctions.Ins.PanningFlanger"},

				{EffectsRackType.PhaserClassic, "ControlTilePathEncodersFunctions.Ins.ClassicPhaser"},
				{EffectsRackType.DeNoiser, "ControlTilePathEncodersFunctions.Ins.DeNoiser"},
				{EffectsRackType.PitchShifter, "ControlTilePathEncodersFunctions.Ins.PitchShifter"},
				{EffectsRackType.VHD, "ControlTilePathEncodersFunctions.Ins.VHD"},
				{EffectsRackType.Enhancer, "ControlTilePathEncodersFunctions.Ins.Enhancer"},
				{EffectsRackType.ListenMicComp, "ControlTilePathEncodersFunctions.Ins.LMC"},


				{EffectsRackType.MultiBandComp, "ControlTilePathEncodersFunctions.Ins.MultiBandComp"},
				{EffectsRackType.FENLEDEXMeter, "ControlTilePathEncodersFunctions.Ins.FenledexMeter"},
				{EffectsRackType.LissajousPhaseScope, "ControlTilePathEncodersFunctions.Ins.LissajousPhaseScope"},
				{EffectsRackType.JellyfishPhaseScope, "ControlTilePathEncodersFunctions.Ins.JellyfishPhaseScope"},
				{EffectsRackType.AmpCab, "ControlTilePathEncodersFunctions.Ins.AmpCab"},
				{EffectsRackType.BassAmp, "ControlTilePathEncodersFunctions.Ins.BassAmp"},
				{EffectsRackType.TapeEcho, "ControlTilePathEncodersFunctions.Ins.TapeEcho"},
				{EffectsRackType.PingPongDelay, "ControlTilePathEncodersFunctions.Ins.PingPongDelay"},
				{EffectsRackType.StereoMonitoring, "ControlTilePathEncodersFunctions.Ins.StereoMonitoring"},
				{EffectsRackType.MultiFormatMonitoring, "ControlTilePathEncodersFunctions.Ins.MultiFormatMonitoring"},
				

				{EffectsRackType.AutoBpm, "ControlTilePathEncodersFunctions.Ins.AutoBpm"},
				
				{EffectsRackType.SubSynth, "ControlTilePathEncodersFunctions.Ins.SubSynth"},

				{EffectsRackType.AutoPan, "ControlTilePathEncodersFunctions.Ins.AutoPan"},
				{EffectsRackType.TransferFunctionAnalyser, "ControlTilePathEncodersFunctions.Ins.TfAnalyser"},
				{EffectsRackType.SignalDetector, "ControlTilePathEncodersFunctions.Ins.SignalDetector"},

				{EffectsRackType.Blitzer, "ControlTilePathEncodersFunctions.Ins.Blitzer"},
				{EffectsRackType.PrimarySourceExpander, "ControlTilePathEncodersFunctions.Ins.PSE"},
			} );
		}

		/// <summary>
		/// Has an event-handler signature and ignores sender. Each rack type is tested in its own
		/// if, but args.RackType holds one value, so at most one block runs. A rack type with no
		/// block, such as DynamicEQ, gets no extra functions. Every function is tied to
		/// args.Regularity and args.Regular at AssignerFunctionLocation.Here.
		/// </summary>
		private void FreeGroup( Object sender, InsertRackObjectBuilder.InsertRackObjectBuilderEventArgs args )
		{
			// One label array is shared by every tap tempo function created in this call.
			var tempoTap = new string[] { "Tempo" };
			// BEG tap tempo buttons
			if ( args.RackType == EffectsRackType.SimpleDelay )
			{
				// Single-delay effects use index 0. The multi-tap delays below number their taps
				// from 1.
				new TempoTapFunction( "TapTempoFunction.SimpleDelayDelayTime", args.Regularity, args.Regular, 0, tempoTap, "SimpleDelayDelayTime", AssignerFunctionLocation.Here );
			}
			if ( args.RackType == EffectsRackType.ShortSimpleDelay )
			{
				new TempoTapFunction( "TapTempoFunction.ShortSimpleDelayDelayTime", args.Regularity, args.Regular, 0, tempoTap, "ShortSimpleDelayDelayTime", AssignerFunctionLocation.Here );
			}
			if ( args.RackType == EffectsRackType.MultiTapDelay )
			{
				// Creates six functions with the same name and target, differing only in index.
				// For example, i = 3 targets the third tap's MultiTapDelayDelayTime. The loop
				// bound has to match the effect's tap count.
				for ( Int32 i = 1; i <= 6; i++ )
				{
					new TempoTapFunction( "TapTempoFunction.MultiTapDelayDelayTime", args.Regularity, args.Regular, i, tempoTap, "MultiTapDelayDelayTime", AssignerFunctionLocation.Here );
				}
			}

			if ( args.RackType == EffectsRackType.Multi4TapDelay )
			{
				// Same pattern as the six-tap delay, but with indices 1 to 4.
				for ( Int32 i = 1; i <= 4; i++ )
				{
					new TempoTapFunction( "TapTempoFunction.Multi4TapDelayDelayTime", args.Regularity, args.Regular, i, tempoTap, "Multi4TapDelayDelayTime", AssignerFunctionLocation.Here );
				}
			}
			if ( args.RackType == EffectsRackType.Multi2TapDelay )
			{
				// Same pattern again, with indices 1 and 2 only.
				for ( Int32 i = 1; i <= 2; i++ )
				{
					new TempoTapFunction( "TapTempoFunction.Multi2TapDelayDelayTime", args.Regularity, args.Regular, i, tempoTap, "Multi2TapDelayDelayTime", AssignerFunctionLocation.Here );
				}
			}
			// END tap tempo buttons

			// BEG reverb
			if ( args.RackType == EffectsRackType.ReverbHall )
			{
				// The only enum switch here that gets a label pair and null for both trailing
				// arguments. The BusComp switches do the opposite, passing no labels and an
				// explicit value list.
				new EnumToSwitch<ReverbHallERType>( new NetworkFunctionId( "ReverbHallERType", args.Regularity, args.Regular, 0, AssignerFunctionLocation.Here ), "ReverbHallERTypeCycle", new string[] { "ER", "ER Type" }, null, null );
			}
			// END reverb

			// BEG PingPongDelay
			if ( args.RackType == EffectsRackType.PingPongDelay )
			{
				new TempoTapFunction( "TapTempoFunction.PingPongDelayDelayTime", args.Regularity, args.Regular, 0, tempoTap, "PingPongDelayDelayTime", AssignerFunctionLocation.Here );
			}
			// END PingPongDelay

			// BEG TapeEcho
			if ( args.RackType == EffectsRackType.TapeEcho )
			{
				new TempoTapFunction( "TapTempoFunction.TapeEchoTime", args.Regularity, args.Regular, 0, tempoTap, "TapeEchoTime", AssignerFunctionLocation.Here );
			}
			// END TapeEcho

			// BEG BusComp
			if ( args.RackType == EffectsRackType.BusComp )
			{
				// Enum.GetValues returns the members sorted by their underlying values. That
				// sorted order is the list each switch receives, so reordering enum values changes
				// the cycle. The attack, release and ratio switches all use index 0 and differ
				// only in the enum type and function names.
				new EnumToSwitch<BusCompAttack>( new NetworkFunctionId( "BusCompAttack", args.Regularity, args.Regular, 0, AssignerFunctionLocation.Here ), "BusCompCycleAttack", null, Enum.GetValues( typeof( BusCompAttack ) ).Cast<BusCompAttack>( ).ToList( ) );
				new EnumToSwitch<BusCompRelease>( new NetworkFunctionId( "BusCompRelease", args.Regularity, args.Regular, 0, AssignerFunctionLocation.Here ), "BusCompCycleRelease", null, Enum.GetValues( typeof( BusCompRelease ) ).Cast<BusCompRelease>( ).ToList( ) );
				new EnumToSwitch<BusCompRatio>( new NetworkFunctionId( "BusCompRatio", args.Regularity, args.Regular, 0, AssignerFunctionLocation.Here ), "BusCompCycleRatio", null, Enum.GetValues( typeof( BusCompRatio ) ).Cast<BusCompRatio>( ).ToList( ) );
			}
			// END BusComp


			if ( args.RackType == EffectsRackType.StereoMonitoring )
			{
				// The two monitoring branches differ only in their name prefix. Both pass the same
				// trailing true flag and index 0.
				new LatchToMomentarySwitch( "StereoMonitoringInvertLeft", args.Regularity, args.Regular, 0, "Momentary.StereoMonitoringInvertLeft", AssignerFunctionLocation.Here, true );
			}

			if ( args.RackType == EffectsRackType.MultiFormatMonitoring )
			{
				new LatchToMomentarySwitch( "MultiFormatMonitoringInvertLeft", args.Regularity, args.Regular, 0, "Momentary.MultiFormatMonitoringInvertLeft", AssignerFunctionLocation.Here, true );
			}

			if ( args.RackType == EffectsRackType.AutoPan )
			{
				// AutoPan reuses the tap tempo pattern at index 0 to drive AutoPanDelayTime.
				new TempoTapFunction( "TapTempoFunction.AutoPanDelayTime", args.Regularity, args.Regular, 0, tempoTap, "AutoPanDelayTime", AssignerFunctionLocation.Here );
			}

			
		}
		#endregion
	}
}
