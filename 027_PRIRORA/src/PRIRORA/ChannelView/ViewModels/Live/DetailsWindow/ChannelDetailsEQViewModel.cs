/*
 * Builds the EQ panel of a channel's details window and ties its selection to the shared path
 * presets. The selection switch is kept in SelectableViewControls under "EQSelected" rather than
 * among the children, and turning it on makes the presets view model offer its equaliser section.
 * The constructor creates a six-band parametric EQ control plus the bypass, band reset and filter
 * picker switches as children. Load opens a per-console scope, loads the EQ control first and then
 * binds each group of switches under its own prefix.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    using NetworkTypes;
    using UIFramework.Assigner;
    using ViewModel.Presets;

    public class ChannelDetailsEQViewModel : SelectablePanelViewModel
    {
        #region Private Fields

        /// <summary>
        /// Assigned inside the SelectableViewControls initializer, so it is already set when the
        /// event subscription that follows runs.
        /// </summary>
        readonly LedSwitchAssignerControlViewModel selected;
        readonly LedSwitchAssignerControlViewModel eqIn;
        readonly LedSwitchAssignerControlViewModel eqReset;
        readonly LedSwitchAssignerControlViewModel filterIn;
        readonly LedSwitchAssignerControlViewModel filterReset;
        readonly EqControlViewModel eqControlVm;
        readonly LedSwitchAssignerControlViewModel band1Reset;
        readonly LedSwitchAssignerControlViewModel band2Reset;
        readonly LedSwitchAssignerControlViewModel band3Reset;
        readonly LedSwitchAssignerControlViewModel band4Reset;
        readonly LedSwitchAssignerControlViewModel highPassReset;
        readonly LedSwitchAssignerControlViewModel lowPassReset;
        readonly LedSwitchAssignerControlViewModel filterPickerSwitch1;
        readonly LedSwitchAssignerControlViewModel filterPickerSwitch2;
        readonly LedSwitchAssignerControlViewModel filterPickerSwitch3;
        /// <summary>
        /// Supplied by the caller and used only when the selection switch turns on.
        /// </summary>
        readonly PathPresetsViewModel presetsViewModel;

        #endregion

        #region Constructor 

        public ChannelDetailsEQViewModel(PathPresetsViewModel presets)
        {
            presetsViewModel = presets;

            // Replaces the whole selectable controls dictionary with a single entry that holds the
            // selection switch.
            this.SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>()
            {
                {"EQSelected", selected = new LedSwitchAssignerControlViewModel()}
            };
            
            // Must come after selected is assigned; if these lines were swapped, Selected would
            // still be null and this line would throw.
            Selected.BoolLedStateChanged += OnSelectedChanged;

            // The EQ control is built for the Parametric6EQ rack type. The switches after it are
            // plain LED switches, told apart only by the names Load gives them.
            AddChildren(
                eqControlVm = new EqControlViewModel(EffectsRackType.Parametric6EQ),
                eqIn = new LedSwitchAssignerControlViewModel(),
                eqReset = new LedSwitchAssignerControlViewModel(),
                filterIn = new LedSwitchAssignerControlViewModel(),
                filterReset = new LedSwitchAssignerControlViewModel(),
                band1Reset = new LedSwitchAssignerControlViewModel(),
                band2Reset = new LedSwitchAssignerControlViewModel(),
                band3Reset = new LedSwitchAssignerControlViewModel(),
                band4Reset = new LedSwitchAssignerControlViewModel(),
                highPassReset = new LedSwitchAssignerControlViewModel(),
                lowPassReset = new LedSwitchAssignerControlViewModel(),
                filterPickerSwitch1 = new LedSwitchAssignerControlViewModel(),
                filterPickerSwitch2 = new LedSwitchAssignerControlViewModel(),
                filterPickerSwitch3 = new LedSwitchAssignerControlViewModel()
                );
        }

        #endregion

        #region Public Properties

        public LedSwitchAssignerControlViewModel Selected { get { return selected; } }

        public LedSwitchAssignerControlViewModel EQIn { get { return eqIn; } }

        public LedSwitchAssignerControlViewModel EQReset { get { return eqReset; } }

        public LedSwitchAssignerControlViewModel FilterIn { get { return filterIn; } }
        
        public LedSwitchAssignerControlViewModel FilterReset { get { return filterReset; } }

        public EqControlViewModel EqControlVm { get { return eqControlVm; } }

        public LedSwitchAssignerControlViewModel Band1Reset { get { return band1Reset; } }

        public LedSwitchAssignerControlViewModel Band2Reset { get { return band2Reset; } }

        public LedSwitchAssignerControlViewModel Band3Reset { get { return band3Reset; } }

        public LedSwitchAssignerControlViewModel Band4Reset { get { return band4Reset; } }

        public LedSwitchAssignerControlViewModel HighPassReset { get { return highPassReset; } }

        public LedSwitchAssignerControlViewModel LowPassReset { get { return lowPassReset; } }

        public LedSwitchAssignerControlViewModel FilterPickerSwitch1 { get { return filterPickerSwitch1; } }

        public LedSwitchAssignerControlViewModel FilterPickerSwitch2 { get { return filterPickerSwitch2; } }

        public LedSwitchAssignerControlViewModel FilterPickerSwitch3 { get { return filterPickerSwitch3; } }
        #endregion

        #region Private Properties

        /// <summary>
        /// Acts only when the switch turns on; turning it off leaves the presets section as it was.
        /// The section is set to Equaliser with the label "EQ".
        /// </summary>
        private void OnSelectedChanged(object sender, System.EventArgs e)
        {
            if (Selected.BoolLedState)
                presetsViewModel.SetAvailableSection(PresetUISection.Equaliser, "EQ");
        }

        #endregion

        #region Loading Methods

        public override void Load()
        {
            base.Load();
            // Every binding below shares this per-console scope, which is disposed at the end of
            // the using block.
            using (var topScope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole) })
            {
                // The EQ control gets its own "BayFullEq." scope, which is disposed as soon as the
                // control has loaded.
                using (var eqScope = topScope.Extend("BayFullEq."))
                {
                    EqControlVm.LoadInScope(eqScope);
                }

                // EQ bypass and filter bypass both use the names "In" and "Reset". Only the
                // "BypassEQ." and "BypassFilter." prefixes tell the two pairs apart.
                topScope.Extend("BypassEQ.")
                .BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
                    {
                        {EQIn, "In"},
                        {EQReset, "Reset"}
                    });

                topScope.Extend("BypassFilter.")
                .BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
                    {
                        {FilterIn, "In"},
                        {FilterReset, "Reset"}
                    });

                // The four band resets and the high-pass and low-pass resets all share the
                // "EQBandResetPicker." prefix.
                topScope.Extend("EQBandResetPicker.")
                .BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
                    {
                        {Band1Reset, "Band1Reset"},
                        {Band2Reset, "Band2Reset"},
                        {Band3Reset, "Band3Reset"},
                        {Band4Reset, "Band4Reset"},
                        {HighPassReset, "HighPassReset"},
                        {LowPassReset, "LowPassReset"}
                    });

                // The three filter picker switches are bound under "FilterPicker.", the last group
                // to load.
                topScope.Extend("FilterPicker.")
                .BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
                    {
                        {FilterPickerSwitch1, "FilterPickerSwitch1"},
                        {FilterPickerSwitch2, "FilterPickerSwitch2"},
                        {FilterPickerSwitch3, "FilterPickerSwitch3"}
                    });
            }
        }

        #endregion
    }
}
