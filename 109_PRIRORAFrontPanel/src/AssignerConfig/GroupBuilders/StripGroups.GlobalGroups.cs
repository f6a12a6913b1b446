/*
 * Builds the assigner groups for strip-level controls: a two-control visibility group for one
 * given specifier, plus a 37-control group and a 37-function group for every specifier returned
 * for per-strip regularity with the values 1 and 12. Control groups list control names only.
 * Function groups attach a regularity and two integers to each function name. Entries that act on
 * one strip carry the specifier's Regular number, while console-wide entries carry 0. The two
 * per-strip builders each fetch their own specifier list and share no state in this file.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal sealed partial class StripGroups : GroupBuilder
    {
        /// <summary>
        /// Takes its specifier from the caller instead of enumerating specifiers, so each call
        /// yields exactly one group, whose ID is derived by ToControlGroupId from that specifier
        /// and the name StripVisibilityControls.
        /// </summary>
        private void BuildStripVisibilityControlGroup(ControlGroupSpecifier specifier)
        {
            var controlGroup = new ControlGroup(specifier.ToControlGroupId("StripVisibilityControls"));
            controlGroup.AddControl("ChannelBarVisibility");
            controlGroup.AddControl("SelectedBarButton");
        }

        /// <summary>
        /// Produces one control group per specifier from GetControlGroupSpecifiers; when that
        /// sequence is empty, no group is built.
        /// </summary>
        private void BuildGlobalStripControlGroups()
        {
            // The same regularity and the same values 1 and 12 are passed in
            // BuildGlobalStripFunctionGroups, so the control groups and function groups are built
            // from matching specifier requests.
            foreach (var controlGroupSpecifier in GetControlGroupSpecifiers(AssignerRegularity.PerStrip, new int?(1), new int?(12)))
            {
                // Every group here gets the name GlobalStripControls, so the IDs differ only
                // through the specifier.
                var controlGroup = new ControlGroup(controlGroupSpecifier.ToControlGroupId("GlobalStripControls"));
                // The 37 control names below follow the same order, by name, as the 37 functions
                // in BuildGlobalStripFunctionGroups: LinkMode sits opposite PathLink.Mode, and
                // SelectSwitch sits opposite StripFunctions.SelectSwitch. An entry added to or
                // removed from one list but not the other breaks this one-to-one order.
                controlGroup.AddControl("GlobalStripControls.LinkMode");
                controlGroup.AddControl("GlobalStripControls.SelectSwitch");
                controlGroup.AddControl("GlobalStripControls.SpillSwitch");
                // Input.Selected through AuxButton, positions 4 to 10, line up with the per-strip
                // SelectOrProtect functions for Input, MG, VCA, Master, Fader, Stem and Aux.
                controlGroup.AddControl("Input.Selected");
                controlGroup.AddControl("MGButton");
                controlGroup.AddControl("VCAButton");
                controlGroup.AddControl("MasterButton");
                controlGroup.AddControl("FaderButton");
                controlGroup.AddControl("StemButton");
                controlGroup.AddControl("AuxButton");
                // The six panel-selected entries line up with the six UpperPanel.Select functions,
                // which are console-wide.
                controlGroup.AddControl("MgPanelSelected");
                controlGroup.AddControl("VcaPanelSelected");
                controlGroup.AddControl("MasterPanelSelected");
                controlGroup.AddControl("FaderPanelSelected");
                controlGroup.AddControl("StemPanelSelected");
                controlGroup.AddControl("AuxPanelSelected");
                // These strip section selections, EQ through InsertB, line up with
                // SelectOrProtectEQ through SelectOrProtectInsertB.
                controlGroup.AddControl("StripMiniEQ.Selected");
                controlGroup.AddControl("StripMiniDynamics.Selected");
                controlGroup.AddControl("StripPanner.Selected");
                controlGroup.AddControl("StripAllPassDelay.Selected");
                controlGroup.AddControl("InsertA.Selected");
                controlGroup.AddControl("InsertB.Selected");
                // RalvodorButton sits at position 23, opposite SelectOrProtectConfig, and
                // PathRecallProtectOn sits opposite AutomationRecallProtectMode.
                controlGroup.AddControl("RalvodorButton");
                controlGroup.AddControl("PathRecallProtectOn");
                // The thirteen LowerContextDisplay entries, Input through InsertB, line up with
                // the thirteen console-wide Select functions from SelectInput to SelectInsertB.
                controlGroup.AddControl("LowerContextDisplay.Input.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.MgPanel.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.VcaPanel.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.MasterPanel.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.FaderPanel.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.StemPanel.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.AuxPanel.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.StripMiniEQ.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.StripMiniDynamics.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.StripPanner.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.StripAllPassDelay.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.InsertA.ViewSelected");
                controlGroup.AddControl("LowerContextDisplay.InsertB.ViewSelected");
            }
        }

        /// <summary>
        /// Follows the same per-specifier loop as BuildGlobalStripControlGroups but builds
        /// FunctionGroups, tagging each function with the regularity at which it is addressed.
        /// </summary>
        private void BuildGlobalStripFunctionGroups()
        {
            foreach (var functionGroupSpecifier in GetFunctionGroupSpecifiers(AssignerRegularity.PerStrip, new int?(1), new int?(12)))
            {
                // Every group built here uses the name GlobalStripFunctions and the same 0
                // argument, so the IDs differ only by specifier.
                var functionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("GlobalStripFunctions", 0));
                // Each AddFunction call takes a name, a regularity and two integers; PathLink.Mode
                // is console-wide, so its first integer is 0 rather than the strip's number.
                functionGroup.AddFunction("PathLink.Mode", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                // Per-strip functions take the specifier's Regular as the first integer. For a
                // specifier with Regular 5, this adds StripFunctions.SelectSwitch with PerStrip, 5
                // and 0, while SelectEQ further down is added with PerConsole, 0 and 0 to the same
                // group.
                functionGroup.AddFunction("StripFunctions.SelectSwitch", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("StripFunctions.SpillSwitch", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectInput", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectMG", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectVCA", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectMaster", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectFader", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectStem", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectAux", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                // The UpperPanel selections are console-wide, so every strip's group receives them
                // with the same PerConsole, 0 and 0 values.
                functionGroup.AddFunction("UpperPanel.SelectMG", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("UpperPanel.SelectVCA", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("UpperPanel.SelectMaster", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("UpperPanel.SelectFader", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("UpperPanel.SelectStem", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("UpperPanel.SelectAux", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                // Per-strip entries resume here; across the whole group, 16 functions use PerStrip
                // with Regular and the other 21 use PerConsole with 0.
                functionGroup.AddFunction("SelectOrProtectEQ", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectDynamics", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectPanner", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectAllPassDelay", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectInsertA", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectInsertB", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                functionGroup.AddFunction("SelectOrProtectConfig", new AssignerRegularity?(AssignerRegularity.PerStrip), new int?(functionGroupSpecifier.Regular), new int?(0));
                // From here to the end of the loop body, every function is console-wide and
                // carries 0 for both integers.
                functionGroup.AddFunction("AutomationRecallProtectMode", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectInput", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectMG", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectVCA", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectMaster", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectFader", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectStem", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectAux", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectEQ", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectDynamics", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectPanner", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectAllPassDelay", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                functionGroup.AddFunction("SelectInsertA", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
                // SelectInsertB is the last of the 37 functions and pairs with
                // LowerContextDisplay.InsertB.ViewSelected, the last control of the matching
                // control group.
                functionGroup.AddFunction("SelectInsertB", new AssignerRegularity?(AssignerRegularity.PerConsole), new int?(0), new int?(0));
            }
        }
    }
}
