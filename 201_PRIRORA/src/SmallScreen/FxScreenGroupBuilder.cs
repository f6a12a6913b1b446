using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders;
using PRIRORA.GraphicsAssignerLib;

namespace SmallScreen {
   /// <summary>
   /// Builds the effects-rack screen: one control group holding a child per rack type, and per mix
   /// a function group holding a child per rack type.
   /// </summary>
   internal class FxScreenGroupBuilder : GroupBuilder {
      public const string FxFunctionsGroupName = "SSFXFunctions";

      public FxScreenGroupBuilder() {
      }

      /// <summary>
      /// Uses the master regularity with regular 1 and index 0; the screen specifier below is taken
      /// from these same three values.
      /// </summary>
      public readonly static ControlGroupId FxScreenGroupId = new("SSFXScreen", AssignerRegularity.Master, 1, 0);

      /// <summary>
      /// Rack order here sets the order in which child control and function groups are added, and
      /// both builders loop over this one list so the two sides stay aligned.
      /// </summary>
      private static readonly EffectsRackType[] FxRackTypes = new[] {EffectsRackType.Tube, EffectsRackType.Fx3, EffectsRackType.URown, EffectsRackType.UGreen, EffectsRackType.UBlue, EffectsRackType.Opto, EffectsRackType.FET, EffectsRackType.Blue, EffectsRackType.Vox, EffectsRackType.Palladium, EffectsRackType.Precision3, EffectsRackType.Precision, EffectsRackType.Vision, EffectsRackType.Impact, EffectsRackType.Island, EffectsRackType.LayerBank2, EffectsRackType.LayerBank3, EffectsRackType.Sync, EffectsRackType.Alpine, EffectsRackType.Expanse, EffectsRackType.Motion, EffectsRackType.Chroma, EffectsRackType.GenR, EffectsRackType.GenU, EffectsRackType.Meteor, EffectsRackType.M2, EffectsRackType.M3, EffectsRackType.M4, EffectsRackType.Graves, EffectsRackType.Eros, EffectsRackType.Channel, EffectsRackType.Vapour, EffectsRackType.Convergence, EffectsRackType.ThreeSixty, EffectsRackType.Mainline, EffectsRackType.Thread, EffectsRackType.Chorus, EffectsRackType.Trem, EffectsRackType.Drift, EffectsRackType.Nova, EffectsRackType.Universe, EffectsRackType.McaHpf, EffectsRackType.McaLimiter, EffectsRackType.McaComp, EffectsRackType.Equiva, EffectsRackType.Equivii, EffectsRackType.Optimix, EffectsRackType.Prism, EffectsRackType.Analysis, EffectsRackType.Metering, EffectsRackType.CinetechCompression, EffectsRackType.CineRoomDelay, EffectsRackType.LargeRoomSimulator, EffectsRackType.GeminiEffect, EffectsRackType.Sweetening, EffectsRackType.FxVerb1, EffectsRackType.FxVerb2, EffectsRackType.VStrip, EffectsRackType.Vu, EffectsRackType.Couplink, EffectsRackType.VPlug, EffectsRackType.Flair, EffectsRackType.FlairSurround, EffectsRackType.QuadSurround, EffectsRackType.Music, EffectsRackType.Amek, EffectsRackType.AmekComp};
      protected override void BuildControlGroups() {
         BuildFxScreenControlGroup();
      }

      protected override void BuildFunctionGroups() {
         BuildFxFunctionGroups();
      }

      private void BuildFxScreenControlGroup() {
         // The "DSPDeallocated" control is added ahead of every rack child, matching the function
         // of the same name added to each mix group.
         ControlGroup fxScreenGroup = new ControlGroup( FxScreenGroupId)
                                   .AddControl("DSPDeallocated");

         ControlGroupSpecifier screenSpecifier = new( FxScreenGroupId.Regularity, FxScreenGroupId.Regular, FxScreenGroupId.Index);
         foreach (var rack in FxRackTypes) {
            fxScreenGroup.AddControlGroup(BuildRackControlGroup( rack, screenSpecifier));
         }
      }

      private void BuildFxFunctionGroups() {
         // One function group is built per mix specifier; with no mix specifiers no FX function
         // groups are created.
         var mixSpecifiers = GetFunctionGroupSpecifiers( AssignerRegularity.Mix);
         foreach (var mixSpecifier in mixSpecifiers) {
            var mixGroup = new FunctionGroup( mixSpecifier.ToFunctionGroupId( FxFunctionsGroupName))
                                                       .AddFunction("DSPDeallocated", AssignerRegularity.Mix, null, 0, AssignerFunctionLocation.Network);

            foreach (var rack in FxRackTypes) {
               mixGroup.AddFunctionGroup( BuildRackFunctionGroup( rack, mixSpecifier));
            }
         }
      }

      private ControlGroup BuildRackControlGroup( EffectsRackType rackType, ControlGroupSpecifier controlGroupSpecifier) {
         // Fx3 is routed to the auto BPM placeholder instead of the shared effects builder, so it
         // still appears when all racks are enumerated.
         return rackType == EffectsRackType.Fx3
            ? BuildAutoBpmControlGroup( controlGroupSpecifier)
            : SharedSmallScreenEffectsGroups.BuildControlGroup( rackType, controlGroupSpecifier);
      }

      private FunctionGroup BuildRackFunctionGroup( EffectsRackType rackType, FunctionGroupSpecifier groupSpecifier) {
         // Must make the same Fx3 choice as the control-group builder so both sides hold matching
         // children for every rack.
         return rackType == EffectsRackType.Fx3
            ? BuildAutoBpmFunctionGroup( groupSpecifier)
            : SharedSmallScreenEffectsGroups.BuildFunctionGroup( rackType, groupSpecifier);
      }

      private static ControlGroup BuildAutoBpmControlGroup( ControlGroupSpecifier controlGroupSpecifier) {
         // The placeholder control group is created with its id only and no controls.
         return new ControlGroup( controlGroupSpecifier.ToControlGroupId("FxAutoBpm"));
      }

      /// <summary>
      /// Futures Auto BPM Effect is not yet implemented - this is just a place holder for it to enumerate when looping over all effects.
      /// </summary>
      private static FunctionGroup BuildAutoBpmFunctionGroup( FunctionGroupSpecifier groupSpecifier) {
         return new EffectFunctionGroup( groupSpecifier.ToFunctionGroupId("FxAutoBpmFunctions"), EffectsRackType.Fx3);
      }
   }
}
