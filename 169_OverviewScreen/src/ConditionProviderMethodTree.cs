/*
 * Builds the root of the overview screen from forty-one banks, numbered 1 to 41, plus one
 * link-mode control. MakeInitialAssignments maps the overview bay and the overview surface control
 * groups to their function groups through the shared group manager. Each change of the link-mode
 * value adds or removes the path-link select switch on the shared bank select-switch manager. A
 * flag kept between changes makes sure the switch is assigned only once while the mode stays
 * non-attached.
 */
namespace OverviewScreen {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    public class ConditionProviderMethodTree : ContainerViewModel, IMakesInitialAssignments {
        private ReadOnlyObservableCollection<ActionSetMethodTree> banks;
        private EnumAssignerControlViewModel<PathLinkMode> linkMode;
        /// <summary>
        /// Tracks whether PathLink is assigned, so that successive non-attached values assign it
        /// only once.
        /// </summary>
        private bool pathLinkAssigned;

        public ConditionProviderMethodTree() {
            CreateChildren();
            // Subscribing must come after CreateChildren, because the link-mode control is null
            // until that call creates it.
            OverviewScreenControlsLinkMode.ValueChanged += OnLinkModeChanged;
        }

        public ReadOnlyObservableCollection<ActionSetMethodTree> Banks {
            get { return banks; }
            private set { banks = value; }
        }

        public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode {
            get { return linkMode; }
            private set { linkMode = value; }
        }

        private void CreateChildren() {
            AddChildren(Banks = Enumerable.Range(1, 41).Select(bankNumber => new ActionSetMethodTree(bankNumber)).BuildReadOnlyObservableCollection());
            AddChildren(OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
        }

        public override void Load() {
            base.Load();

            using (var scope = new AssignerScope { Regularity = AssignerRegularity.regular, Regular = 2 }) {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() { { OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode" } });
            }
        }

        public void MakeInitialAssignments() {
            // The bay control group is a regular group with index 2 and maps to a global function
            // group; the surface pair below uses subsection index 1 on both sides.
            var overviewBarControlGroup = new ControlGroupId("OverviewBay", AssignerRegularity.regular, 2, 0);
            var overviewBarFunctionalGroup = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.global, 0, 0);
            Singleton<GroupManager>.Instance.Assign(overviewBarControlGroup, overviewBarFunctionalGroup);
            overviewBarControlGroup = new ControlGroupId("OverviewSurface", AssignerRegularity.subsection, 0, 1);
            overviewBarFunctionalGroup = new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.subsection, 0, 1);
            Singleton<GroupManager>.Instance.Assign(overviewBarControlGroup, overviewBarFunctionalGroup);
        }

        private void OnLinkModeChanged(object sender, System.EventArgs e) {
            // Attached mode always removes PathLink and clears the flag, even when it was not
            // assigned; any other value assigns it in pinned mode unless the flag shows it is
            // already assigned.
            if (OverviewScreenControlsLinkMode.Value == PathLinkMode.attached) {
                OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                pathLinkAssigned = false;
                return;
            }

            if (!pathLinkAssigned) {
                OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.SELECT_MODE_PINNED);
                pathLinkAssigned = true;
            }
        }
    }
}
