/*
 * Builds the Overview screen's view model: 41 Bank children and a link-mode control, binds that
 * control on Load, and assigns the bay and surface control groups to their function groups. When
 * the link mode changes, a PathLink select-switch assignment is made through
 * OverviewBankSelectSwitchManager on the first value other than None and removed on None, with a
 * flag recording whether it is in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;

namespace OverviewScreen
{
    /// <summary>
    /// The ViewModel for the Overview screen
    /// </summary>
    public class OverviewScreenViewModel : ContainerViewModel, IMakesInitialAssignments
    {
        /// <summary>
        /// Children are created before subscribing, because the link-mode property is only set
        /// inside InitializeChildren.
        /// </summary>
        public OverviewScreenViewModel()
        {
            InitializeChildren();
            OverviewScreenControlsLinkMode.ValueChanged += OnOverviewScreenControlsLinkModeValueChanged;
        }

        /// <summary>
        /// The bank visible on the Overview screen, on the console surface
        /// </summary>
        public ReadOnlyObservableCollection<Bank> Banks { get; private set; }

        /// <summary>
        /// The "Link Control" enabled state
        /// 
        /// This is on the screen rather than in a strip, because strips may not be present in the UI
        /// </summary>
        public EnumAssignerControlViewModel<PathLinkMode> OverviewScreenControlsLinkMode { get; private set; }

        /// <summary>
        /// Bank indices run 1 to 41, the same range as MaxOverviewBanks in GroupBuilder.
        /// </summary>
        private void InitializeChildren()
        {
            // Banks
            AddChildren(Banks = Enumerable.Range(1, 41).Select(index => new Bank(index)).BuildReadOnlyObservableCollection());
            // OverviewScreenControls
            AddChildren(OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
        }

        public override void Load()
        {
            base.Load();

            // The scope sets Regular regularity with Regular2, the same pair the OverviewBay
            // control group uses, and the link-mode control is built under the name it has in that
            // group.
            using (var assignerScope =
                new AssignerScope
                {
                    Regularity = AssignerRegularity.Regular,
                    Regular = (int)AssignerRegular.Regular2
                })
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { OverviewScreenControlsLinkMode, "OverviewScreenControls.LinkMode" }
                });
            }
        }

        /// <summary>
        /// Assign Control and Function groups
        /// </summary>
        public void MakeInitialAssignments()
        {
            // Overview Bank (Surface), 2:2
            var controlGroupId = new ControlGroupId(
                "OverviewBay",
                AssignerRegularity.Regular,
                (int)AssignerRegular.Regular2);
            var functionGroupId = new FunctionGroupId(
                "OverviewBayFunctions",
                AssignerRegularity.Controller,
                (int)AssignerController.Controller);
            // The bay ids repeat the names and regularities used when GroupBuilder built these
            // groups.
            Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);
            // Overview Mixer (Screen), 3
            controlGroupId = new ControlGroupId(
                "OverviewSurface",
                AssignerRegularity.Parent,
                (int)AssignerParent.Parent,
                (int)AssignerParent.Console);
            functionGroupId = new FunctionGroupId(
                "OverviewSurfaceFunctions",
                AssignerRegularity.Parent,
                0,
                (int)AssignerParent.Console);
            Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);
        }

        private void OnOverviewScreenControlsLinkModeValueChanged(object sender, EventArgs e)
        {
            // None removes the PathLink select-switch assignment and clears the flag, so a later
            // mode other than None assigns again.
            if (OverviewScreenControlsLinkMode.Value == PathLinkMode.None)
            {
                OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", (int)AssignerSelectSwitch.SelectSwitch);
                LinkModeInitialised = false;
            }
            else if (!LinkModeInitialised)
            {
                // Any mode other than None assigns only once; switching between two such modes
                // leaves the existing BankSelect assignment in place.
                OverviewBankSelectSwitchManager.Instance.Assign(
                    "PathLink",
                    (int)AssignerSelectSwitch.SelectSwitch,
                    isAutomatic: false,
                    mode: SelectSwitchManager.SelectSwitchMode.BankSelect,
                    functionLocation: AssignerFunctionLocation.Controller);
                LinkModeInitialised = true;
            }
        }

        /// <summary>
        /// True while the PathLink select-switch assignment made above is in place; starts false.
        /// </summary>
        private bool LinkModeInitialised;
    }
}
