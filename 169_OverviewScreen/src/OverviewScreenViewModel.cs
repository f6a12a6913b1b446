/*
 * Builds the overview screen from 41 banks, numbered 1 to 41, and a link-mode control. Load
 * registers that control, and MakeInitialAssignments pairs the bay and surface control groups with
 * their function groups. A change of link mode assigns or removes a PathLink select-switch
 * function on the select-switch manager that the banks also use. A flag stops repeated non-Off
 * values from assigning it twice.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace OverviewScreen
{
    public class OverviewScreenViewModel : ContainerViewModel, IMakesInitialAssignments
    {
        public OverviewScreenViewModel()
        {
            CreateChildren();
            // The subscription must follow CreateChildren, since the control it attaches to is
            // created there.
            OverviewScreenControlsLinkMode.ValueChanged += OnLinkModeChanged;
        }

        public ReadOnlyObservableCollection<OverviewBank> Banks { get { return banks; } private set { banks = value; } }

        public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode { get { return linkMode; } private set { linkMode = value; } }

        private void CreateChildren()
        {
            // Numbering starts at 1, so the (BankNumber - 1) offset in OverviewBank starts at zero
            // for the first bank.
            AddChildren(Banks = EnumerableExtensions.BuildReadOnlyObservableCollection(Enumerable.Range(1, 41).Select(bankNumber => new OverviewBank(bankNumber))));
            AddChildren(OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
        }
        public override void Load()
        {
            base.Load();
            // The scope has no NamePrefix, so the control is built under the full name
            // "OverviewScreenControls.LinkMode".
            using (var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.Global,
                Regular = 2
            })
                scope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    { OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode" }
                });
        }
        public void MakeInitialAssignments()
        {
            // The bay pair uses Global and Controller regularities, while the surface pair uses
            // Surface on both sides with index 1. The two variables are reused for the second
            // pair.
            var groupInfo = new ControlGroupId("OverviewBay", AssignerRegularity.Global, 2, 0);
            
            var funGroup = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Controller, 0, 0);
            Singleton<GroupManager>.Instance.Assign(groupInfo, funGroup);
            
            groupInfo = new ControlGroupId("OverviewSurface", AssignerRegularity.Surface, 0, 1);
            
            funGroup = new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.Surface, 0, 1);
            Singleton<GroupManager>.Instance.Assign(groupInfo, funGroup);
        }

        private void OnLinkModeChanged(object sender, EventArgs e)
        {
            // Off always deassigns and clears the flag, even if nothing was assigned. Any other
            // value assigns only when the flag is false, so switching between two non-Off modes
            // does not assign again.
            if (OverviewScreenControlsLinkMode.Value == PathLinkMode.Off)
            {
                OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                pathLinkAssigned = false;
            }
            else if(!pathLinkAssigned)
            {
                OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0,false, SelectSwitchManager.SelectSwitchMode.MultiPress250, AssignerFunctionLocation.StripAssignArea);
                pathLinkAssigned = true;
            }
        }

        private ReadOnlyObservableCollection<OverviewBank> banks;
        private EnumAssignerControlViewModel<PathLinkMode> linkMode;
        /// <summary>
        /// This is true only between an assignment and the next change to Off.
        /// </summary>
        private bool pathLinkAssigned;
    }
}
