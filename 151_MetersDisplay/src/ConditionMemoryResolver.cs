/*
 * Declares the assigner groups for the meters display: control groups name the controls each meter
 * owns, and function groups list the functions those controls can show. The two overrides split
 * the work, one declaring control groups and one declaring function groups, each calling its three
 * helpers in a fixed order. Every group built here holds exactly five entries. The per-meter
 * control groups carry a 1-based index, while the master and focus groups use Single regularity
 * with index 0.
 */
namespace MetersDisplay
{
    using System;
    using System.Linq;
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIConfig;
    using PRIRORA.GraphicsAssignerLib;

    using RegularityEditor = PRIRORA.NetworkTypes.AssignerRegularity;

    class ConditionMemoryResolver : GroupBuilder
    {
        #region Constructors
        public ConditionMemoryResolver()
        {}
        #endregion

        #region BaseOverride
        /// <summary>
        /// Declares the twelve per-meter control groups first, then the master group, then the
        /// focus group.
        /// </summary>
        protected override void BuildControlGroups()
        {
            SortOptions();
            ExtractControl();
            DeployPackage();
        }

       /// <summary>
       /// Declares one meter function group per path specifier plus a blank placeholder group,
       /// followed by the master and focus function groups.
       /// </summary>
       protected override void BuildFunctionGroups()
        {
            ViewEmulator();
            RebuildAspect();
            ProcessPartition();
        }
        #endregion

        // These are the controls that are owned by each of the 12 meters.
        private void SortOptions()
        {
            // The index runs from 1 to 12 inclusive, so meter numbers are 1-based; each pass
            // builds a distinct group that differs only by this index.
            for (int i = 1; i <= 12; i++)
            {
                // Multiple regularity with the loop index keeps the twelve groups apart even
                // though they share one name.
                ControlGroup group = new ControlGroup("MetersDisplayControls", RegularityEditor.Multiple, i, 0, AssignerControlLocation.Multiple);
                group.AddControl("MetersDisplay.SignalMeter");
                group.AddControl("MetersDisplay.MeterVisibility");
                group.AddControl("MetersDisplay.MeterAutoExpand");
                group.AddControl("MetersDisplay.ChannelBarSelect");
                group.AddControl("MetersDisplay.ToggleExpansion");
            }
        }

        // These controls are specific to the master fader.
        private void ExtractControl()
        {
            // Single regularity with index 0 gives exactly one master group, unlike the twelve
            // indexed per-meter groups.
            ControlGroup group = new ControlGroup("MasterMeterDisplayControls", RegularityEditor.Single, 0, 0, AssignerControlLocation.Multiple);
            group.AddControl("MasterMeterDisplay.SignalMeter");
            group.AddControl("MasterMeterDisplay.MeterVisibility");
            group.AddControl("MasterMeterDisplay.MeterAutoExpand");
            group.AddControl("MasterMeterDisplay.ChannelBarSelect");
            group.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        // These controls are specific to the focus fader.
        private void DeployPackage()
        {
            // Built the same way as the master group but with focus-prefixed control names.
            ControlGroup group = new ControlGroup("FocusMeterDisplayControls", RegularityEditor.Single, 0, 0, AssignerControlLocation.Multiple);
            group.AddControl("FocusMeterDisplay.SignalMeter");
            group.AddControl("FocusMeterDisplay.MeterVisibility");
            group.AddControl("FocusMeterDisplay.MeterAutoExpand");
            group.AddControl("FocusMeterDisplay.ChannelBarSelect");
            group.AddControl("FocusMeterDisplay.ToggleExpansion");
        }

        // These groups become available from a listing of all paths (on the function controls).
        private void ViewEmulator()
        {
            // Turn every regularity into a list of all meters for that regularity.
            foreach (FunctionGroupSpecifier meterGroup in PathRegularityConfig.AllPathRegularities.SelectMany(previousKeywords => GetFunctionGroupSpecifiers(previousKeywords, null, null, 0, null)))
            {
                // SelectMany flattens the specifiers of every path regularity into one sequence,
                // so a regularity yielding no specifiers adds no group. IsAudioPath picks which
                // five-function layout LoadDeployment uses.
                LoadDeployment(meterGroup.ToFunctionGroupId("MetersDisplayFunctions"), PathRegularityConfig.IsAudioPath(meterGroup.Regularity));
            }

            // The blank-path placeholder always gets the non-audio layout, because false is
            // passed.
            LoadDeployment(new FunctionGroupId("BlankMetersDisplayFunction", RegularityEditor.BlankPath, 0, 0), false);
        }

       /// <summary>
       /// Both branches add five functions so the group length does not depend on the layout. The
       /// non-audio branch puts NoFunctionId in the meter and master-selected slots and LedOffId in
       /// the name slot.
       /// </summary>
       private void LoadDeployment(FunctionGroupId previousKeywords, bool urlInstance)
        {
            FunctionGroup group = new FunctionGroup(previousKeywords);

            // For example, an audio regularity passes true and gets a live Meter function and
            // IsMasterSelectedPath, while the blank placeholder passes false and gets NoFunctionId
            // in those slots.
            if (urlInstance)
            {
                // Audio Fader
                // Meter
                group.AddFunction("Meter", null, null, null, AssignerFunctionLocation.Meter);
                // Fader name
                group.AddFunction(LedOnId);
                // Expanded
                group.AddFunction("MeterExpanded", RegularityEditor.BlankPath, 0, 0, AssignerFunctionLocation.Display);
                // Master Selected (whether this fader is the master)
                group.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Display);
                // Audio Focus expand
                group.AddFunction("MeterExpanded", RegularityEditor.BlankPath, 0, 0, AssignerFunctionLocation.Display);
            }            

            else
            {
                // NonAudio (eg Place Holder)
                // Meter
                group.AddFunction(NoFunctionId);
                // Fader name
                group.AddFunction(LedOffId);
                // Expanded (not visible)
                group.AddFunction("MeterExpanded", RegularityEditor.BlankPath, 0, 0, AssignerFunctionLocation.Display);
                // Master Selected
                group.AddFunction(NoFunctionId );
                // Focus expand
                group.AddFunction("MeterExpanded", RegularityEditor.BlankPath, 0, 0, AssignerFunctionLocation.Display);
            }
        }

        // These functions are available for the master fader.
        private void RebuildAspect()
        {
            // The master group holds five functions: the master fader path display, LedOnId,
            // LedOffId, the master-path select function and NoFunctionId.
            FunctionGroup group = new FunctionGroup("MasterMeterDisplayFunctions", RegularityEditor.Single, 0, 0);
            group.AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", RegularityEditor.BlankPath, 0, 0, "MasterFaderPath").Id);
            group.AddFunction(LedOnId);
            group.AddFunction(LedOffId);
            group.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", RegularityEditor.Single, 0, 0).Id);
            group.AddFunction(NoFunctionId);
        }

        // These functions are available for the focus fader.
        private void ProcessPartition()
        {
            // Mirrors the master group slot for slot, using focus fader path functions in place of
            // the master ones.
            FunctionGroup group = new FunctionGroup("FocusMeterDisplayFunctions", RegularityEditor.Single, 0, 0);
            group.AddFunction(new FocusMeterDisplayFunction("MasterMeter.FocusFaderPath", RegularityEditor.BlankPath, 0, 0, "FocusFaderPath").Id);
            group.AddFunction(LedOnId);
            group.AddFunction(LedOffId);
            group.AddFunction(new SelectFocusFaderPathFunction("SelectFocusFaderPath", RegularityEditor.Single, 0, 0).Id);
            group.AddFunction(NoFunctionId);
        }
    }
}
