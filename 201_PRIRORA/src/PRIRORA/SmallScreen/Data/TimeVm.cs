/*
 * Defines the view model for the delay time panel. The constructor creates one view model per
 * panel element, and Load binds them to assigner controls inside a single per-console scope. Only
 * TimeControlVm is registered through AddChildren, and the other members are built or loaded
 * explicitly in Load. The two time/distance view models each load under their own prefixed
 * extension of that scope.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{
    /// <summary>
    /// This defines what is configurable on the small screen for
    /// the delay time panel.
    /// </summary>
    public class TimeVm : SelectablePanelViewModel
    {
        public TimeVm()
        {
            // PanelSelect is assigned inside the initializer, so the property and the dictionary
            // entry refer to the same object.
            SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "TimeSelected", PanelSelect = new LedSwitchAssignerControlViewModel() }
            };

            AddChildren(TimeControlVm = new TimeControlViewModel());

            DelayDisplay = new LabelDisplayViewModel();

            DelayTime = new TimeDistanceViewModel();

            DelayDistance = new TimeDistanceViewModel();

            DelayDec = new LedSwitchAssignerControlViewModel();

            DelayInc = new LedSwitchAssignerControlViewModel();

            DelaySelected = new LedSwitchAssignerControlViewModel();
        }

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }
        public LedSwitchAssignerControlViewModel DelaySelected { get; private set; }
        public TimeControlViewModel TimeControlVm { get; private set; }
        public LabelDisplayViewModel DelayDisplay { get; private set; }
        public TimeDistanceViewModel DelayTime { get; private set; }
        public TimeDistanceViewModel DelayDistance { get; private set; }
        public LedSwitchAssignerControlViewModel DelayDec { get; private set; }
        public LedSwitchAssignerControlViewModel DelayInc { get; private set; }

        public override void Load()
        {
            base.Load();

            // The scope uses PerConsole regularity with Regular 1 and Index 0, and the using block
            // disposes it once loading ends, so every load for this panel must happen inside the
            // block.
            using (var scope = new AssignerScope
            {
                Regularity = NetworkTypes.AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0
            })
            {
                // Load up the root:
                LoadAllScopedChildren(scope);

                // Most things need this done to them so do it all here:
                scope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    { DelaySelected, "DelaySelected" },
                    { DelayDisplay, "DelayDisplay" },
                    { DelayDec, "DelayDec" },
                    { DelayInc, "DelayInc" }
                });

                // Manually load the special stuff:
                DelayTime.LoadInScope(scope.Extend("DelayTimeCtrl."));
                // Like DelayTime above, this loads under its own prefixed scope, so the two
                // TimeDistanceViewModel instances bind to separately named controls.
                DelayDistance.LoadInScope(scope.Extend("DelayDistanceCtrl."));
            }
        }
    }
}
