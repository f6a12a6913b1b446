/*
 * Defines the assigner groups for the meters display. Control groups come first: one Surface group
 * for each channel from 1 to 12 and one master group, each holding the same five controls.
 * Function groups follow: one five-entry group per function-group specifier across all path
 * regularities, one blank group, and one master group. Whether a specifier gets live meter
 * functions or placeholders depends on whether its regularity is an audio path.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    class MetersDisplayGroupBuilder : GroupBuilder
    {
        // Functions
        protected override void BuildControlGroups()
        {
            BuildMeterDisplayControlGroups();
            BuildMasterMeterDisplayControlGroup();
        }

        protected override void BuildFunctionGroups()
        {
            BuildMeterDisplayFunctionGroups();
            BuildMasterMeterDisplayFunctionGroup();
        }

        void BuildMeterDisplayControlGroups()
        {
            // Each pass creates a group keyed by its channel number at Audio regularity, giving
            // twelve groups for channels 1 through 12.
            for (int channel = 1; channel <= 12; channel++)
            {
                var group = new ControlGroup("MetersDisplayControls", AssignerRegularity.Audio, channel, 0, AssignerControlLocation.Surface);
                group.AddControl("MetersDisplay.SignalMeter");
                group.AddControl("MetersDisplay.MeterVisibility");
                group.AddControl("MetersDisplay.MeterAutoExpand");
                group.AddControl("MetersDisplay.ChannelBarSelect");
                group.AddControl("MetersDisplay.ToggleExpansion");
            }
        }

        void BuildMasterMeterDisplayControlGroup()
        {
            var group = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.Assignment, 0, 0, AssignerControlLocation.Surface);

            group.AddControl("MasterMeterDisplay.SignalMeter");
            group.AddControl("MasterMeterDisplay.MeterVisibility");
            group.AddControl("MasterMeterDisplay.MeterAutoExpand");
            group.AddControl("MasterMeterDisplay.ChannelBarSelect");
            group.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        void BuildMeterDisplayFunctionGroups()
        {
            // SelectMany flattens the specifiers of every path regularity into one sequence, so
            // each regularity adds as many function groups as GetFunctionGroupSpecifiers returns
            // for it.
            IEnumerable<FunctionGroupSpecifier> allFunctionGroupSpecifiersIncludingGenericAndGroupFaders = PathRegularityConfig.AllPathRegularities.SelectMany(p => GetFunctionGroupSpecifiers(p));

            foreach (var spec in allFunctionGroupSpecifiersIncludingGenericAndGroupFaders)
            {
                // Audio-path specifiers get the live meter functions; a specifier of any other
                // regularity gets the placeholder set from the else branch of AddMeters.
                AddMeters(spec.ToFunctionGroupId("MetersDisplayFunctions"), PathRegularityConfig.IsAudioPath(spec.Regularity));
            }

            // This id matches the one passed to the GuiBankGroupAssigner in
            // MakeInitialAssignments.
            AddMeters(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.This, 0, 0), false);
        }

        /// <summary>
        /// Both branches add exactly five entries, the same count as the controls in each control
        /// group, and both put MeterExpanded in the third and fifth positions.
        /// </summary>
        void AddMeters(FunctionGroupId id, bool normal)
        {
            var group = new FunctionGroup(id);

            if (normal)
            {
                group.AddFunction("Meter", location: AssignerFunctionLocation.Surface);
                group.AddFunction(GroupBuilder.LedOnId); //Radio Button
                group.AddFunction("MeterExpanded", AssignerRegularity.This, 0, 0, AssignerFunctionLocation.Document);
                group.AddFunction("IsMasterSelectedPath", location: AssignerFunctionLocation.Document);
                group.AddFunction("MeterExpanded", AssignerRegularity.This, 0, 0, AssignerFunctionLocation.Document);
            }
            else
            {
                // In the placeholder set, no-function entries and an off LED take the places that
                // meter, LED-on and master-selection functions hold in the normal set.
                group.AddFunction(GroupBuilder.NoFunctionId);
                group.AddFunction(GroupBuilder.LedOffId);
                group.AddFunction("MeterExpanded", AssignerRegularity.This, 0, 0, AssignerFunctionLocation.Document);
                group.AddFunction(GroupBuilder.NoFunctionId);
                group.AddFunction("MeterExpanded", AssignerRegularity.This, 0, 0, AssignerFunctionLocation.Document);
            }
        }

        void BuildMasterMeterDisplayFunctionGroup()
        {
            var group = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.Assignment, 0, 0);
            // The function object is built here and only its Id is added to the group.
            group.AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.This, 0, 0, "MasterFaderPath").Id);
            group.AddFunction(GroupBuilder.LedOnId);
            group.AddFunction(GroupBuilder.LedOffId);
            group.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.Assignment, 0, 0).Id);
            group.AddFunction(GroupBuilder.NoFunctionId);
        }
    }
}
