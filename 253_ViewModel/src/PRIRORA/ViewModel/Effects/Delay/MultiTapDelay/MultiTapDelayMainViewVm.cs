using System.Collections.Generic;
using JetBrains.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Delay.MultiTapDelay {
    /// <summary>
    /// Multi-tap delay view with a mix control, a tap delay panel and, for each tap, a select
    /// button, a reset button, a status light and a multi-switch that groups them.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class MultiTapDelayMainViewVm : ContainerViewModel, ILoadsInAssignerScope {


        /// <summary>
        /// numTaps sets the length of every per-tap array; zero gives empty arrays and no per-tap
        /// controls, and a negative value makes the array allocation throw.
        /// </summary>
        public MultiTapDelayMainViewVm(EffectsRackType effectsRackType, int numTaps) {
            this.EffectType = effectsRackType;
            this.NumTaps = numTaps;

            // The arrays are allocated before the loop fills them, and every index from 0 to
            // NumTaps-1 is filled there.
            this.TapSelect = new LedSwitchAssignerControlViewModel[this.NumTaps];
            this.TapReset = new LedSwitchAssignerControlViewModel[this.NumTaps];
            this.TapSelectedStatus = new LedAssignerControlViewModel[this.NumTaps];
            this.TapSelectMultiSwitch = new MultiSwitchViewModel[this.NumTaps];


            // The shared controls are added as children once, before any per-tap controls.
            this.AddChildren(this.Mix = new SelectableRealAssignerControlData(), this.MixDisplay = new LabelDisplayViewModel(), this.DelayTap = new TapDelayMainViewVm()
            );


            for (int i = 0; i < this.NumTaps; i++) {
                // The multi-switch takes the select and reset instances that were just created, so
                // one physical button drives both the press action and the press-and-hold action.
                this.AddChildren(this.TapSelect[i] = new LedSwitchAssignerControlViewModel(), this.TapReset[i] = new LedSwitchAssignerControlViewModel(), this.TapSelectedStatus[i] = new LedAssignerControlViewModel(), this.TapSelectMultiSwitch[i] = new MultiSwitchViewModel(new List<LedSwitchAssignerControlViewModel> { this.TapSelect[i], this.TapReset[i] })
                );
            }
        }


        /// <summary>
        /// Gets the MultiTap Delay effects rack type for this MultiTap Delay.
        /// </summary>
        public EffectsRackType EffectType { get; private set; }

        /// <summary>
        /// Gets the number of taps in this MultiTap Delay.
        /// </summary>
        public int NumTaps { get; private set; }

        /// <summary>
        /// Gets the Mix to be used with MultiTapDelayViewModel
        /// </summary>
        public SelectableRealAssignerControlData Mix { get; private set; }

        /// <summary>
        /// Gets the Mix display to be used with MultiTapDelayViewModel
        /// </summary>
        public LabelDisplayViewModel MixDisplay { get; private set; }

        /// <summary>
        /// Gets the TapDelay to be used with MultiTapDelayViewModel
        /// </summary>
        public TapDelayMainViewVm DelayTap { get; private set; }

        /// <summary>
        /// Gets whether the taps are toggled on/off to be used with MultiTapDelayViewModel.
        /// </summary>
        public LedSwitchAssignerControlViewModel[] TapSelect { get; private set; }

        /// <summary>
        /// Gets or resets the delay time of the selected tap to be used with MultiTapDelayViewModel.
        /// </summary>
        public LedSwitchAssignerControlViewModel[] TapReset { get; private set; }

        /// <summary>
        /// Gets the status of whether or not the tap is selected to be used with MultiTapDelayViewModel
        /// </summary>
        public LedAssignerControlViewModel[] TapSelectedStatus { get; private set; }

        /// <summary>
        /// Gets the Multi-Switch for the Tap to be used with MultiTapDelayViewModel
        /// </summary>
        public MultiSwitchViewModel[] TapSelectMultiSwitch { get; private set; }

        #region Implementation of ILoadsInAssignerScope

        /// <summary>
        /// Adds the children of this view model to the given assigner scope, i.e.
        /// those requiring support for assigning and naming.   Also adds an items-to-view
        /// control name and a short description to each child added
        /// to the scope.
        /// </summary>
        /// <param name="assignerScope">The assigner scope in which to load the view-model.</param>
        public void LoadInScope(AssignerScope assignerScope) {
            // Mix is named here directly; the per-tap names follow, and the tap panel is loaded
            // last.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { 
                { this.Mix, "Mix" },
                { this.MixDisplay, "MixDisplay" }
            });

            // Tap names are 1-based: index 0 gives "T1Button.PressButton",
            // "T1Button.PressHoldButton" and "T1Button.StatusLed".
            for (int i = 0; i < this.NumTaps; i++) {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
                    { this.TapSelect[i], "T" + (i + 1) + "Button.PressButton" },
                    { this.TapReset[i], "T" + (i + 1) + "Button.PressHoldButton" },
                    { this.TapSelectedStatus[i], "T" + (i + 1) + "Button.StatusLed" }
                });
            }

            // An empty key extends the scope without adding a prefix, so the tap panel's controls
            // sit at the same naming level as this view's.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope> { { "", this.DelayTap } });
        }

        #endregion
    }
}
