/*
 * Builds a view model that owns twelve per-meter condition sets with starting indices 1 to 12, one
 * master set with index 0, and a link-mode selector, and connects them to the assigner system.
 * Load gives the twelve meters Variant-regularity names prefixed "MetersDisplay.", gives the
 * master Global names prefixed "MasterMeterDisplay.", and names the link mode at Global regular 0.
 * MakeInitialAssignments registers a bank of twelve select-switch functions with the strip
 * select-switch manager and pairs several control groups with their function groups. Changing the
 * link mode assigns or de-assigns the "PathLink" select switch, and a flag keeps the assignment
 * from being repeated.
 */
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
    public class ActivityTypeConditionSet : ContainerViewModel, IMakesInitialAssignments
    {
        #region Private Member Variables

        private readonly ReadOnlyObservableCollection<MenuSetConditionSet> _meterDisplays;
        private readonly MenuSetConditionSet _masterMeterDisplay;
        /// <summary>
        /// Records whether "PathLink" is currently assigned, so that a run of non-disabled
        /// link-mode values calls Assign only once; it is cleared when the mode becomes Disabled.
        /// </summary>
        private bool _linkModeAssigned;

        #endregion // Private Member Variables

        #region Constructor

        public ActivityTypeConditionSet()
        {
            // Range(1, 12) yields 1 through 12, so the meter displays get starting regulars 1 to
            // 12, all with doubleClickDisabled false.
            AddChildren(_meterDisplays = Enumerable.Range(1, 12)
                                                   .Select(index => new MenuSetConditionSet(index,
                                                                                false)).
                                                    BuildReadOnlyObservableCollection());

            // The master uses index 0 and doubleClickDisabled true, so a double action flips its
            // own Expanded state instead of pressing ToggleExpansion.
            AddChildren(_masterMeterDisplay = new MenuSetConditionSet(0, true));

            AddChildren(MetersDisplayLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
            // The handler is attached once here, so every later change of the link-mode value goes
            // through OnLinkModeChanged.
            MetersDisplayLinkMode.ValueChanged += OnLinkModeChanged;
        }

        #endregion // Constructor

        #region Public Properties

        public ReadOnlyObservableCollection<MenuSetConditionSet> MeterDisplays { get { return _meterDisplays; }}

        public EnumAssignerControlViewModel<PathLinkMode> MetersDisplayLinkMode { get; private set; }

        public MenuSetConditionSet MasterMeterDisplay { get { return _masterMeterDisplay; } }

        #endregion // Public Properties

        #region Public Methods

        public override void Load()
        {
            base.Load();

            // One scope is shared by all twelve meters; each LoadInScope writes its own starting
            // index into the scope's Regular before building its controls.
            using (var scope = new AssignerScope { NamePrefix = "MetersDisplay.", Regularity = AssignerRegularity.Variant })
            {
                MeterDisplays.ForEach(meterDisplay => meterDisplay.LoadInScope(scope));
            }

            using (var scope = new AssignerScope {NamePrefix = "MasterMeterDisplay.", Regularity = AssignerRegularity.Global})
            {
                MasterMeterDisplay.LoadInScope(scope);
            }

            // This scope has no name prefix, so the link-mode control is built under the full name
            // "MetersDisplayScreenControls.LinkMode".
            using (var scope = new AssignerScope {Regularity = AssignerRegularity.Global, Regular = 0})
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                            {
                                                { MetersDisplayLinkMode, "MetersDisplayScreenControls.LinkMode" }
                                            });
            }
        }

        public void MakeInitialAssignments()
        {
            // The range 1 to 12 lines up with the regulars given to the twelve meter displays; the
            // blank function group is passed as the last argument.
            var bankAssigner =
               new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Variant, 1, 12,
                                        "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Global23, 0, 0));

            var functionIds = new List<NetworkFunctionId>();
            // i runs from 0 to 11, giving regulars 1 to 12; for example, i = 0 adds
            // "MetersDisplayFunctions.SelectSwitch" at regular 1.
            for (var i = 0; i < 12; ++i)
            {
                functionIds.Add(
                   new NetworkFunctionId("MetersDisplayFunctions.SelectSwitch",
                                         AssignerRegularity.Variant, 1 + i, 0,
                                         AssignerFunctionLocation.LocalFunctionGroup));
            }

            // Registers the twelve select-switch function ids together with the bank assigner as
            // bank 1.
            GuiStripSelectSwitchManager.Instance.AddBank(1, functionIds, bankAssigner);

            var masterControlGroupId = new ControlGroupId("MasterMeterDisplayControls",
                                                          AssignerRegularity.Global, 0, 0);
            var masterFunctionGroupId = new FunctionGroupId("MasterMeterDisplayFunctions",
                                                            AssignerRegularity.Global, 0, 0);

            Singleton<GroupManager>.Instance.Assign(masterControlGroupId, masterFunctionGroupId);

            Singleton<GroupManager>.Instance.Assign(
                new ControlGroupId("GlobalMeterDisplayControls",
                                   AssignerRegularity.Global, 0, 0),
                new FunctionGroupId("GlobalMeterDisplayFunctions",
                                    AssignerRegularity.Global, 0, 0));

            var controlGroupId = new ControlGroupId("MetersDisplayScreen",
                                                    AssignerRegularity.Global, 0, 0);
            // The screen's function group uses Rank regularity, while its control group is Global.
            var functionGroupId =
                    new FunctionGroupId("MetersDisplayScreenFunctions",
                                        AssignerRegularity.Rank, 0, 0);
            Singleton<GroupManager>.Instance.Assign(controlGroupId, functionGroupId);
        }

        #endregion // Public Methods

        #region Event Handlers

        void OnLinkModeChanged(object sender, System.EventArgs e)
        {
            // Disabled always de-assigns and clears the flag, so the next non-disabled value
            // assigns "PathLink" again.
            if (MetersDisplayLinkMode.Value == PathLinkMode.Disabled)
            {
                GuiStripSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                _linkModeAssigned = false;
                return;
            }

            // Switching directly between two non-disabled modes keeps the existing assignment and
            // makes no further call.
            if (!_linkModeAssigned)
            {
                GuiStripSelectSwitchManager.Instance.Assign("PathLink", 0, false,
                                     SelectSwitchManager.SelectSwitchMode.Regular,
                                     AssignerFunctionLocation.DisplayScreen);
                _linkModeAssigned = true;
            }
        }

        #endregion // Event Handlers
    }
}
