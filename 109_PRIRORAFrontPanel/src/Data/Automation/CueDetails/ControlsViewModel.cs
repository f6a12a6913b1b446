/*
 * Exposes the cue navigator's control buttons and the group-edit status LED as assigner controls.
 * The constructor creates each control and registers it as a child. Selected is kept separately
 * under the ControlsSelected key of the selectable view controls. Load opens one console-wide
 * assigner scope, loads the scoped children and binds each control to its name under the
 * Navigator.Controls. prefix.
 */
namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    public class ControlsViewModel : SelectablePanelViewModel
    {
        public ControlsViewModel()
        {
            // Selected is reached through this dictionary key rather than through the child list
            // built below.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "ControlsSelected", (Selected = new LedSwitchAssignerControlViewModel()) }
            };

            AddChildren(New = new LedSwitchAssignerControlViewModel(),
                Store = new LedSwitchAssignerControlViewModel(),
                Undo = new LedSwitchAssignerControlViewModel(),
                AutoStore = new LedSwitchAssignerControlViewModel(),
                Preview = new LedSwitchAssignerControlViewModel(),
                Home = new LedSwitchAssignerControlViewModel(),
                AutoRenumberId = new LedSwitchAssignerControlViewModel(),
                Relative = new LedSwitchAssignerControlViewModel(),
                Absolute = new LedSwitchAssignerControlViewModel(),
                GroupEditPress = new LedSwitchAssignerControlViewModel(),
                GroupEditHold = new LedSwitchAssignerControlViewModel(),
                GroupEditStatus = new LedAssignerControlViewModel(),
                ReorderCueList = new LedSwitchAssignerControlViewModel(),
                EnableAllInputs = new LedSwitchAssignerControlViewModel(),
                DisableAllInputs = new LedSwitchAssignerControlViewModel(),
                EnableAllOutputs = new LedSwitchAssignerControlViewModel(),
                DisableAllOutputs = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel Selected { get; }
        public LedSwitchAssignerControlViewModel Relative { get; }
        public LedSwitchAssignerControlViewModel Absolute { get; }
        public LedSwitchAssignerControlViewModel GroupEdit { get; private set; }
        public LedSwitchAssignerControlViewModel Preview { get; }
        public LedSwitchAssignerControlViewModel Home { get; }
        public LedSwitchAssignerControlViewModel New { get; }
        public LedSwitchAssignerControlViewModel Undo { get; }
        public LedSwitchAssignerControlViewModel AutoStore { get; }
        public LedSwitchAssignerControlViewModel Store { get; }
        public LedSwitchAssignerControlViewModel AutoRenumberId { get; }
        public LedSwitchAssignerControlViewModel ReorderCueList { get; }
        public LedSwitchAssignerControlViewModel EnableAllInputs { get; }
        public LedSwitchAssignerControlViewModel DisableAllInputs { get; }
        public LedSwitchAssignerControlViewModel EnableAllOutputs { get; }
        public LedSwitchAssignerControlViewModel DisableAllOutputs { get; }
        public LedSwitchAssignerControlViewModel GroupEditPress { get; }
        public LedSwitchAssignerControlViewModel GroupEditHold { get; }
        public LedAssignerControlViewModel GroupEditStatus { get; }

        public override void Load()
        {
            // The base load runs before any control is bound in the scope below.
            base.Load();

            // All controls share the console-wide regularity, regular 1 and index 0, and differ only
            // by the name that follows the prefix.
            using (var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0,
                NamePrefix = "Navigator.Controls."
            })
            {
                // Scoped children are loaded before the named controls are built, both inside the
                // same scope, which is disposed when the using block ends.
                LoadAllScopedChildren(scope);
                // Each key maps a control to the name that follows the prefix, so New is bound as
                // Navigator.Controls.New. Names need not match the property: Undo maps to
                // UndoFire, and the two group-edit buttons and the LED map to dotted sub-names.
                // Selected is not in this map.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { New, "New" },
                    { Store, "Store" },
                    { Undo, "UndoFire" },
                    { AutoStore, "AutoStore" },
                    { Preview, "Preview" },
                    { Home, "Home" },
                    { AutoRenumberId, "AutoRenumberId" },
                    { Relative, "Relative" },
                    { Absolute, "Absolute" },
                    { GroupEditPress, "GroupEdit.PressButton" },
                    { GroupEditHold, "GroupEdit.PressHoldButton" },
                    { GroupEditStatus, "GroupEdit.StatusLed" },
                    { ReorderCueList, "ReorderCueList" },
                    { EnableAllInputs, "EnableAllInputs" },
                    { DisableAllInputs, "DisableAllInputs" },
                    { EnableAllOutputs, "EnableAllOutputs" },
                    { DisableAllOutputs, "DisableAllOutputs" }
                });
            }
        }
    }
}
