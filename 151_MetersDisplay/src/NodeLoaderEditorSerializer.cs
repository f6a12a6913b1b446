/*
 * Creates thirteen meter display view models: banks 1 to 12 with expansion driven by their LEDs,
 * and a master display on bank 0 that toggles itself. It also creates a screen link mode control.
 * Load binds these views in three separate scopes: regular scope prefix "MetersDisplay.", master
 * control group prefix "MasterMeterDisplay.", and a prefix-less scope for the link mode.
 * MakeInitialAssignments registers a 12-bank group with the strip select switch manager and pairs
 * the master, global and screen control groups with their function groups. Each change of the link
 * mode runs UpdatePath, which assigns or deassigns the "PathLink" select switch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.AssignerControlFactory;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    /// <summary>
    /// Loads all the meters
    /// </summary>
    public class NodeLoaderEditorSerializer : ContainerViewModel, IMakesInitialAssignments
    {
        public NodeLoaderEditorSerializer()
        {
            // Range(1, 12) yields banks 1 through 12, and each display gets onCardMeters false.
            AddChildren(
                MeterDisplays = Enumerable.Range(1, 12).Select(bank => new DialogListEditorSerializer(bank, false)).BuildReadOnlyObservableCollection());

            // Bank 0 with onCardMeters true, so double clicks on the master display toggle
            // Expanded directly.
            AddChildren(MasterMeterDisplay = new DialogListEditorSerializer(0, true));

            AddChildren(MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());

            MetersDisplayLinkMode.ValueChanged += UpdatePath;
        }

        public ReadOnlyObservableCollection<DialogListEditorSerializer> MeterDisplays { get; }

        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode { get; private set; }

        public DialogListEditorSerializer MasterMeterDisplay { get; }

        public override void Load()
        {
            // The base load runs before any of this object's controls are built.
            base.Load();

            using (var scope = new AssignerScope { NamePrefix = "MetersDisplay." , Regularity = AssignerRegularity.Regular})
                MeterDisplays.ForEach(n => n.LoadInScope(scope));

            using (var scope = new AssignerScope { NamePrefix = "MasterMeterDisplay." , Regularity = AssignerRegularity.MasterControlGroup})
                MasterMeterDisplay.LoadInScope(scope);

            // Unlike the other two scopes, no name prefix is set and Regular is fixed at 0 here,
            // because no meter display sets it.
            using (var scope = new AssignerScope {Regularity = AssignerRegularity.MasterControlGroup, Regular = 0})
            {
                scope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        {MetersDisplayLinkMode, "MetersDisplayScreenControls.LinkMode"}
                    });
            }
        }

        public void MakeInitialAssignments()
        {
            // Normal meters display
            GuiBankGroupAssigner normalMetersDisplays = new GuiBankGroupAssigner("MetersDisplayControls",
                AssignerRegularity.Regular, 
                // 12 MetersDisplay Busses
                1,
                12,
                "MetersDisplayFunctions",
                1,
                new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Blank));

            List<NetworkFunctionId> meterDisplayIdList = new List<NetworkFunctionId>();

            // The function ids
            for (int index = 0; index < 12; index++)
            {
                const string instance = "SelectSwitch";
                meterDisplayIdList.Add(new NetworkFunctionId("MetersDisplayFunctions" + "." + instance, AssignerRegularity.Regular, 1 + index, 0));
            }

            // Registers the twelve ids together with the bank group, with 1 as the first argument.
            GuiStripSelectSwitchManager.Instance.AddBank(1, meterDisplayIdList, normalMetersDisplays);
        
            // Master Meter Display
            ControlGroupId masterControlGroupId = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.MasterControlGroup);
            FunctionGroupId masterFunctionGroup = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.MasterControlGroup);
            
            GroupManager.Instance.Assign(masterControlGroupId, masterFunctionGroup);

            // Global Display
            GroupManager.Instance.Assign(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.MasterControlGroup), new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.MasterControlGroup));

            ControlGroupId metersDisplayControlGroup = new ControlGroupId("MetersDisplayScreen", AssignerRegularity.MasterControlGroup);
            // Unlike the master and global pairs, this function group uses FunctionGroup
            // regularity while its control group uses MasterControlGroup.
            FunctionGroupId metersDisplayFunctionGroup = new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.FunctionGroup);
            GroupManager.Instance.Assign(metersDisplayControlGroup, metersDisplayFunctionGroup);

        }
        
        /// <summary>
        /// True once "PathLink" has been assigned, so further non-default link mode changes skip a
        /// repeat Assign.
        /// </summary>
        private bool m_reAssignOnReverse;
        
        private void UpdatePath(object sender, System.EventArgs e)
        {
            // Any non-default link mode counts as linked, and only the default value deassigns.
            if (MetersDisplayLinkMode.Value != default(PathLinkMode))
            {
                if (!m_reAssignOnReverse)
                {
                    // Assigns the "PathLink" switch in exclusive mode at the master location, with
                    // index 0.
                    GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0,
                        false, SelectSwitchManager.SelectSwitchMode.Exclusive, AssignerFunctionLocation.Master);
                    m_reAssignOnReverse = true;
                }
            }
            else
            {
                // Runs on every change to the default value, even if nothing was assigned.
                // Clearing the flag lets the next non-default value assign again.
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                m_reAssignOnReverse = false;
            }
        }
    }
}
