/*
 * Builds the bay-level view model: 41 bank editors numbered 1 to 41 and a path link-mode control.
 * Load binds the link-mode control under Escape regularity 2. MakeInitialAssignments links the bay
 * and surface control groups to their function groups. Changing the link mode adds or removes the
 * shared "PathLink" select-switch assignment.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
    public class ProcessProviderDatabaseEditor : ContainerViewModel, IMakesInitialAssignments
    {
        /// <summary>
        /// True while the "PathLink" select-switch assignment is in place. It keeps linked modes
        /// from assigning it twice.
        /// </summary>
        private bool _SelSwGlobalOvScreenLinkageAssigned;

        public ProcessProviderDatabaseEditor()
        {
            CreateControls();

            // Subscribing is possible only after CreateControls, because that call creates the
            // link-mode control.
            OverviewScreenControlsLinkMode.ValueChanged += OverviewScreenControlsLinkModeChanged;
        }

        public ReadOnlyObservableCollection<ContextInvokerDatabaseEditor> Banks { get; private set; }
        public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode { get; private set; }

        private void CreateControls()
        {
            // With twelve strips per bank, this creates 41 * 12 = 492 strip editors.
            AddChildren(Banks = Enumerable.Range(1, 41).Select(bankNumber => new ContextInvokerDatabaseEditor(bankNumber)).BuildReadOnlyObservableCollection());

            AddChildren(OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
        }

        public override void Load()
        {
            base.Load();

            using (var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.Escape,
                Regular = 2
            })
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode" }
                });
            }

        }
        public void MakeInitialAssignments()
        {
            // The bay control group uses Escape regularity 2 but maps to a function group with
            // OpMeters regularity.
            var bayGid = new ControlGroupId(@"OverviewBay", AssignerRegularity.Escape, 2, 0);
            var sFgid = new FunctionGroupId(@"OverviewBayFunctions", AssignerRegularity.OpMeters, 0, 0);
            Singleton<GroupManager>.Instance.Assign(bayGid, sFgid);

            // The surface pair both use Raw regularity, Regular 0 and Index 1.
            bayGid = new ControlGroupId(@"OverviewSurface", AssignerRegularity.Raw, 0, 1);
            sFgid = new FunctionGroupId(@"OverviewSurfaceFunctions", AssignerRegularity.Raw, 0, 1);
            Singleton<GroupManager>.Instance.Assign(bayGid, sFgid);
        }

        private void OverviewScreenControlsLinkModeChanged(object sender, System.EventArgs e)
        {
            // Unlinked always de-assigns and clears the flag, even when nothing was assigned.
            if (OverviewScreenControlsLinkMode.Value == PathLinkMode.Unlinked)
            {
                OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                _SelSwGlobalOvScreenLinkageAssigned = false;
            }
            else
            {
                // Any other mode assigns only on the first change away from Unlinked. Moving
                // between two linked modes leaves the existing assignment alone.
                if (!_SelSwGlobalOvScreenLinkageAssigned)
                {
                    OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.Linked, AssignerFunctionLocation.Overview, null, null, null);
                    _SelSwGlobalOvScreenLinkageAssigned = true;
                }
            }
        }
    }
}
