using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.SmallScreen.Data
{
    /// <summary>
    /// The home page's automation panel: the selected cue's text, the timecode and its source, the
    /// fire and mode switches, the cue list details and progress and, when asked for, the scene
    /// list toggle and scroll. Its controls are the "AutomationControls" group's (AutomationGroups);
    /// its select switch is "AutomationSelected", as the page visibility group lists it.
    /// </summary>
    public class SmallAutomationViewModel : SelectablePanelViewModel
    {
        public SmallAutomationViewModel(bool hasSceneList)
        {
            HasSceneList = hasSceneList;
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel> { { "AutomationSelected", PanelSelect = new LedSwitchAssignerControlViewModel() } };
            AddChildren(SelectedCueText = new LabelDisplayViewModel(),
                        TimecodeDisplay = new LabelDisplayViewModel(),
                        TimecodeSource = new LabelDisplayViewModel(),
                        FireSelectedCue = new LedSwitchAssignerControlViewModel(),
                        TheatreMode = new LedSwitchAssignerControlViewModel(),
                        ConcertMode = new LedSwitchAssignerControlViewModel(),
                        HybridMode = new LedSwitchAssignerControlViewModel(),
                        CueListDetails = new LabelDisplayViewModel(),
                        CueProgress = new RealAssignerControlViewModel(),
                        ToggleSceneList = new LedSwitchAssignerControlViewModel(),
                        ScrollSceneList = new RealAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }
        public bool HasSceneList { get; private set; }
        public LabelDisplayViewModel SelectedCueText { get; private set; }
        public LabelDisplayViewModel TimecodeDisplay { get; private set; }
        public LabelDisplayViewModel TimecodeSource { get; private set; }
        public LedSwitchAssignerControlViewModel FireSelectedCue { get; private set; }
        public LedSwitchAssignerControlViewModel TheatreMode { get; private set; }
        public LedSwitchAssignerControlViewModel ConcertMode { get; private set; }
        public LedSwitchAssignerControlViewModel HybridMode { get; private set; }
        public LabelDisplayViewModel CueListDetails { get; private set; }
        public RealAssignerControlViewModel CueProgress { get; private set; }
        public LedSwitchAssignerControlViewModel ToggleSceneList { get; private set; }
        public RealAssignerControlViewModel ScrollSceneList { get; private set; }

        public override void Load()
        {
            base.Load();
            using (var scope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 0, Index = 0 })
            {
                var controls = new Dictionary<IBuildsAssignerControl, string>
                {
                    { SelectedCueText, "SelectedCueText" },
                    { TimecodeDisplay, "TimecodeDisplay" },
                    { TimecodeSource, "TimecodeSource" }
                };
                if (HasSceneList)
                {
                    controls.Add(ToggleSceneList, "ToggleSceneList");
                    controls.Add(ScrollSceneList, "ScrollSceneList");
                }
                scope.BuildAssignerControls(controls);

                // Fire, the three modes, cue list details and progress stand at regular 1 in the group.
                scope.Regular = 1;
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { FireSelectedCue, "FireSelectedCue" },
                    { TheatreMode, "AutomationTheatreMode" },
                    { ConcertMode, "AutomationConcertMode" },
                    { HybridMode, "AutomationHybridMode" },
                    { CueListDetails, "CueListDetails" },
                    { CueProgress, "CueProgress" }
                });
            }
        }
    }
}
