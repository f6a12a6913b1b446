/*
 * Builds the small-screen effects assignments: one control group for the console and one function
 * group for each rack-object specifier. Each starts with a DSPDeallocated entry and holds one
 * child group for every rack type in FxRackTypes. BuildControlGroups and BuildFunctionGroups each
 * hand off to one private builder. Both builders send every rack type through a selector that
 * routes AutoBpm to local placeholder builders and every other type to
 * SharedSmallScreenEffectsGroups. The two sides walk the same array in the same order, so control
 * and function children line up by rack type.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders;
using PRIRORA.GraphicsAssignerLib;

namespace SmallScreen {
   internal class FxScreenGroupBuilder : GroupBuilder {
      /// <summary>
      /// Base name for every per-rack-object function group; each specifier turns it into its own
      /// group id.
      /// </summary>
      public const string FxFunctionsGroupName = "SSFXFunctions";

      public FxScreenGroupBuilder() {
      }

      /// <summary>
      /// Uses the console regularity with regular 1 and index 0; the screen specifier below is taken
      /// from these same three values.
      /// </summary>
      public readonly static ControlGroupId FxScreenGroupId = new("SSFXScreen", AssignerRegularity.PerConsole, 1, 0);

      /// <summary>
      /// The order here sets the order of child groups on both the control and function sides.
      /// AutoBpm is listed so it is enumerated with the others, but the placeholder builders below
      /// handle it. Any other type added here goes to the shared builder unless both selectors
      /// special-case it.
      /// </summary>
      private static readonly EffectsRackType[] FxRackTypes = new[] {EffectsRackType.Parametric6EQ, EffectsRackType.AutoBpm, EffectsRackType.ParametricEQ, EffectsRackType.PingPongDelay, EffectsRackType.TapeEcho, EffectsRackType.MultiTapDelay, EffectsRackType.Multi4TapDelay, EffectsRackType.Multi2TapDelay, EffectsRackType.SimpleDelay, EffectsRackType.ShortSimpleDelay, EffectsRackType.AutoGain4, EffectsRackType.AutoGain8, EffectsRackType.AutoGain12, EffectsRackType.AutoGain16, EffectsRackType.AutoGain24, EffectsRackType.DrawEQ, EffectsRackType.GraphicEQ, EffectsRackType.MEQ8, EffectsRackType.MEQ16, EffectsRackType.MEQ24, EffectsRackType.DeEsser, EffectsRackType.Reverb, EffectsRackType.BusComp, EffectsRackType.BassAmp, EffectsRackType.AmpCab, EffectsRackType.ReverbDegen, EffectsRackType.FuncGen, EffectsRackType.ChorusVocal, EffectsRackType.ChorusStereo, EffectsRackType.ChorusGuitar, EffectsRackType.ChorusBandSplit, EffectsRackType.PhaserClassic, EffectsRackType.FlangerClassic, EffectsRackType.FlangerEnvelope, EffectsRackType.FlangerBandsplit, EffectsRackType.FlangerPanning, EffectsRackType.DynamicEQ, EffectsRackType.DynamicEQ2, EffectsRackType.DynamicEQ1, EffectsRackType.LissajousPhaseScope, EffectsRackType.JellyfishPhaseScope, EffectsRackType.RackGate, EffectsRackType.MultiBandComp, EffectsRackType.ReverbGated, EffectsRackType.ReverbPlate, EffectsRackType.ReverbHall, EffectsRackType.ReverbHallAmbient, EffectsRackType.ReverbHallCathedral, EffectsRackType.ReverbHallRecordingRoom, EffectsRackType.ReverbHallStadium, EffectsRackType.ReverbHallTight, EffectsRackType.DeNoiser, EffectsRackType.ListenMicComp, EffectsRackType.PitchShifter, EffectsRackType.VHD, EffectsRackType.TransientShaper, EffectsRackType.Enhancer, EffectsRackType.FFTAnalyser, EffectsRackType.StereoMonitoring, EffectsRackType.MultiFormatMonitoring, EffectsRackType.FENLEDEXMeter, EffectsRackType.SubSynth, EffectsRackType.AutoPan, EffectsRackType.TransferFunctionAnalyser, EffectsRackType.SignalDetector, EffectsRackType.Blitzer, EffectsRackType.PrimarySourceExpander};
      protected override void BuildControlGroups() {
         BuildFxScreenControlGroup();
      }

      protected override void BuildFunctionGroups() {
         BuildFxFunctionGroups();
      }

      private void BuildFxScreenControlGroup() {
         // The screen group starts with a DSPDeallocated control, which matches the DSPDeallocated
         // function added to each function group below.
         ControlGroup fxScreenGroup = new ControlGroup( FxScreenGroupId)
                                   .AddControl("DSPDeallocated");

         // Every rack control group is built with this one specifier, copied from the screen id's
         // regularity, regular and index, so all racks share the per-console scope.
         ControlGroupSpecifier screenSpecifier = new( FxScreenGroupId.Regularity, FxScreenGroupId.Regular, FxScreenGroupId.Index);
         foreach (var rack in FxRackTypes) {
            fxScreenGroup.AddControlGroup(BuildRackControlGroup( rack, screenSpecifier));
         }
      }

      private void BuildFxFunctionGroups() {
         // Unlike the control side, the whole function tree is repeated for each per-rack-object
         // specifier; if there are none, no function groups are built.
         var mixSpecifiers = GetFunctionGroupSpecifiers( AssignerRegularity.PerRackObject);
         foreach (var mixSpecifier in mixSpecifiers) {
            // The DSPDeallocated function uses the per-rack-object regularity with a null argument
            // and zero, and it is placed on the audio server.
            var mixGroup = new FunctionGroup( mixSpecifier.ToFunctionGroupId( FxFunctionsGroupName))
                                                       .AddFunction("DSPDeallocated", AssignerRegularity.PerRackObject, null, 0, AssignerFunctionLocation.AudioServer);

            foreach (var rack in FxRackTypes) {
               mixGroup.AddFunctionGroup( BuildRackFunctionGroup( rack, mixSpecifier));
            }
         }
      }

      private ControlGroup BuildRackControlGroup( EffectsRackType rackType, ControlGroupSpecifier controlGroupSpecifier) {
         // AutoBpm is the only type kept out of the shared builder. BuildRackFunctionGroup below
         // makes the same split, so the two tests must change together.
         return rackType == EffectsRackType.AutoBpm
            ? BuildAutoBpmControlGroup( controlGroupSpecifier)
            : SharedSmallScreenEffectsGroups.BuildControlGroup( rackType, controlGroupSpecifier);
      }

      private FunctionGroup BuildRackFunctionGroup( EffectsRackType rackType, FunctionGroupSpecifier groupSpecifier) {
         return rackType == EffectsRackType.AutoBpm
            ? BuildAutoBpmFunctionGroup( groupSpecifier)
            : SharedSmallScreenEffectsGroups.BuildFunctionGroup( rackType, groupSpecifier);
      }

      private static ControlGroup BuildAutoBpmControlGroup( ControlGroupSpecifier controlGroupSpecifier) {
         // The group gets an id but no controls, so AutoBpm adds an empty child to the screen
         // group.
         return new ControlGroup( controlGroupSpecifier.ToControlGroupId("FxAutoBpm"));
      }

      /// <summary>
      /// Futures Auto BPM Effect is not yet implemented - this is just a place holder for it to enumerate when looping over all effects.
      /// </summary>
      private static FunctionGroup BuildAutoBpmFunctionGroup( FunctionGroupSpecifier groupSpecifier) {
         // The group is tagged with AutoBpm but given no functions, so it only fills its slot in
         // the rack loop.
         return new EffectFunctionGroup( groupSpecifier.ToFunctionGroupId("FxAutoBpmFunctions"), EffectsRackType.AutoBpm);
      }
   }
}
