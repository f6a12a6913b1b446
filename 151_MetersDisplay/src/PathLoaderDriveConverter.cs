/*
 * Builds the meters screen: twelve strip meters with ids 1 to 12, one master meter with id 0, and
 * a screen-wide link-mode control. Load binds their controls in three scopes. Strips use Global
 * regularity and the prefix "MetersDisplay.". The master uses Connected regularity and the prefix
 * "MasterMeterDisplay.". The link mode uses Connected regularity with Regular 0 and no prefix.
 * MakeInitialAssignments banks the twelve strip select switches and assigns the master, global and
 * screen control groups to their function groups. Link-mode changes then add or remove the
 * PathLink select-switch assignment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class PathLoaderDriveConverter : ContainerViewModel, IMakesInitialAssignments
    {
        /// <summary>
        /// Records whether PathLink is currently assigned, so non-Solo link modes assign it only
        /// once.
        /// </summary>
        private bool pathLinkAssigned;

        public PathLoaderDriveConverter()
        {
            // Enumerable.Range(1, 12) yields ids 1 to 12, each passed as the strip's assigner id
            // with forMasterMeter false.
            AddChildren(MeterDisplays = Enumerable.Range(1, 12).Select(index => new AspectTokenDriveConverter(index, false))
                .BuildReadOnlyObservableCollection());
            // The master uses id 0 and forMasterMeter true, so its double click toggles Expanded
            // locally.
            AddChildren(MasterMeterDisplay = new AspectTokenDriveConverter(0, true));
            AddChildren(MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());

            MetersDisplayLinkMode.ValueChanged += SelectEmulatorAndAddCommand;
        }

        public ReadOnlyObservableCollection<AspectTokenDriveConverter> MeterDisplays { get; }
        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode { get; private set; }
        public AspectTokenDriveConverter MasterMeterDisplay { get; }

        public override void Load()
        {
            // Base loading runs before any assigner controls are built.
            base.Load();
            
            using (var assignerScope = new AssignerScope
                {NamePrefix = "MetersDisplay.", Regularity = AssignerRegularity.Global})
                MeterDisplays.ForEach(item => item.LoadInScope(assignerScope));

            using (var assignerScope = new AssignerScope
            {
                NamePrefix = "MasterMeterDisplay.",
                Regularity = AssignerRegularity.Connected
            })
                MasterMeterDisplay.LoadInScope(assignerScope);

            // Regular 0 matches the Connected, id-0 groups used for the master in
            // MakeInitialAssignments.
            using (var assignerScope = new AssignerScope
                {Regularity = AssignerRegularity.Connected, Regular = 0})
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {MetersDisplayLinkMode, "MetersDisplayScreenControls.LinkMode"}
                });
        }

        public void MakeInitialAssignments()
        {
            // Groups the per-strip meter controls with the strip functions, using a
            // Session-regularity blank function group.
            var bankerGroup = new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Global, 1, 12,
                "MetersDisplayFunctions", 1,
                new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Session));

            var functionsInBank = new List<NetworkFunctionId>();
            // i runs 0 to 11, giving select-switch functions with regulars 1 to 12 that match the
            // strip ids.
            for (var i = 0; i < 12; i++)
                functionsInBank.Add(new NetworkFunctionId("MetersDisplayFunctions.SelectSwitch",
                    AssignerRegularity.Global, 1 + i));

            // Registers those twelve select-switch functions as bank 1 with the select-switch
            // manager.
            GuiStripSelectSwitchManager.Instance.AddBank(1, functionsInBank, bankerGroup);

            var megaterGroupId = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Connected, 0);
            var megafunkGroupId = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.Connected, 0);
            // Pairs the master meter's controls and functions, both Connected with regular 0.
            Singleton<GroupManager>.Instance.Assign(megaterGroupId,megafunkGroupId);
            Singleton<GroupManager>.Instance.Assign( new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Connected, 0),
                new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Connected, 0));

            // The screen functions use Emulator regularity while their controls use Connected.
            var globalFunctionGroupId = new FunctionGroupId("MetersDisplayScreenFunctions",
                AssignerRegularity.Emulator);
            Singleton<GroupManager>.Instance.Assign(new ControlGroupId("MetersDisplayScreen",
                    AssignerRegularity.Connected),
                globalFunctionGroupId);
        }

        private void SelectEmulatorAndAddCommand(object nameToken, EventArgs reasonCount)
        {
            // Solo removes the PathLink assignment and clears the flag, so the next non-Solo mode
            // assigns it again.
            if (MetersDisplayLinkMode.Value == PathLinkMode.Solo)
            {
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                pathLinkAssigned = false;
            }
            else
            {
                // Switching between two non-Solo modes leaves the existing assignment alone
                // instead of assigning PathLink twice.
                if (!pathLinkAssigned)
                {
                    GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0, false,
                        SelectSwitchManager.SelectSwitchMode.Normal,
                        AssignerFunctionLocation.ConnectedScreen, null);
                    pathLinkAssigned = true;
                }
            }
        }
    }
}
