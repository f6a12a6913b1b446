/*
 * Holds the forty-one overview banks and a shared link-mode control for the overview screen
 * controls. Construction builds the banks, numbered 1 to 41, then the link-mode control, and
 * subscribes to its ValueChanged only afterwards, because the control does not exist until
 * BuildBanks runs. Load binds that control by name. MakeInitialAssignments pairs the bay and
 * surface control groups with their function groups. Changes of link mode assign or release the
 * path-link select switch.
 */
namespace OverviewScreen
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;

    using PRIRORA.UIFramework.Assigner;

    using PRIRORA.UtilsLib;

    using PRIRORA.AssignerGroups;

    using PRIRORA.UIFramework;

    public class DriveLoaderConditionSet : ContainerViewModel, IMakesInitialAssignments
    {
        public DriveLoaderConditionSet()
        {
            this.BuildBanks();

            this.OverviewScreenControlsLinkMode.ValueChanged += this.OnLinkModeConditionSetChanged;
        }
        #region Properties

        public ReadOnlyObservableCollection<ConfigInfoConditionSet> Banks { get; private set; }

        public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode { get; private set; }

        #endregion

        #region Methods

        private void BuildBanks()
        {
            // Each bank receives its own 1-based number, so the last bank's AssignGui offset is
            // (41 - 1) * 12 = 480.
            this.AddChildren(
                this.Banks = Enumerable.Range(1, 41).Select(bankNumber => new ConfigInfoConditionSet(bankNumber)).BuildReadOnlyObservableCollection());
            this.AddChildren(
                this.OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
        }

        public override void Load()
        {
            base.Load();

            using (var scope = new AssignerScope
                     {
                         Regularity = AssignerRegularity.GlobalStrip,
                         Regular = 2
                     })
            {
                scope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string> { { this.OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode" } });
            }
        }

        public void MakeInitialAssignments()
        {
            var bayGroup = new ControlGroupId("OverviewBay", AssignerRegularity.GlobalStrip, 2, 0);
            // The bay control group sits at global strip regular 2, while its functions use Port
            // regularity.
            var bayFunctions = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Port, 0, 0);
            Singleton<GroupManager>.Instance.Assign(bayGroup, bayFunctions);

            // The surface group and its functions share the same Special regular 0 and index 1.
            var surfaceGroup = new ControlGroupId("OverviewSurface", AssignerRegularity.Special, 0, 1);
            var surfaceFunctions = new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.Special, 0, 1);
            Singleton<GroupManager>.Instance.Assign(surfaceGroup, surfaceFunctions);
        }

        /// <summary>
        /// Records whether PathLink is currently assigned, so that switching from one non-Off mode
        /// to another does not assign it again.
        /// </summary>
        private bool pathLinkAssigned;

        private void OnLinkModeConditionSetChanged(object sender, System.EventArgs e)
        {
            // Off deassigns unconditionally, even if nothing was assigned, and clears the flag so
            // that the next non-Off value assigns afresh.
            if (OverviewScreenControlsLinkMode.Value == PathLinkMode.Off)
            {
                OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                pathLinkAssigned = false;
            }
            else if (!pathLinkAssigned)
            {
                OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.Temporary, AssignerFunctionLocation.Local, null, null, null);
                pathLinkAssigned = true;

            }
        }
        #endregion
    }
}
