/*
 * Builds radio-style selection groups that choose which parameter a set of encoder and screen
 * functions control, all at the PerConsole location with indices 0 and 0. BuildSelectionFunctions
 * makes one group for dynamics filters, then one for aux parameters and one for stem parameters.
 * Each group takes the function group specifiers of the path regularities that pass a config test,
 * a list of target function groups with a second parallel name list, and one FunctionDetails per
 * selectable choice. Every FunctionDetails names one function per target, in the same order as the
 * target lists. The aux and stem groups mirror each other with seven matching choices.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace SmallScreen
{
    /// <summary>
    /// Only selection functions come from this builder; its control-group and function-group
    /// overrides add nothing.
    /// </summary>
    internal class SelectionFunctionsGroupBuilder : GroupBuilder
    {
        protected override void BuildControlGroups()
        {
            // Empty.
        }

        protected override void BuildFunctionGroups()
        {
            // Empty.
        }

        protected override void BuildSelectionFunctions()
        {
            // The dynamics filter group is built first, then the aux and stem groups; none of them
            // reads what another creates.
            TestClient();
            JoinDatabase();
        }

        private void TestClient()
        {
            // Only regularities for which HasDynamics is true contribute specifiers, flattened
            // into one sequence across all of them.
            var queryHeader = from assignerRegularity in PathRegularityConfig.AllPathRegularities
                              where PathRegularityConfig.HasDynamics(assignerRegularity)
                              from boardRegular in GetFunctionGroupSpecifiers(assignerRegularity)
                              select boardRegular;

            // This group's colour is LedColourType.NotSet, unlike the aux and stem groups below.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerConsole,
                0,
                0,
                new[] { "ControlTilePathEncodersFunctions.Dynamics", "ControlTilePathEncodersFunctions.Dynamics", "CompGateFunctions" },
                new[] { "B1", "B3", "SwitchingFilters" },
                queryHeader.ToArray(),
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectDynHpf",
                        new[] { "HPF" },
                        new[]
                        {
                            "CTPEFuncs.Dynamics.CompHPF",
                            "CTPEFuncs.Dynamics.GateHPF",
                            "CompGateFunctions.Filters.HPF"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectDynLpf",
                        new[] { "LPF" },
                        new[]
                        {
                            "CTPEFuncs.Dynamics.CompLPF",
                            "CTPEFuncs.Dynamics.GateLPF",
                            "CompGateFunctions.Filters.LPF"
                        })
                },
                LedColourType.NotSet);
        }

        private void JoinDatabase()
        {
            // Only regularities for which RoutesToAuxes returns true when given true contribute
            // specifiers to the aux group.
            var queryHeader = from assignerRegularity in PathRegularityConfig.AllPathRegularities
                              where PathRegularityConfig.RoutesToAuxes(assignerRegularity, true)
                              from boardRegular in GetFunctionGroupSpecifiers(assignerRegularity)
                              select boardRegular;

            // Here there are two targets, the aux sub-page of the encoder functions and the
            // per-aux small-screen details, so every choice below lists exactly two function names
            // in that order.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerConsole,
                0,
                0,
                new[] { "ControlTilePathEncodersFunctions.AuxSubPage", "SmallScreenFunctions" },
                new[] { "AllEncoders", "AuxDetailsPerAux" },
                queryHeader.ToArray(),
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectAuxGain",
                        new[] { "Gain" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Aux.Gain",
                            "BusDetailsFunctions.PerAux.Gain"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectAuxPan",
                        new[] { "Pan" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Aux.Pan",
                            "BusDetailsFunctions.PerAux.Pan"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectAuxWidth",
                        new[] { "Width" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Aux.Width",
                            "BusDetailsFunctions.PerAux.Width"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectAuxDivergence",
                        new[] { "Div", "Divergence" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Aux.Divergence",
                            "BusDetailsFunctions.PerAux.Divergence",
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectAuxFrontRearPan",
                        new[] { "F/R", "Front/Rear" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Aux.FrontRearPan",
                            "BusDetailsFunctions.PerAux.FrontRearPan",
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectAuxDepth",
                        new[] { "Depth" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Aux.Depth",
                            "BusDetailsFunctions.PerAux.Depth"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectAuxLFEGain",
                        new[] { "LFE", "LFE Gain" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Aux.LFEGain",
                            "BusDetailsFunctions.PerAux.LFEGain",
                        })
                },
                LedColourType.Cyan);
            // The stem group is built from its own query, filtered by RoutesToStems with true, so
            // a path can appear in the aux group, the stem group, both or neither.
            var queryBeauty = from assignerRegularity in PathRegularityConfig.AllPathRegularities
                              where PathRegularityConfig.RoutesToStems(assignerRegularity, true)
                              from boardRegular in GetFunctionGroupSpecifiers(assignerRegularity)
                              select boardRegular;

            // The stem group repeats the aux group's layout with "Stem" in place of "Aux" in every
            // name; a change to one group's choices is not carried into the other.
            new RadioGroupSelectionFunctions(
                AssignerRegularity.PerConsole,
                0,
                0,
                new[] { "ControlTilePathEncodersFunctions.StemSubPage", "SmallScreenFunctions" },
                new[] { "AllEncoders", "StemDetailsPerStem" },
                queryBeauty.ToArray(),
                new[]
                {
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectStemGain",
                        new[] { "Gain" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Stem.Gain",
                            "BusDetailsFunctions.PerStem.Gain"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectStemPan",
                        new[] { "Pan" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Stem.Pan",
                            "BusDetailsFunctions.PerStem.Pan"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectStemWidth",
                        new[] { "Width" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Stem.Width",
                            "BusDetailsFunctions.PerStem.Width"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectStemDivergence",
                        new[] { "Div", "Divergence" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Stem.Divergence",
                            "BusDetailsFunctions.PerStem.Divergence",
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectStemFrontRearPan",
                        new[] { "F/R", "Front/Rear" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Stem.FrontRearPan",
                            "BusDetailsFunctions.PerStem.FrontRearPan",
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectStemDepth",
                        new[] { "Depth" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Stem.Depth",
                            "BusDetailsFunctions.PerStem.Depth"
                        }),
                    new RadioGroupSelectionFunctions.FunctionDetails(
                        "SelectStemLFEGain",
                        new[] { "LFE", "LFE Gain" },
                        new[]
                        {
                            "ControlTilePathEncodersFunctions.Stem.LFEGain",
                            "BusDetailsFunctions.PerStem.LFEGain",
                        })
                },
                LedColourType.Blue);
        }
    }
}
