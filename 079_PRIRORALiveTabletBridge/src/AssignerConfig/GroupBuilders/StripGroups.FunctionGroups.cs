/*
 * Builds the assigner's strip-level control and function groups for the surface. For every path
 * regularity, each (regularity, regular) specifier gets one group per path of each mix-bus
 * regularity, plus a main group with mix path 0. Aux groups and bank-button groups follow the same
 * id scheme. Each group is an ordered list of function slots. Where a function does not apply,
 * NoFunctionId takes its place, so every slot keeps the same position in every group of that kind.
 * The methods rely on the instance fields m_instancePrefix and m_mixRegularities, which come from
 * the rest of the partial class.
 */
using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.UIConfig;

namespace PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders
{
    internal partial class StripGroups : GroupBuilder
    {
        /// <summary>
        /// Creates the instanced control group with index 0 and adds the previous-channel and
        /// next-channel controls to it, both named with the instance prefix.
        /// </summary>
        private void BuildControlsWithInstancedFunctions()
        {
            var controlGroup = new ControlGroup(GetControlGroupId(m_instancePrefix + PathProcessingInstancedControlGroupName, 0));
            controlGroup.AddControl(m_instancePrefix + "PrevChan");
            controlGroup.AddControl(m_instancePrefix + "NextChan");
        }

        private void BuildStripFunctionGroups()
        {
            // Flattens every path regularity into its specifiers, each carrying one regularity and
            // one regular number, so the body runs once per individual path.
            foreach (var specifier in PathRegularityConfig.AllPathRegularities.SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity)))
            {
                AssignerRegularity curRegularity = specifier.Regularity;
                int curRegular = specifier.Regular;

                // A slave regularity takes the display function named after its master's label, so
                // slave and master paths share one link display.
                FunctionId linkFunction = CommonFunctionStore.GetDisplayFunctionId(
                    (curRegularity.IsSlaveRegularity() ? AssignerRegularityHelper.GetMasterRegularity(curRegularity) : curRegularity).Label());

                // Unlike the link display, the format display is specific to this exact regularity
                // and regular number, using the plain "{0}" format.
                FunctionId formatFunction = CommonTempestFunctionStore.GetRegularFormatDisplayFunction(curRegularity, curRegular, "{0}", false);

                for (int mixIndex = 0; mixIndex < m_mixRegularities.Count(); mixIndex++)
                {
                    // Mix paths run from 1 up to and including Max(); path 0 is left for the main
                    // group built after this loop. For example, a bus regularity whose Max() is 4
                    // yields four groups for this specifier, with paths 1 to 4.
                    for (int mixPath = 1; mixPath <= m_mixRegularities[mixIndex].Max(); mixPath++)
                    {
                        // The group name is suffixed with the bus regularity, and the id also
                        // carries the path's regularity, regular number and bus path. Together
                        // these keep every (path, bus, bus path) combination distinct.
                        FunctionGroup functionGroup = new FunctionGroup(new FunctionGroupId("FaderControlFunctions" + m_mixRegularities[mixIndex], specifier.Regularity, specifier.Regular, mixPath));

                        functionGroup.AddFunction("PathLabel", location: AssignerFunctionLocation.AudioServer, index: 0);

                        // Slot 2 holds the send gain to this bus only when the path's regularity
                        // routes to it; otherwise the placeholder fills the slot.
                        if (PathRegularityConfig.RoutesToBusRegularity(specifier.Regularity, m_mixRegularities[mixIndex]))
                        {
                            functionGroup.AddFunction(m_mixRegularities[mixIndex] + "RouteGain", location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            functionGroup.AddFunction(NoFunctionId);
                        }

                        functionGroup.AddFunction("PathColourLed", location: AssignerFunctionLocation.AudioServer, index: 0);

                        // The meter in a bus group depends on routing to the bus, whereas the main
                        // group decides its meter with HasMeter.
                        if (PathRegularityConfig.RoutesToBusRegularity(specifier.Regularity, m_mixRegularities[mixIndex]))
                        {
                            functionGroup.AddFunction("Meter", location: AssignerFunctionLocation.AudioServer, index: 0);
                        }
                        else
                        {
                            functionGroup.AddFunction(NoFunctionId);
                        }

                        functionGroup.AddFunction(linkFunction);
                        functionGroup.AddFunction(formatFunction);
                        functionGroup.AddFunction("FaderMute", location: AssignerFunctionLocation.AudioServer, index: 0);

                        // Solo here is created with location Here and index 0, while the main
                        // group's solo at the same slot uses the default arguments.
                        if (PathRegularityConfig.HasSolo(curRegularity))
                        {
                            functionGroup.AddFunction("Momentary.Solo", location: AssignerFunctionLocation.Here, index: 0);
                        }
                        else
                        {
                            functionGroup.AddFunction(NoFunctionId);
                        }

                        // Slot 9 holds the route-in function for routed buses. The main group puts
                        // a plain placeholder at this position.
                        if (PathRegularityConfig.RoutesToBusRegularity(specifier.Regularity, m_mixRegularities[mixIndex]))
                        {
                            functionGroup.AddFunction(m_mixRegularities[mixIndex] + "RouteIn", location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            functionGroup.AddFunction(NoFunctionId);
                        }

                        // The short-name slot is filled only for formatted paths that are not
                        // slaves. The same test is used in the main group.
                        if (PathRegularityConfig.IsFormattedPath(specifier.Regularity) && !specifier.Regularity.IsSlaveRegularity())
                        {
                            functionGroup.AddFunction("FormatShortName", location: AssignerFunctionLocation.AudioServer, index: 0);
                        }
                        else
                        {
                            functionGroup.AddFunction(NoFunctionId);
                        }
                    }
                }

                //
                // Path Fader - Main
                //
                FunctionGroup faderControlGroup = new FunctionGroup(new FunctionGroupId("FaderControlFunctions", specifier.Regularity, specifier.Regular, 0));
                // The main group, with mix path 0, has the same slot order as the bus groups. Slot
                // 2 is the fader gain instead of a bus send gain, and the route-in slot is always
                // empty.
                faderControlGroup.AddFunction("PathLabel", location: AssignerFunctionLocation.AudioServer, index: 0);
                faderControlGroup.AddFunction("FaderGain", location: AssignerFunctionLocation.AudioServer, index: 0);
                faderControlGroup.AddFunction("PathColourLed", location: AssignerFunctionLocation.AudioServer, index: 0);
                if (PathRegularityConfig.HasMeter(curRegularity))
                {
                    faderControlGroup.AddFunction("Meter", location: AssignerFunctionLocation.AudioServer, index: 0);
                }
                else
                {
                    faderControlGroup.AddFunction(NoFunctionId);
                }

                faderControlGroup.AddFunction(linkFunction);
                faderControlGroup.AddFunction(formatFunction);
                faderControlGroup.AddFunction("FaderMute", location: AssignerFunctionLocation.AudioServer, index: 0);
                // Solo is added here without a location or index, so whatever defaults AddFunction
                // applies are used.
                if (PathRegularityConfig.HasSolo(curRegularity))
                {
                    faderControlGroup.AddFunction("Momentary.Solo");
                }
                else
                {
                    faderControlGroup.AddFunction(NoFunctionId);
                }

                // This placeholder sits in the slot where bus groups hold the route-in function,
                // so the short-name slot after it stays at the same index.
                faderControlGroup.AddFunction(NoFunctionId);

                if (PathRegularityConfig.IsFormattedPath(specifier.Regularity) && !specifier.Regularity.IsSlaveRegularity())
                {
                    faderControlGroup.AddFunction("FormatShortName", location: AssignerFunctionLocation.AudioServer, index: 0);
                }
                else
                {
                    faderControlGroup.AddFunction(NoFunctionId);
                }
            }

        }

        /// <summary>
        /// Builds one aux group per path of each mix-bus regularity. The id is keyed on the bus
        /// regularity itself and ends with 0, and each group has four slots: label, colour LED,
        /// link display and format display.
        /// </summary>
        private void BuildAuxFunctionGroups()
        {
            for (int mixIndex = 0; mixIndex < m_mixRegularities.Count(); mixIndex++)
            {
                var curRegularity = m_mixRegularities[mixIndex];
                // A slave bus uses its master's label for the link display, matching the rule
                // applied to strip paths.
                AssignerRegularity curMasterRegularity = curRegularity.IsSlaveRegularity()
                                                            ? AssignerRegularityHelper.GetMasterRegularity(curRegularity)
                                                            : curRegularity;

                for (int mixPath = 1; mixPath <= m_mixRegularities[mixIndex].Max(); mixPath++)
                {
                    // The link function depends only on the master regularity, whereas the format
                    // function takes the current mix path as its regular number.
                    FunctionId linkFunction = CommonFunctionStore.GetDisplayFunctionId(curMasterRegularity.Label());
                    FunctionId formatFunction = CommonTempestFunctionStore.GetRegularFormatDisplayFunction(curRegularity, mixPath, "{0}", false);

                    FunctionGroup functionGroup = new FunctionGroup(new FunctionGroupId("AuxFunctions" + m_mixRegularities[mixIndex], m_mixRegularities[mixIndex], mixPath, 0));
                    functionGroup.AddFunction("PathLabel", location: AssignerFunctionLocation.AudioServer);
                    functionGroup.AddFunction("PathColourLed", location: AssignerFunctionLocation.AudioServer);
                    functionGroup.AddFunction(linkFunction);
                    functionGroup.AddFunction(formatFunction);
                }
            }
        }

        /// <summary>
        /// Builds the bank-button groups with the same keying as the fader-control groups: one per
        /// specifier and bus path, plus a main group with path 0.
        /// </summary>
        private void BuildBankButtonFunctionGroups()
        {
            foreach (var specifier in PathRegularityConfig.AllPathRegularities.SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity)))
            {
                for (int mixIndex = 0; mixIndex < m_mixRegularities.Count(); mixIndex++)
                {
                    for (int mixPath = 1; mixPath <= m_mixRegularities[mixIndex].Max(); mixPath++)
                    {
                        FunctionGroup functionGroup = new FunctionGroup(new FunctionGroupId("BankButtonFunctions" + m_mixRegularities[mixIndex], specifier.Regularity, specifier.Regular, mixPath));

                        // Each bus-path group has two slots, send gain then meter. Both are filled
                        // only when the path routes to that bus, and both become placeholders
                        // otherwise.
                        if (PathRegularityConfig.RoutesToBusRegularity(specifier.Regularity, m_mixRegularities[mixIndex]))
                        {
                            functionGroup.AddFunction(m_mixRegularities[mixIndex] + "RouteGain", location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            functionGroup.AddFunction(NoFunctionId);
                        }

                        if (PathRegularityConfig.RoutesToBusRegularity(specifier.Regularity, m_mixRegularities[mixIndex]))
                        {
                            functionGroup.AddFunction("Meter", location: AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            functionGroup.AddFunction(NoFunctionId);
                        }
                    }
                }

                // In the main bank-button group, the first slot is the fader gain. The meter slot
                // depends on HasMeter rather than on routing.
                FunctionGroup faderControlGroup = new FunctionGroup(new FunctionGroupId("BankButtonFunctions", specifier.Regularity, specifier.Regular, 0));
                faderControlGroup.AddFunction("FaderGain", location: AssignerFunctionLocation.AudioServer);

                if (PathRegularityConfig.HasMeter(specifier.Regularity))
                {
                    faderControlGroup.AddFunction("Meter", location: AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    faderControlGroup.AddFunction(NoFunctionId);
                }
            }
        }


    }
}
