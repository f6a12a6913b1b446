namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// ViewModel for cue options.
    /// </summary>
    public class CueOptionsViewModel : SelectablePanelViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CueOptionsViewModel"/> class.
        /// </summary>
        public CueOptionsViewModel()
        {
            // The dictionary key is the name under which this panel's selected state is reported
            // to lit switches, so renaming it changes which switch lights up.
            base.SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                {
                    "OptionsSelected", (Selected = new LedSwitchAssignerControlViewModel())
                },
            };

            // These children are created here but only get their assigner names when Load builds
            // them, so every control added here also needs an entry in the map inside Load.
            base.AddChildren(
                (Concert = new LedSwitchAssignerControlViewModel()),
                (Theatre = new LedSwitchAssignerControlViewModel()),
                (Hybrid = new LedSwitchAssignerControlViewModel()),
                (Simple = new LedSwitchAssignerControlViewModel()),
                (Accumulative = new LedSwitchAssignerControlViewModel()),
                (PathProtectFilterShowfileStore = new LedSwitchAssignerControlViewModel()));
        }

        /// <summary>
        /// Gets the Selected control view model which is the control that shows the Options panel is selected.
        /// </summary>
        public LedSwitchAssignerControlViewModel Selected { get; }

        /// <summary>
        /// Gets the control view model for the concert operation mode.
        /// </summary>
        public LedSwitchAssignerControlViewModel Concert { get; }

        /// <summary>
        /// Gets the control view model for the theatre operation mode.
        /// </summary>
        public LedSwitchAssignerControlViewModel Theatre { get; }

        /// <summary>
        /// Gets the control view model for the hybrid operation mode.
        /// </summary>
        public LedSwitchAssignerControlViewModel Hybrid { get; }

        /// <summary>
        /// Gets the control view model for the simple recall mode.
        /// </summary>
        public LedSwitchAssignerControlViewModel Simple { get; }

        /// <summary>
        /// Gets the control view model for the accumulative recall mode.
        /// </summary>
        public LedSwitchAssignerControlViewModel Accumulative { get; }

        /// <summary>
        /// Gets the control view model for the path protect filter showfile store.
        /// </summary>
        public LedSwitchAssignerControlViewModel PathProtectFilterShowfileStore { get; }

        /// <inheritdoc />
        public override void Load()
        {
            base.Load();

            // A unique scope with index 0 and the "Navigator.Options." prefix gives each control
            // one fixed name, for example "Navigator.Options.OperationModeConcert".
            using (AssignerScope assignerScope = new AssignerScope
            {
                Regularity = NetworkTypes.AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0,
                NamePrefix = "Navigator.Options.",
            })
            {
                // Scoped children must be loaded before the controls are built, so that both use
                // the same scope while it is still open.
                base.LoadAllScopedChildren(assignerScope);
                // Each string is appended to the scope prefix, so these values are the names the
                // front panel looks for and have to match exactly.
                assignerScope.BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                    {
                        { Concert, "OperationModeConcert" },
                        { Theatre, "OperationModeTheatre" },
                        { Hybrid, "OperationModeHybrid" },
                        { Simple, "RecallModeSimple" },
                        { Accumulative, "RecallModeAccumulative" },
                        { PathProtectFilterShowfileStore, "PathProtectFilterShowfileStore" },
                    });
            }
        }
    }
}
