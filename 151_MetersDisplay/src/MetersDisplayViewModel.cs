/*
 * Builds the full meters display: twelve regular strips with regulars 1 to 12, one master strip
 * with regular 0, and a screen-level link-mode control. Load binds them to assigner controls in
 * three separate scopes. MakeInitialAssignments pairs the strips' control bank with their
 * functions, registers twelve select-switch functions as bank 1, and assigns the master, global
 * and screen groups. Changes to the screen link mode assign or remove a PathLink select switch.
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
    public class MetersDisplayViewModel : ContainerViewModel, IMakesInitialAssignments
    {
        private readonly ReadOnlyObservableCollection<MeterDisplayViewModel> meterDisplays;
        private EnumAssignerControlViewModel<PathLinkMode> metersDisplayLinkMode;
        private readonly MeterDisplayViewModel masterMeterDisplay;
        /// <summary>
        /// Tracks whether PathLink is currently assigned, so OnLinkModeChanged assigns it once,
        /// however many non-Deselect values arrive in a row.
        /// </summary>
        private bool pathLinkAssigned;

        public MetersDisplayViewModel()
        {
            // Enumerable.Range(1, 12) yields 1 to 12, so the strips' regulars match the function
            // regulars (1 + index) built in MakeInitialAssignments.
            AddChildren(meterDisplays =
                Enumerable.Range( 1, 12).Select(CreateMeterDisplay).BuildReadOnlyObservableCollection());
            var css = this;
            css.AddChildren(masterMeterDisplay = new MeterDisplayViewModel(0, true));
            AddChildren(MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
            MetersDisplayLinkMode.ValueChanged += OnLinkModeChanged;
        }

        public ReadOnlyObservableCollection<MeterDisplayViewModel> MeterDisplays => meterDisplays;

        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode
        {
            get => metersDisplayLinkMode;
            private set => metersDisplayLinkMode = value;
        }

        public MeterDisplayViewModel MasterMeterDisplay => masterMeterDisplay;

        public override void Load()
        {
            base.Load();
            // All regular strips load into this single scope with Regular regularity. Each
            // LoadInScope call sets the scope's Regular to that strip's index before it builds the
            // strip's controls.
            using (var assignerScope = new AssignerScope{NamePrefix = $"{nameof (MetersDisplay)}.",
                       Regularity = AssignerRegularity.Regular})
            {
                MeterDisplays.ForEach(LoadMeterDisplay);

                void LoadMeterDisplay(MeterDisplayViewModel meterDisplay)
                {
                    meterDisplay.LoadInScope(assignerScope);
                }
            }

            // The master loads in a Library scope, and its LoadInScope sets Regular to 0.
            using (var assignerScope = new AssignerScope{NamePrefix = $"{nameof(MasterMeterDisplay)}.",
                Regularity = AssignerRegularity.Library})
            {
                MasterMeterDisplay.LoadInScope(assignerScope);
            }

            // No NamePrefix is set here, unlike in the two scopes above.
            using (var assignerScope = new AssignerScope
                   {
                       Regularity = AssignerRegularity.Library, Regular = 0
                   })
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>{{MetersDisplayLinkMode, "MetersDisplayScreenControls.LinkMode"}});
            }
        }

        private MeterDisplayViewModel CreateMeterDisplay(int regular)
        {
            return new MeterDisplayViewModel(regular, false);
        }

        public void MakeInitialAssignments()
        {
            // The bank covers regulars 1 to 12 of MetersDisplayControls together with
            // MetersDisplayFunctions, and BlankMetersDisplayFunction is passed as the final group.
            var guiBankGroupAssigner = new
                GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Regular, 1, 12,
                    "MetersDisplayFunctions", 1,
                    new FunctionGroupId("BlankMetersDisplayFunction",
                        AssignerRegularity.LibraryPlus, 0, 0));
            var networkFunctionIdList = new List<NetworkFunctionId>();
            // Indices 0 to 11 give regulars 1 to 12: one local SelectSwitch function per regular
            // strip, all registered together as bank 1.
            for (var index = 0; index < 12; ++index)
            {
                networkFunctionIdList.Add(new NetworkFunctionId("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Regular, 1 + index, 0, AssignerFunctionLocation.Local));
            }
            GuiStripSelectSwitchManager.Instance.AddBank(1, networkFunctionIdList, guiBankGroupAssigner);

            var masterMeterDisplayControlId = new ControlGroupId("MasterMeterDisplayControls",
                AssignerRegularity.Library, 0, 0);
            var masterMeterDisplayFunctionId = new FunctionGroupId("MasterMeterDisplayFunctions",
                AssignerRegularity.Library, 0, 0);
            Singleton<GroupManager>.Instance.Assign(masterMeterDisplayControlId, masterMeterDisplayFunctionId);

            var globalMeterDisplayControlId = new ControlGroupId("GlobalMeterDisplayControls",
                AssignerRegularity.Library, 0, 0);
            var globalMeterDisplayFunctionId = new FunctionGroupId("GlobalMeterDisplayFunctions",
                AssignerRegularity.Library, 0, 0);
            Singleton<GroupManager>.Instance.Assign(globalMeterDisplayControlId, globalMeterDisplayFunctionId);

            // Unlike the other pairs, the screen function group uses Socket regularity while its
            // control group stays Library.
            var metersDisplayScreenControlId = new ControlGroupId("MetersDisplayScreen",
                AssignerRegularity.Library, 0, 0);
            var metersDisplayScreenFunctionId = new FunctionGroupId("MetersDisplayScreenFunctions",
                AssignerRegularity.Socket, 0, 0);
            Singleton<GroupManager>.Instance.Assign(metersDisplayScreenControlId,
                metersDisplayScreenFunctionId);
        }

        private void OnLinkModeChanged(object sender, EventArgs e)
        {
            // Example: Deselect removes PathLink and clears the flag. A later switch to any other
            // mode assigns it again, while moving between two non-Deselect modes assigns nothing
            // further.
            if (MetersDisplayLinkMode.Value == PathLinkMode.Deselect)
            {
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                pathLinkAssigned = false;
            }
            else
            {
                if (pathLinkAssigned)
                {
                    return;
                }

                GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0, false,
                    SelectSwitchManager.SelectSwitchMode.PushesExistingBanks, AssignerFunctionLocation.Socket);
                pathLinkAssigned = true;
            }
        }
    }
}
