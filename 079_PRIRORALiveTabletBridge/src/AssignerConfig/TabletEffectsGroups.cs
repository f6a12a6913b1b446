/*
 * Maps each effects rack type to the assigner groups that describe it: a control group listing the
 * tablet's on-screen controls for that effect, and a function group listing the effect's
 * functions. Two public static dispatchers switch on EffectsRackType and hand off to one private
 * builder per effect. Where several enum values are variants of one effect, the dispatcher passes
 * the type on so a single builder can serve them all. Control ids are built by concatenating an
 * optional tablet instance prefix, "Fx", the effect name and a dotted control name; function
 * builders take no prefix. A type with no case yields null from either dispatcher, so callers must
 * check the result.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : AssignerGroups.GroupBuilder
    {
        /// <summary>
        /// Both overrides are empty, so nothing is built through the GroupBuilder overrides in this
        /// class; groups here come only from calls to the static BuildControlGroup and
        /// BuildFunctionGroup.
        /// </summary>
        protected override void BuildControlGroups() { }
        protected override void BuildFunctionGroups() { }

        /// <summary>
        /// Builds control groups for EffectsRackType. Defaults to no prefix, adds a prefix for tablet instances.
        /// </summary>
        /// <param name="type">EffectsRackType identifier</param>
        /// <param name="groupSpecifier">ControlGroupSpecifier</param>
        /// <param name="tabletInstancePrefix">Prefix of the tablet instance</param>
        /// <returns>Control groups</returns>
        public static AssignerGroups.ControlGroup BuildControlGroup(EffectsRackType type, AssignerGroups.ControlGroupSpecifier groupSpecifier, string tabletInstancePrefix = "")
        {
            // Dispatch is by exact enum value. Single-variant effects get a builder that fixes its
            // own name, as the AmpCab builder does with "FxAmpCab". The grouped cases pass type
            // along. A new EffectsRackType needs a case here and a matching one in
            // BuildFunctionGroup; without them both dispatchers return null for it.
            switch (type)
            {
                case EffectsRackType.AmpCab:
                    return BuildAmpCabControlGroup(groupSpecifier, tabletInstancePrefix);
                // Five AutoGain sizes share one builder, which puts the enum name into the prefix.
                // For example, AutoGain8 with prefix "T2" yields "T2FxAutoGain8", so each
                // variant's control ids stay distinct from the others.
                case EffectsRackType.AutoGain4:
                case EffectsRackType.AutoGain8:
                case EffectsRackType.AutoGain12:
				case EffectsRackType.AutoGain16:
				case EffectsRackType.AutoGain24:
					return BuildAutoGainControlGroup(groupSpecifier, type, tabletInstancePrefix);
                case EffectsRackType.AutoPan:
                    return BuildAutoPanControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.BassAmp:
                    return BuildBassAmpControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.Blitzer:
                    return BuildBlitzerControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.BusComp:
                    return BuildBusCompControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ChorusBandSplit:
                    return BuildChorusBandsplitControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ChorusGuitar:
                    return BuildChorusGuitarControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ChorusStereo:
                    return BuildChorusStereoControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ChorusVocal:
                    return BuildChorusVocalControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.DeEsser:
                    return BuildDeEsserControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.DeNoiser:
                    return BuildDeNoiserControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.DrawEQ:
                    return BuildDrawEqControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.DynamicEQ:
                // The three DynamicEQ values are grouped onto one builder, and type is forwarded
                // so that builder can tell the variants apart.
                case EffectsRackType.DynamicEQ2:
                case EffectsRackType.DynamicEQ1:
                    return BuildDynamicEqControlGroup(groupSpecifier, type, tabletInstancePrefix);
                case EffectsRackType.Enhancer:
                    return BuildEnhancerControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.FFTAnalyser:
                    return BuildFftAnalyserControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.FlangerBandsplit:
                    return BuildFlangerBandsplitControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.FlangerClassic:
                    return BuildFlangerClassicControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.FlangerEnvelope:
                    return BuildFlangerEnvelopeControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.FlangerPanning:
                    return BuildFlangerPanningControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.FuncGen:
                    return BuildFunctionGeneratorControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.Fusion:
                    return BuildFusionControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.GraphicEQ:
                    return BuildGraphEqControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.JellyfishPhaseScope:
                    return BuildJellyfishPhaseScopeControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ListenMicComp:
                    return BuildListenMicCompControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.LissajousPhaseScope:
                    return BuildLissajousPhaseScopeControlGroup(groupSpecifier, tabletInstancePrefix);
                // The three multi-tap delay values share a builder and forward type, in the same
                // way as the AutoGain and DynamicEQ groupings.
                case EffectsRackType.MultiTapDelay:
				case EffectsRackType.Multi4TapDelay:
				case EffectsRackType.Multi2TapDelay:
                    return BuildMultiTapDelayControlGroup(groupSpecifier, type, tabletInstancePrefix);
                case EffectsRackType.MultiBandComp:
                    return BuildMultiBandCompControlGroup(groupSpecifier, tabletInstancePrefix);
                // The MEQ sizes share one builder that receives type, so a new size added to the
                // enum also needs a case here before it is handled.
                case EffectsRackType.MEQ8:
                case EffectsRackType.MEQ16:
                case EffectsRackType.MEQ24:
                    return BuildMEqControlGroup(groupSpecifier, type, tabletInstancePrefix);
                case EffectsRackType.MultiFormatMonitoring:
                    return BuildMultiFormatMonitoringControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ParametricEQ:
                case EffectsRackType.Parametric6EQ:
                    return BuildParametricEqControlGroup(groupSpecifier, type, tabletInstancePrefix);
                case EffectsRackType.PhaserClassic:
                    return BuildPhaserClassicControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.PitchShifter:
                    return BuildPitchShifterControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.PrimarySourceExpander:
                    return BuildPrimarySourcerExpanderControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.RackGate:
                    return BuildRackGateControlGroup(groupSpecifier, tabletInstancePrefix);
                // All six ReverbHall variants go to one builder with type forwarded. The plain
                // Reverb value just below is a separate case with its own builder and no type
                // argument.
                case EffectsRackType.ReverbHall:
                case EffectsRackType.ReverbHallRecordingRoom:
                case EffectsRackType.ReverbHallStadium:
                case EffectsRackType.ReverbHallCathedral:
                case EffectsRackType.ReverbHallTight:
                case EffectsRackType.ReverbHallAmbient:
                    return BuildReverbHallControlGroup(groupSpecifier, type, tabletInstancePrefix);
                case EffectsRackType.Reverb:
                    return BuildLeVerbControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ReverbGated:
                    return BuildReverbGatedControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ReverbPlate:
                    return BuildReverbPlateControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.ReverbDegen:
                    return BuildReverbDegenControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.FENLEDEXMeter:
                    return BuildFenledexMeterControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.StereoMonitoring:
                    return BuildStereoMonitoringControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.SubSynth:
                    return BuildSubSynthControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.TapeEcho:
                    return BuildTapeEchoControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.TransferFunctionAnalyser:
                    return BuildTransferFunctionAnalyserControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.TransientShaper:
                    return BuildTransientShaperControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.PingPongDelay:
                    return BuildPingPongDelayControlGroup(groupSpecifier, tabletInstancePrefix);
                case EffectsRackType.VHD:
                    return BuildVhdControlGroup(groupSpecifier, tabletInstancePrefix);
                // These two cases use the fully qualified enum name, which denotes the same
                // EffectsRackType as the other cases, so matching works exactly as it does for
                // them.
                case PRIRORA.NetworkTypes.EffectsRackType.SimpleDelay:
                case PRIRORA.NetworkTypes.EffectsRackType.ShortSimpleDelay:
                    return BuildSimpleDelayControlGroup(groupSpecifier, type, tabletInstancePrefix);

                // Any type without a case, including an integer cast to the enum that names no
                // member, returns null rather than throwing. Callers must handle a missing group.
                default:
                    return null;
            }
        }

        /// <summary>
        /// These groups are different from normal FixedFunctions as the label only refers to the names of the effect, not the function
        /// As such they need bespoke functions to refer to function names seperately from the effect name
        /// </summary>
        /// <param name="type">EffectsRackType identifier</param>
        /// <param name="groupSpecifier">FunctionGroupSpecifier</param>
        /// <returns>Function group</returns>
        public static AssignerGroups.FunctionGroup BuildFunctionGroup(EffectsRackType type, AssignerGroups.FunctionGroupSpecifier groupSpecifier)
        {
			// Unlike the control dispatcher, this one takes no tablet prefix, so the function
			// names its builders add, such as AmpCabLow, carry no instance part. Checked case by
			// case, it handles the same set of types as BuildControlGroup.
			switch (type)
			{
				case EffectsRackType.AmpCab:
					return BuildAmpCabFunctionGroup(groupSpecifier);
				case EffectsRackType.AutoGain4:
				case EffectsRackType.AutoGain8:
				case EffectsRackType.AutoGain12:
				case EffectsRackType.AutoGain16:
				case EffectsRackType.AutoGain24:
					// As on the control side, the AutoGain sizes share one function builder and
					// forward type so the variant can be told apart.
					return BuildAutoGainFunctionGroup(groupSpecifier, type);
				case EffectsRackType.AutoPan:
					return BuildAutoPanFunctionGroup(groupSpecifier);
				case EffectsRackType.BassAmp:
					return BuildBassAmpFunctionGroup(groupSpecifier);
				case EffectsRackType.Blitzer:
					return BuildBlitzerFunctionGroup(groupSpecifier);
				case EffectsRackType.BusComp:
					return BuildBusCompFunctionGroup(groupSpecifier);
				case EffectsRackType.ChorusBandSplit:
					return BuildChorusBandsplitFunctionGroup(groupSpecifier);
				case EffectsRackType.ChorusGuitar:
					return BuildChorusGuitarFunctionGroup(groupSpecifier);
				case EffectsRackType.ChorusStereo:
					return BuildChorusStereoFunctionGroup(groupSpecifier);
				case EffectsRackType.ChorusVocal:
					return BuildChorusVocalFunctionGroup(groupSpecifier);
				case EffectsRackType.DeEsser:
					return BuildDeEsserFunctionGroup(groupSpecifier);
				case EffectsRackType.DeNoiser:
					return BuildDeNoiserFunctionGroup(groupSpecifier);
				case EffectsRackType.DrawEQ:
					return BuildDrawEqFunctionGroup(groupSpecifier);
				case EffectsRackType.DynamicEQ:
				case EffectsRackType.DynamicEQ2:
				case EffectsRackType.DynamicEQ1:
					return BuildDynamicEqFunctionGroup(groupSpecifier, type);
				case EffectsRackType.Enhancer:
					return BuildEnhancerFunctionGroup(groupSpecifier);
				case EffectsRackType.FFTAnalyser:
					return BuildFftAnalyserFunctionGroup(groupSpecifier);
				case EffectsRackType.FlangerBandsplit:
					return BuildFlangerBandsplitFunctionGroup(groupSpecifier);
				case EffectsRackType.FlangerClassic:
					return BuildFlangerClassicFunctionGroup(groupSpecifier);
				case EffectsRackType.FlangerEnvelope:
					return BuildFlangerEnvelopeFunctionGroup(groupSpecifier);
				case EffectsRackType.FlangerPanning:
					return BuildFlangerPanningFunctionGroup(groupSpecifier);
				case EffectsRackType.FuncGen:
					return BuildFunctionGeneratorFunctionGroup(groupSpecifier);
				case EffectsRackType.Fusion:
					return BuildFusionFunctionGroup(groupSpecifier);
				case EffectsRackType.GraphicEQ:
					return BuildGraphEqFunctionGroup(groupSpecifier);
				case EffectsRackType.JellyfishPhaseScope:
					return BuildJellyfishPhaseScopeFunctionGroup(groupSpecifier);
				case EffectsRackType.ListenMicComp:
					return BuildListenMicCompFunctionGroup(groupSpecifier);
				case EffectsRackType.LissajousPhaseScope:
					return BuildLissajousPhaseScopeFunctionGroup(groupSpecifier);
				// SimpleDelay appears at a different position here than in BuildControlGroup. Case
				// order has no effect, because each value matches exactly one case label.
				case EffectsRackType.SimpleDelay:
				case EffectsRackType.ShortSimpleDelay:
					return BuildSimpleDelayFunctionGroup(groupSpecifier, type);
				case EffectsRackType.MultiBandComp:
					return BuildMultiBandCompFunctionGroup(groupSpecifier);
				case EffectsRackType.MultiTapDelay:
				case EffectsRackType.Multi4TapDelay:
				case EffectsRackType.Multi2TapDelay:
					return BuildMultiTapDelayFunctionGroup(groupSpecifier, type);
				case EffectsRackType.MultiFormatMonitoring:
					return BuildMultiFormatMonitoringFunctionGroup(groupSpecifier);
				case EffectsRackType.MEQ8:
				case EffectsRackType.MEQ16:
				case EffectsRackType.MEQ24:
					return BuildMEqFunctionGroup(groupSpecifier, type);
				case EffectsRackType.ParametricEQ:
				case EffectsRackType.Parametric6EQ:
					return BuildParametricEqFunctionGroup(groupSpecifier, type);
				case EffectsRackType.PhaserClassic:
					return BuildPhaserClassicFunctionGroup(groupSpecifier);
				case EffectsRackType.PitchShifter:
					return BuildPitchShifterFunctionGroup(groupSpecifier);
				case EffectsRackType.PrimarySourceExpander:
					return BuildPrimarySourceExpanderFunctionGroup(groupSpecifier);
				case EffectsRackType.RackGate:
					return BuildRackGateFunctionGroup(groupSpecifier);
                case EffectsRackType.ReverbHall:
                case EffectsRackType.ReverbHallRecordingRoom:
                case EffectsRackType.ReverbHallStadium:
                case EffectsRackType.ReverbHallCathedral:
                case EffectsRackType.ReverbHallTight:
                case EffectsRackType.ReverbHallAmbient:
					return BuildReverbHallFunctionGroup(groupSpecifier, type);
				case EffectsRackType.Reverb:
					return BuildLeVerbFunctionGroup(groupSpecifier);
				case EffectsRackType.ReverbGated:
					return BuildReverbGatedFunctionGroup(groupSpecifier);
				case EffectsRackType.ReverbPlate:
					return BuildReverbPlateFunctionGroup(groupSpecifier);
				case EffectsRackType.ReverbDegen:
					return BuildReverbDegenFunctionGroup(groupSpecifier);
				case EffectsRackType.FENLEDEXMeter:
					return BuildFenledexMeterFunctionGroup(groupSpecifier);
				case EffectsRackType.StereoMonitoring:
					return BuildStereoMonitoringFunctionGroup(groupSpecifier);
				case EffectsRackType.SubSynth:
					return BuildSubSynthFunctionGroup(groupSpecifier);
				case EffectsRackType.TapeEcho:
					return BuildTapeEchoFunctionGroup(groupSpecifier);
				case EffectsRackType.TransientShaper:
					return BuildTransientShaperFunctionGroup(groupSpecifier);
				case EffectsRackType.TransferFunctionAnalyser:
					return BuildTransferFunctionAnalyserFunctionGroup(groupSpecifier);
				case EffectsRackType.PingPongDelay:
					return BuildPingPongDelayFunctionGroup(groupSpecifier);
				case EffectsRackType.VHD:
					return BuildVhdFunctionGroup(groupSpecifier);
				// As in the control dispatcher, an unhandled type returns null.
				default:
					return null;
			}
        }

		// --------------------------------------
		// Control groups
		// --------------------------------------
		#region Build Control Groups

		private static AssignerGroups.ControlGroup BuildAmpCabControlGroup(AssignerGroups.ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			// Only the tablet prefix varies and the effect name is fixed. With prefix "T2", every
			// control below starts with "T2FxAmpCab."; with the default prefix, they start with
			// "FxAmpCab.".
			string rackPrefix = tabletInstancePrefix + "FxAmpCab";

			// The group id comes from the specifier applied to the same prefix that names the
			// controls. Each of the eight amp parameters contributes a Bar control and a Display
			// control, 16 controls in all. The chain works because each AddControl returns a
			// ControlGroup that the next call extends.
			AssignerGroups.ControlGroup ampCabGroup = new AssignerGroups.ControlGroup(groupSpec.ToControlGroupId(rackPrefix))
				.AddControl(rackPrefix + ".PreGainBar")
				.AddControl(rackPrefix + ".PreGainDisplay")
				.AddControl(rackPrefix + ".BuzzBar")
				.AddControl(rackPrefix + ".BuzzDisplay")
				.AddControl(rackPrefix + ".PunchBar")
				.AddControl(rackPrefix + ".PunchDisplay")
				.AddControl(rackPrefix + ".CrunchBar")
				.AddControl(rackPrefix + ".CrunchDisplay")
				.AddControl(rackPrefix + ".DriveBar")
				.AddControl(rackPrefix + ".DriveDisplay")
				.AddControl(rackPrefix + ".LowBar")
				.AddControl(rackPrefix + ".LowDisplay")
				.AddControl(rackPrefix + ".HighBar")
				.AddControl(rackPrefix + ".HighDisplay")
				.AddControl(rackPrefix + ".PostGainBar")
				.AddControl(rackPrefix + ".PostGainDisplay")
				;
			// The returned group holds controls directly and no nested groups, unlike the
			// two-level AutoGain layout below.
			return ampCabGroup;
		}

        private static AssignerGroups.ControlGroup BuildAutoGainControlGroup(AssignerGroups.ControlGroupSpecifier groupSpec, EffectsRackType type, string tabletInstancePrefix)
		{
			// The name comes from the enum member's name, so renaming an AutoGain member changes
			// every control id built here. For example, AutoGain12 with the default prefix gives
			// "FxAutoGain12".
			string rackPrefix = tabletInstancePrefix + "Fx" + type.ToString();

			// The outer group takes the bare prefix as its id. It holds a ".Control" child with
			// the controls shared across channels: overall gain, the two group controls, and
			// attack and release, each knob paired with its display.
			AssignerGroups.ControlGroup autoGainGroup = new AssignerGroups.ControlGroup(groupSpec.ToControlGroupId(rackPrefix))
					.AddControlGroup(new AssignerGroups.ControlGroup(groupSpec.ToControlGroupId(rackPrefix + ".Control"))
						.AddControl(rackPrefix + ".Gain")
						.AddControl(rackPrefix + ".GainDisplay")
						.AddControl(rackPrefix + ".Group1")
						.AddControl(rackPrefix + ".Group2")
						.AddControl(rackPrefix + ".Attack")
						.AddControl(rackPrefix + ".AttackDisplay")
						.AddControl(rackPrefix + ".Release")
						.AddControl(rackPrefix + ".ReleaseDisplay")
					);

			// Per-channel controls go into a separate ".Panel" child group, which the loop below
			// fills before it is attached to the outer group.
			AssignerGroups.ControlGroup autoGainChannelsGroup =
				new AssignerGroups.ControlGroup(groupSpec.ToControlGroupId(rackPrefix + ".Panel"));

			// The bound is fixed at 12 and does not depend on type, so every AutoGain variant gets
			// channels 1 to 12. Despite its name, channelCount is a one-based channel number.
			for (int channelCount = 1; channelCount <= 12; channelCount++)
			{
				// Each channel adds six controls, so the panel ends up with 72. For channel 3, the
				// names end ".C3Title", ".Meter3", ".Weight3", ".Weight3Display", ".In3" and
				// ".Mute3". Note that the number comes after the C but before Title, and before
				// Display on Weight.
				autoGainChannelsGroup
					.AddControl(rackPrefix + ".C" + channelCount.ToString() + "Title")
					.AddControl(rackPrefix + ".Meter" + channelCount.ToString())
					.AddControl(rackPrefix + ".Weight" + channelCount.ToString())
					.AddControl(rackPrefix + ".Weight" + channelCount.ToString() + "Display")
					.AddControl(rackPrefix + ".In" + channelCount.ToString())
					.AddControl(rackPrefix + ".Mute" + channelCount.ToString())
					;
			}
			// Attaching after the loop hands over the filled panel. The outer group then holds the
			// Control and Panel children and no controls of its own.
			autoGainGroup.AddControlGroup(autoGainChannelsGroup);
			return autoGainGroup;
		}
		#endregion

		// --------------------------------------
		// Function groups
		// --------------------------------------
		#region Build FixedFunction Groups

		/// <summary>
		/// These groups are different from normal FixedFunctions as the label only refers to the names of the effect, not the function
		/// As such they needs specified ident
		/// e.g EffectName :: AmpCab -> function group ::AmpCabLow
		/// </summary>
		private static AssignerGroups.FunctionGroup BuildAmpCabFunctionGroup(AssignerGroups.FunctionGroupSpecifier groupSpec)
		{
			// The static helper takes a new EffectFunctionGroup, tagged with AmpCab and given an
			// id derived from "FxAmpCabFunctions", together with a first function name and its
			// location. It returns a FunctionGroup, on which the remaining AddFunction calls are
			// chained. Function names join the effect name to the same eight parameter names used
			// by the AmpCab control group, and each is placed at
			// AssignerFunctionLocation.AudioServer.
			AssignerGroups.FunctionGroup ampCabGroup = GroupBuilderNetworkLocationHelpers.AddFunction(
				new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxAmpCabFunctions"), EffectsRackType.AmpCab), "AmpCabPreGain", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabPreGain", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabBuzz", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabBuzz", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabPunch", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabPunch", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabCrunch", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabCrunch", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabDrive", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabDrive", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabLow", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabLow", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabHigh", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabHigh", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabPostGain", location: AssignerFunctionLocation.AudioServer)
				.AddFunction("AmpCabPostGain", location: AssignerFunctionLocation.AudioServer)
				;
			// No tablet prefix enters these names, so the result depends only on what groupSpec
			// carries, not on which tablet instance asked for it.
			return ampCabGroup;
		}
		#endregion		
	}
}
