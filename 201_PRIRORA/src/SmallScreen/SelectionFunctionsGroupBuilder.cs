/*
 * Adds no control or function groups of its own: both of those overrides are empty, and only the
 * selection-function step does work. Each selection first gathers function-group specifiers by
 * filtering PathRegularityConfig.AllPathRegularities and flattening the specifiers of every
 * matching regularity. It then constructs a RadioGroupSelectionFunctions from the target group
 * names, sub-group names, those specifiers and a set of named choices. Three sets are built:
 * dynamics HPF/LPF, aux parameters and stem parameters.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace SmallScreen {
   internal class SelectionFunctionsGroupBuilder : GroupBuilder {
      public SelectionFunctionsGroupBuilder() {
      }

      /// <summary>
      /// Empty, as is BuildFunctionGroups below; the groups that the selection functions target are
      /// referred to here only by name.
      /// </summary>
      protected override void BuildControlGroups() {
      }

      protected override void BuildFunctionGroups() {
      }

      /// <summary>
      /// The two builders share no state in this class, so their order only sets the order in which
      /// the selection objects are constructed.
      /// </summary>
      protected override void BuildSelectionFunctions() {
         BuildDynamicsFilterSelection();
         BuildBusParameterSelection();
      }

      private void BuildDynamicsFilterSelection() {
         // Only regularities whose paths have dynamics contribute. SelectMany joins all their
         // specifiers into one array, and the array is empty if none match.
         FunctionGroupSpecifier[] dynamicsSpecifiers =
            PathRegularityConfig.AllPathRegularities
               .Where(regularity => PathRegularityConfig.HasDynamics(regularity))
               .SelectMany(regularity => GetFunctionGroupSpecifiers( regularity))
               .ToArray();
         // The two group-name arrays and each choice's path array hold three entries each and line
         // up by position. The Comp paths sit with the first Dynamics entry and B1, the Gate paths
         // with the repeated Dynamics entry and B3, and the CompGateFunctions paths with
         // SwitchingFilters. An edit to one array needs the matching slot in the others. No LED
         // colour is passed, unlike the bus selections.
         new RadioGroupSelectionFunctions(AssignerRegularity.Stem | AssignerRegularity.Aux,
                                          0, 0,
                                          new[] {"ControlTilePathEncodersFunctions.Dynamics", "ControlTilePathEncodersFunctions.Dynamics", "CompGateFunctions"},
                                          new[] {"B1", "B3", "SwitchingFilters"},
                                          dynamicsSpecifiers,
                                          new RadioGroupSelectionFunctions.FunctionDetails[] {
                                             new("SelectDynHpf", new[] {"HPF"},
                                                 new[] {"CTPEFuncs.Dynamics.CompHPF", "CTPEFuncs.Dynamics.GateHPF", "CompGateFunctions.Filters.HPF"}),
                                             new("SelectDynLpf", new[] {"LPF"},
                                                 new[] {"CTPEFuncs.Dynamics.CompLPF", "CTPEFuncs.Dynamics.GateLPF", "CompGateFunctions.Filters.LPF"})
                                          });
      }

      private void BuildBusParameterSelection() {
         // Regularities that route to auxes feed the aux selection; true is passed as the second
         // argument both here and in the stem filter below.
         FunctionGroupSpecifier[] auxSpecifiers =
            PathRegularityConfig.AllPathRegularities
               .Where(regularity => PathRegularityConfig.RoutesToAuxes(regularity, true))
               .SelectMany(regularity => GetFunctionGroupSpecifiers( regularity))
               .ToArray();
         // There are two targets: the encoder aux sub-page with AllEncoders, and the small-screen
         // per-aux details. Each choice therefore lists an encoder path, then a
         // BusDetailsFunctions.PerAux path, in that order. There are seven choices, each naming
         // the same parameter on both targets, and Divergence, Front/Rear and LFE Gain each carry
         // a second, longer label. These selections use the path LED colour.
         new RadioGroupSelectionFunctions( AssignerRegularity.Stem | AssignerRegularity.Aux,
                                           0, 0,
                                           new[] {"ControlTilePathEncodersFunctions.AuxSubPage", "SmallScreenFunctions"},
                                           new[] {"AllEncoders", "AuxDetailsPerAux"},
                                           auxSpecifiers,
                                           new RadioGroupSelectionFunctions.FunctionDetails[] {
                                              new("SelectAuxGain", new[] {"Gain"},
                                                  new[] {"ControlTilePathEncodersFunctions.Aux.Gain", "BusDetailsFunctions.PerAux.Gain"}),
                                              new("SelectAuxPan", new[] {"Pan"},
                                                  new[] {"ControlTilePathEncodersFunctions.Aux.Pan", "BusDetailsFunctions.PerAux.Pan"}),
                                              new("SelectAuxWidth", new[] {"Width"},
                                                  new[] {"ControlTilePathEncodersFunctions.Aux.Width", "BusDetailsFunctions.PerAux.Width"}),
                                              new("SelectAuxDivergence", new[] {"Div", "Divergence"},
                                                  new[] {"ControlTilePathEncodersFunctions.Aux.Divergence", "BusDetailsFunctions.PerAux.Divergence"}),
                                              new("SelectAuxFrontRearPan", new[] {"F/R", "Front/Rear"},
                                                  new[] {"ControlTilePathEncodersFunctions.Aux.FrontRearPan", "BusDetailsFunctions.PerAux.FrontRearPan"}),
                                              new("SelectAuxDepth", new[] {"Depth"},
                                                  new[] {"ControlTilePathEncodersFunctions.Aux.Depth", "BusDetailsFunctions.PerAux.Depth"}),
                                              new("SelectAuxLFEGain", new[] {"LFE", "LFE Gain"},
                                                  new[] {"ControlTilePathEncodersFunctions.Aux.LFEGain", "BusDetailsFunctions.PerAux.LFEGain"})
                                           },
                                           LedColourType.Path);

         // Same query as for auxes, but filtered on routing to stems, so a regularity that routes
         // to both gets its specifiers into both arrays.
         FunctionGroupSpecifier[] stemSpecifiers =
            PathRegularityConfig.AllPathRegularities
               .Where(regularity => PathRegularityConfig.RoutesToStems(regularity, true))
               .SelectMany(regularity => GetFunctionGroupSpecifiers( regularity))
               .ToArray();
         // Mirror of the aux block: the same regularity mask, two-target layout and seven
         // parameters. It differs only in the sub-page and details names, the PerStem paths and
         // the bus-group LED colour.
         new RadioGroupSelectionFunctions( AssignerRegularity.Stem | AssignerRegularity.Aux,
                                           0, 0,
                                           new[] {"ControlTilePathEncodersFunctions.StemSubPage", "SmallScreenFunctions"},
                                           new[] {"AllEncoders", "StemDetailsPerStem"},
                                           stemSpecifiers,
                                           new RadioGroupSelectionFunctions.FunctionDetails[] {
                                              new("SelectStemGain", new[] {"Gain"},
                                                  new[] {"ControlTilePathEncodersFunctions.Stem.Gain", "BusDetailsFunctions.PerStem.Gain"}),
                                              new("SelectStemPan", new[] {"Pan"},
                                                  new[] {"ControlTilePathEncodersFunctions.Stem.Pan", "BusDetailsFunctions.PerStem.Pan"}),
                                              new("SelectStemWidth", new[] {"Width"},
                                                  new[] {"ControlTilePathEncodersFunctions.Stem.Width", "BusDetailsFunctions.PerStem.Width"}),
                                              new("SelectStemDivergence", new[] {"Div", "Divergence"},
                                                  new[] {"ControlTilePathEncodersFunctions.Stem.Divergence", "BusDetailsFunctions.PerStem.Divergence"}),
                                              new("SelectStemFrontRearPan", new[] {"F/R", "Front/Rear"},
                                                  new[] {"ControlTilePathEncodersFunctions.Stem.FrontRearPan", "BusDetailsFunctions.PerStem.FrontRearPan"}),
                                              new("SelectStemDepth", new[] {"Depth"},
                                                  new[] {"ControlTilePathEncodersFunctions.Stem.Depth", "BusDetailsFunctions.PerStem.Depth"}),
                                              new("SelectStemLFEGain", new[] {"LFE", "LFE Gain"},
                                                  new[] {"ControlTilePathEncodersFunctions.Stem.LFEGain", "BusDetailsFunctions.PerStem.LFEGain"})
                                           },
                                           LedColourType.BusGroup);
      }
   }
}
