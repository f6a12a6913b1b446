/*
 * Declares the control and function groups for the meters display by overriding the two build
 * hooks of GroupBuilder. Each hook calls four private builders in the same order: the screen, the
 * global controls, the per-strip meters and the master meter. Control groups list control paths,
 * and function groups list function ids in matching counts. The screen group has one entry, each
 * global strip group and the global master group have two, and each meter group and the master
 * meter group have five.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    /// <summary>
    /// Adds no state of its own: every builder method only creates groups and adds entries to them.
    /// </summary>
    internal class MetersDisplayGroupBuilder : GroupBuilder
    {
    	 public MetersDisplayGroupBuilder() { }
    	#region Control Groups
        /// <summary>
        /// Creates any necessary control groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
            // The control builders run in the same order as the function builders in
            // BuildFunctionGroups, so each control group and its function counterpart are built at
            // the same step.
            BuildMetersDisplayScreenControlGroup();
            BuildGlobalMeterDisplayControlGroups();
            BuildMetersDisplayControlGroups();
            BuildMasterMeterDisplayControlGroup();
        }
        #endregion

        #region Function Groups
        /// <summary>
        /// Creates any necessary function groups.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildMetersDisplayScreenFunctionGroup();
            BuildGlobalMeterDisplayFunctionGroups();
            BuildMetersDisplayFunctionGroups();
            BuildMasterMeterDisplayFunctionGroup();
        }
        #endregion

        private void BuildMetersDisplayScreenControlGroup()
        {
            ControlGroup metersDisplayScreenGroup = new ControlGroup(
            new ControlGroupId("MetersDisplayScreen", AssignerRegularity.PathRegular, 0, 0), AssignerControlLocation.Controls);


            // Its single control lines up with the single PathLink.Mode function added in
            // BuildMetersDisplayScreenFunctionGroup.
            metersDisplayScreenGroup.AddControl("MetersDisplayScreenControls.LinkMode");
        }
        
        private void BuildGlobalMeterDisplayControlGroups()
        {
            ControlGroup globalMeterDisplayControlGroup = new ControlGroup(
                new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.PathRegular, 0, 0), AssignerControlLocation.Controls);
            
            // GetControlGroupSpecifiers is called with 1 and 12, the same bounds as the loop in
            // BuildMetersDisplayControlGroups. Each specifier gets its own child group under the
            // parent created above.
            foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(AssignerRegularity.Regular, 1, 12))
            {

                ControlGroup regularGroup = new ControlGroup(specifier.ToControlGroupId("MetersDisplay.GlobalControls"),
                                                             AssignerControlLocation.Controls);
                globalMeterDisplayControlGroup.AddControlGroup(regularGroup);

                regularGroup.AddControl("MetersDisplay.GlobalControls.LinkMode");
                regularGroup.AddControl("MetersDisplay.GlobalControls.SelectSwitch");
            }

            // This overload takes the name and id parts directly instead of a ControlGroupId. The
            // master group is added after the twelve strip groups, so it is the last child.
            ControlGroup masterMeterGroup = new ControlGroup("MasterMetersDisplay.GlobalControls", AssignerRegularity.PathRegular, 0, 0, AssignerControlLocation.Controls);
            globalMeterDisplayControlGroup.AddControlGroup(masterMeterGroup);

            masterMeterGroup.AddControl("MasterMeterDisplay.GlobalControls.LinkMode");
            masterMeterGroup.AddControl("MasterMeterDisplay.GlobalControls.SelectSwitch");
        }

        // Controls

        private void BuildMetersDisplayControlGroups()
        {
            // The bounds are inclusive, so twelve groups are built, with regular index 1 to 12 and
            // second index 0. Unlike the global groups, these are not nested under a parent group.
            for (int iRegular = 1; iRegular <= 12; iRegular++)
            {
                ControlGroup child = new ControlGroup("MetersDisplayControls", AssignerRegularity.Regular, iRegular, 0, AssignerControlLocation.Controls);
                child.AddControl("MetersDisplay.SignalMeter");
                child.AddControl("MetersDisplay.MeterVisibility");
                child.AddControl("MetersDisplay.MeterAutoExpand");
                child.AddControl("MetersDisplay.ChannelBarSelect");
                child.AddControl("MetersDisplay.ToggleExpansion");

            }
        }
        private void BuildMasterMeterDisplayControlGroup()
        {
            ControlGroup masterMeterControlGroup = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.PathRegular, 0, 0, AssignerControlLocation.Controls);

            masterMeterControlGroup.AddControl("MasterMeterDisplay.SignalMeter");
            masterMeterControlGroup.AddControl("MasterMeterDisplay.MeterVisibility");
            masterMeterControlGroup.AddControl("MasterMeterDisplay.MeterAutoExpand");
            masterMeterControlGroup.AddControl("MasterMeterDisplay.ChannelBarSelect");
            masterMeterControlGroup.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        // Functions
        private void BuildMetersDisplayScreenFunctionGroup()
        {
            FunctionGroup metersDisplayScreenGroup = new FunctionGroup(
               new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.DescriptorRegular, 0, 0));

            // No regularity or indices are passed, only the Descriptors location.
            metersDisplayScreenGroup.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.Descriptors);
        }
        private void BuildGlobalMeterDisplayFunctionGroups()
        {
            FunctionGroup globalMeterDisplayFunctionGroup = new FunctionGroup(
                                            new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.PathRegular, 0, 0));
            
            foreach (FunctionGroupSpecifier specifier in GetFunctionGroupSpecifiers(AssignerRegularity.Regular, 1, 12))
            {
                // The child is named GlobalStripFunctions, while the control side uses
                // MetersDisplay.GlobalControls.
                FunctionGroup regularGroup = new FunctionGroup(specifier.ToFunctionGroupId("GlobalStripFunctions"));
                globalMeterDisplayFunctionGroup.AddFunctionGroup(regularGroup);

                // PathLink.Mode is fixed at DescriptorRegular 0, 0 for every strip. SelectSwitch
                // uses specifier.Regular, so the specifier with Regular 3 adds SelectSwitch at
                // Regular 3, 0.
                regularGroup.AddFunction("PathLink.Mode", AssignerRegularity.DescriptorRegular, 0, 0, AssignerFunctionLocation.Descriptors);
                regularGroup.AddFunction("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Regular, specifier.Regular, 0, AssignerFunctionLocation.Functions);
            }

            FunctionGroup masterFunctionGroup = new FunctionGroup("GlobalMasterFunctions",
                    AssignerRegularity.PathRegular, 0, 0);

            globalMeterDisplayFunctionGroup.AddFunctionGroup(masterFunctionGroup);


            // Both entries are NoFunctionId, which keeps the count at two to match the LinkMode
            // and SelectSwitch controls of the global master control group.
            masterFunctionGroup.AddFunction(NoFunctionId);
            masterFunctionGroup.AddFunction(NoFunctionId);
        }

        private void BuildMetersDisplayFunctionGroups()
        {
            // The query flattens the specifiers of every regularity in AllPathRegularities into
            // one sequence, in regularity order.
            IEnumerable<FunctionGroupSpecifier> specifiers = from regularity in PathRegularityConfig.AllPathRegularities 
                                                             from specifier in GetFunctionGroupSpecifiers(regularity)
                                                             select specifier;

            foreach (var id in specifiers)
            {
                // A group gets meter functions when HasMeter is true for its regularity. Its LED
                // entry is on for every regularity that is not a VCA.
                BuildMetersDisplayFunctionGroup(id.ToFunctionGroupId("MetersDisplayFunctions"),
                    PathRegularityConfig.HasMeter(id.Regularity, true),
                    !PathRegularityConfig.IsVca(id.Regularity));
            }
            // This is an extra group flagged Path | Master, with both flags false. It takes the
            // else branch and gets NoFunctionId, LedOffId, MeterExpanded, NoFunctionId,
            // MeterExpanded.
            BuildMetersDisplayFunctionGroup(
                    new FunctionGroupId("BlankMetersDisplayFunction",
                        AssignerRegularity.Path | AssignerRegularity.Master, 0, 0),
                    false, false);
        }

        /// <summary>
        /// Both branches add exactly five entries, with MeterExpanded third and fifth, so the count
        /// stays the same whichever branch is taken.
        /// </summary>
        private void BuildMetersDisplayFunctionGroup(FunctionGroupId groupId, bool hasMeter, bool ledOn)
        {
            FunctionGroup metersDisplayFunctionGroup = new FunctionGroup(groupId);

            // With a meter, ledOn is ignored and LedOnId is always added.
            if (hasMeter)
            {
                metersDisplayFunctionGroup.AddFunction("Meter", null, null, null, AssignerFunctionLocation.Controls);
                metersDisplayFunctionGroup.AddFunction(LedOnId);
                metersDisplayFunctionGroup.AddFunction("MeterExpanded", AssignerRegularity.Path | AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Descriptors);
                metersDisplayFunctionGroup.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Descriptors);
                metersDisplayFunctionGroup.AddFunction("MeterExpanded", AssignerRegularity.Path | AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Descriptors);
            }

            else
            {
                metersDisplayFunctionGroup.AddFunction(NoFunctionId);
                // Without a meter, ledOn picks the LED entry. For example, a regularity with no
                // meter that is not a VCA gets LedOnId, while a VCA gets LedOffId.
                metersDisplayFunctionGroup.AddFunction(ledOn ? LedOnId : LedOffId);
                metersDisplayFunctionGroup.AddFunction("MeterExpanded", AssignerRegularity.Path | AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Descriptors);
                metersDisplayFunctionGroup.AddFunction(NoFunctionId);
                metersDisplayFunctionGroup.AddFunction("MeterExpanded", AssignerRegularity.Path | AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Descriptors);
            }

        }

        private void BuildMasterMeterDisplayFunctionGroup()
        {
            FunctionGroup masterMeterFunctionName = new FunctionGroup("MasterMeterDisplayFunctions",
                AssignerRegularity.PathRegular, 0, 0);

            // Only the Id of the new MasterMeterDisplayFunction is added to the group.
            masterMeterFunctionName.AddFunction(
                    new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath",
                                AssignerRegularity.Path | AssignerRegularity.Master, 0, 0, "MasterFaderPath").Id);

            // LedOnId and LedOffId are both added, as the second and third entries.
            masterMeterFunctionName.AddFunction(LedOnId);
            masterMeterFunctionName.AddFunction(LedOffId);

            SelectMasterFaderPathFunction selectMasterFaderPathFunction = new SelectMasterFaderPathFunction("SelectMasterFaderPath",
                    AssignerRegularity.PathRegular, 0, 0);
            masterMeterFunctionName.AddFunction(selectMasterFaderPathFunction.Id);

            // The fifth entry makes this group's count equal to the five controls of
            // MasterMeterDisplayControls.
            masterMeterFunctionName.AddFunction(NoFunctionId);
        }
    }
}
