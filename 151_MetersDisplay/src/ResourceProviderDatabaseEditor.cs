/*
 * Sets up the meters screen: twelve regular meter displays numbered 1 to 12, one master display
 * numbered 0, and a screen-wide link-mode control. Load binds these to assigner controls in three
 * scopes, each with its own name prefix and regularity. MakeInitialAssignments pairs control
 * groups with function groups and registers a bank of select-switch functions for the twelve
 * strips. Changes to the screen link mode assign or remove the PathLink select switch, and
 * _pathLinkAssigned records whether it is currently assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class ResourceProviderDatabaseEditor : ContainerViewModel, IMakesInitialAssignments
    {
        private readonly ReadOnlyObservableCollection<EditorTypeDatabaseEditor> _meterDisplays;
        private EnumAssignerControlViewModel<PathLinkMode> _metersDisplayLinkMode;
        private readonly EditorTypeDatabaseEditor _masterMeterDisplay;

        /// <summary>
        /// True between an Assign and the next Nominal value. It stops repeated Assign calls when
        /// the mode moves between two non-Nominal values.
        /// </summary>
        private bool _pathLinkAssigned;

        public ResourceProviderDatabaseEditor()
        {
            // Range(1, 12) yields strip numbers 1 through 12, so the first display gets regular 1
            // and the last gets regular 12.
            AddChildren(_meterDisplays = Enumerable.Range(1, 12).Select(regular => new EditorTypeDatabaseEditor(regular, false)).BuildReadOnlyObservableCollection());

            // The master uses regular 0 and isMaster true, which changes how its expansion is
            // toggled.
            AddChildren(_masterMeterDisplay = new EditorTypeDatabaseEditor(0, true));

            AddChildren(MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());

            MetersDisplayLinkMode.ValueChanged += MetersDisplayLinkMode_ValueChanged;
        }

        public ReadOnlyObservableCollection<EditorTypeDatabaseEditor> MeterDisplays
        {
            get { return _meterDisplays; }
        }

        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode
        {
            get { return _metersDisplayLinkMode; }
            private set { _metersDisplayLinkMode = value; }
        }

        public EditorTypeDatabaseEditor MasterMeterDisplay
        {
            get { return _masterMeterDisplay; }
        }

        public override void Load()
        {
            base.Load();

            // One scope is shared by all twelve regular displays, and each display sets its own
            // Regular on it before building.
            using (var assignerScope = new AssignerScope { NamePrefix = "MetersDisplay.", Regularity = AssignerRegularity.Regular })
            {
                MeterDisplays.ForEach(md => md.LoadInScope(assignerScope));
            }

            using (var assignerScope = new AssignerScope()
            {
                NamePrefix = "MasterMeterDisplay.",
                Regularity = AssignerRegularity.Master
            })
            {
                MasterMeterDisplay.LoadInScope(assignerScope);
            }

            // This scope sets no NamePrefix, only Master regularity and regular 0, for the single
            // screen-wide control.
            using (var assignerScope = new AssignerScope()
            {
                Regularity = AssignerRegularity.Master,
                Regular = 0
            })
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    {MetersDisplayLinkMode, "MetersDisplayScreenControls.LinkMode"}
                });
            }

        }

        public void MakeInitialAssignments()
        {
            // The arguments pair control-group regulars 1 to 12 with the function group starting
            // at 1, plus a blank function group id with Any regularity.
            var bankGroupAssigner = new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Regular, 1, 12,
                "MetersDisplayFunctions", 1,
                new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Any, 0, 0))
            ;

            var functions = new List<NetworkFunctionId>();

            // Adds one select-switch function per strip. Index 0 gives regular 1 and index 11
            // gives regular 12, matching the displays built in the constructor.
            for (var index = 0; index < 12; index++)
            {
                functions.Add(new NetworkFunctionId("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Regular, 1 + index, 0,
                    AssignerFunctionLocation.Encoder));
            }

            // Registers the twelve functions as bank 1, together with the assigner built above.
            GuiStripSelectSwitchManager.Instance.AddBank(1, functions, bankGroupAssigner);

            // The master and global groups are each paired one-to-one at regular 0 with Master
            // regularity.
            var masterMeterDisplayControlGroupId = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Master, 0, 0);
            var masterMeterDisplayFunctionGroupId = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.Master, 0, 0);
            
            Singleton<GroupManager>.Instance.Assign(masterMeterDisplayControlGroupId, masterMeterDisplayFunctionGroupId);

            Singleton<GroupManager>.Instance.Assign(
                new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Master, 0, 0),
                new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Master, 0, 0));
            var meterDisplayScreenControlGroupId = new ControlGroupId("MetersDisplayScreen", AssignerRegularity.Master, 0, 0);
            var meterDisplayScreenFunctionGroupId = new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.Default, 0, 0);
            Singleton<GroupManager>.Instance.Assign(meterDisplayScreenControlGroupId, meterDisplayScreenFunctionGroupId);
        }

        private void MetersDisplayLinkMode_ValueChanged(object sender, EventArgs e)
        {
            // Nominal always de-assigns PathLink and clears the flag, even when PathLink was not
            // assigned.
            if (MetersDisplayLinkMode.Value == PathLinkMode.Nominal)
            {
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                _pathLinkAssigned = false;
            }
            else if (!_pathLinkAssigned)
            {
                // Any other mode assigns PathLink at position 0 in left-right mode, but only when
                // it is not already assigned. Switching between two non-Nominal modes therefore
                // calls Assign just once.
                GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.Left_Right, AssignerFunctionLocation.NonTypedArea);
                _pathLinkAssigned = true;
            }
        }
    }
}
