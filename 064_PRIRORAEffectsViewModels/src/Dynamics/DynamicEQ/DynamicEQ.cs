/*
 * Builds the view models for one dynamic EQ band: an inner EQ section with a three-way filter-type
 * switch and four selectable real-value controls, and an outer band that adds IsSelected, Reset,
 * ScListen, trigger mode and trigger switches, and four more selectable controls. A single
 * makeStringVms flag decides both whether the string display children are created and whether
 * LoadInScope registers them. The band listens to every select LED and presses IsSelected when one
 * is lit, raises BecomesSelected when IsSelected turns on, and copies Freq's main colour into
 * BandColour. LoadInScope registers each control under a name, and the band first extends the
 * scope with its band number.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ
{
    /// <summary>
    /// EQ section of a band. Its TypeLabel follows whichever type switch is lit, and SelectableVms
    /// exposes its four real-value controls so the owning band can watch their select LEDs.
    /// </summary>
    public class DynamicEQBandEQViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly LedSwitchAssignerControlViewModel typeBell;

        private readonly LedSwitchAssignerControlViewModel typeLowShelf;

        private readonly LedSwitchAssignerControlViewModel typeHighShelf;

        private readonly MultiSwitchViewModel typeMultiSwitch;

        /// <summary>
        /// Holds the same three switches as the multi-switch, in the order Bell, LowShelf,
        /// HighShelf. UpdateTypeLabel searches them in this order, so if two are lit the earlier
        /// one gives the label.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel[] typeSwitches;

        /// <summary>
        /// Null only until the constructor's UpdateTypeLabel call. After that it is a legend or "".
        /// </summary>
        private string typeLabel;

        private readonly SelectableRealAssignerControlData freq;

        private readonly SelectableRealAssignerControlData staticGain;

        private readonly SelectableRealAssignerControlData gainRange;

        private readonly SelectableRealAssignerControlData q;

        /// <summary>
        /// When false, the four Str fields stay null, so FreqStr, StaticGainStr, GainRangeStr and
        /// QStr return null.
        /// </summary>
        private readonly bool makeStringVms;

        private readonly ValueDisplayStringViewModel freqStr;

        private readonly ValueDisplayStringViewModel staticGainStr;

        private readonly ValueDisplayStringViewModel gainRangeStr;

        private readonly ValueDisplayStringViewModel qStr;

        /// <summary>
        /// Fixed array of the four real-value controls, in the order Freq, StaticGain, GainRange,
        /// Q. The owning band appends it after its own four.
        /// </summary>
        private readonly IEnumerable<SelectableRealAssignerControlData> selectableVms;

        public DynamicEQBandEQViewModel(bool makeStringVms = false, bool stringVmsInputTextIncludesUnits = true)
        {
            this.makeStringVms = makeStringVms;
            // The type switches sit inside the multi-switch, so only the multi-switch is added as
            // a child here, not the three switches directly.
            AddChildren(
                typeMultiSwitch = new MultiSwitchViewModel(
                    new[]
                    {
                        typeBell = new LedSwitchAssignerControlViewModel(),
                        typeLowShelf = new LedSwitchAssignerControlViewModel(),
                        typeHighShelf = new LedSwitchAssignerControlViewModel()
                    }),
                freq = new SelectableRealAssignerControlData(),
                staticGain = new SelectableRealAssignerControlData(),
                gainRange = new SelectableRealAssignerControlData(),
                q = new SelectableRealAssignerControlData()
            );

            if (this.makeStringVms)
            {
                AddChildren(
                    freqStr = new ValueDisplayStringViewModel(),
                    staticGainStr = new ValueDisplayStringViewModel(),
                    gainRangeStr = new ValueDisplayStringViewModel(),
                    qStr = new ValueDisplayStringViewModel()
                );

                // These properties are read only inside this branch, because outside it they would
                // be null.
                FreqStr.InputTextIncludesUnits = stringVmsInputTextIncludesUnits;
                StaticGainStr.InputTextIncludesUnits = stringVmsInputTextIncludesUnits;
                GainRangeStr.InputTextIncludesUnits = stringVmsInputTextIncludesUnits;
                QStr.InputTextIncludesUnits = stringVmsInputTextIncludesUnits;
            }

            selectableVms = new SelectableRealAssignerControlData[] { Freq, StaticGain, GainRange, Q };

            typeSwitches = new[] {TypeBell, TypeLowShelf, TypeHighShelf};
            // Each type switch's LED change recomputes the label.
            foreach (var typeSwitch in typeSwitches)
            {
                typeSwitch.BoolLedStateChanged += UpdateTypeLabel;
            }

            // No LED event has fired yet, so this call sets the starting label from the switches'
            // current states.
            UpdateTypeLabel();
        }

        public LedSwitchAssignerControlViewModel TypeBell => typeBell;
        public LedSwitchAssignerControlViewModel TypeLowShelf => typeLowShelf;
        public LedSwitchAssignerControlViewModel TypeHighShelf => typeHighShelf;
        public MultiSwitchViewModel TypeMultiSwitch => typeMultiSwitch;

        public string TypeLabel
        {
            get { return typeLabel; }
            // Raises a notification only when the text actually changes, so repeated LED events
            // with the same result stay silent.
            set { if (typeLabel != value) { typeLabel = value; OnPropertyChanged(nameof(TypeLabel)); } }
        }

        public SelectableRealAssignerControlData Freq => freq;
        public SelectableRealAssignerControlData StaticGain => staticGain;
        public SelectableRealAssignerControlData GainRange => gainRange;
        public SelectableRealAssignerControlData Q => q;

        public ValueDisplayStringViewModel FreqStr => freqStr;
        public ValueDisplayStringViewModel StaticGainStr => staticGainStr;
        public ValueDisplayStringViewModel GainRangeStr => gainRangeStr;
        public ValueDisplayStringViewModel QStr => qStr;

        public IEnumerable<SelectableRealAssignerControlData> SelectableVms => selectableVms;

        /// <summary>
        /// The optional parameters let this method be used both as a BoolLedStateChanged handler
        /// and as a plain call. For example, with only TypeLowShelf lit the label is its
        /// LongFunctionLegend. With none lit, or with a null legend, the label is "".
        /// </summary>
        private void UpdateTypeLabel(object sender = null, EventArgs e = null)
        {
            TypeLabel = typeSwitches.FirstOrDefault(typeSwitch => typeSwitch.BoolLedState)?.LongFunctionLegend ?? "";
        }

        /// <summary>
        /// Each control is the dictionary key and its name is the value. This method applies no
        /// prefix itself, so it relies on the scope it receives, such as the band's extended scope.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() {
                { TypeBell, "TypeBell" },
                { TypeLowShelf, "TypeLowShelf" },
                { TypeHighShelf, "TypeHighShelf" },
                { Freq, "Freq" },
                { StaticGain, "StaticGain" },
                { GainRange, "GainRange" },
                { Q, "Q" },
            });

            // Uses the same flag as the constructor, so null Str controls are never passed in.
            if (makeStringVms)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() {
                    { FreqStr, "Freq.Str" },
                    { StaticGainStr, "StaticGain.Str" },
                    { GainRangeStr, "GainRange.Str" },
                    { QStr, "Q.Str" },
                });
            }
        }
    }

    /// <summary>
    /// One numbered band. It combines its own trigger and dynamics controls with a nested EQ
    /// section, and it signals through BecomesSelected when it is chosen.
    /// </summary>
    public class DynamicEQBandViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Defaults to 1. Its only use is the scope prefix: bandNum 3 extends the scope with
        /// "Band3.".
        /// </summary>
        private readonly int bandNum;

        private readonly LedSwitchAssignerControlViewModel isSelected;

        private readonly LedSwitchAssignerControlViewModel reset;

        private readonly LedSwitchAssignerControlViewModel scListen;

        private readonly DynamicEQBandEQViewModel eq;

        private readonly EnumAssignerControlViewModel<DynamicEqTriggerMode> triggerMode;

        private readonly LedSwitchAssignerControlViewModel triggerBelow;

        private readonly LedSwitchAssignerControlViewModel triggerAbove;

        private readonly LedSwitchAssignerControlViewModel triggerAuto;

        private readonly MultiSwitchViewModel triggerMultiSwitch;

        private readonly SelectableRealAssignerControlData threshold;

        private readonly SelectableRealAssignerControlData ratio;

        private readonly SelectableRealAssignerControlData attack;

        private readonly SelectableRealAssignerControlData release;

        /// <summary>
        /// Also passed to the EQ section, so the band and its EQ either both create string controls
        /// or both leave them null.
        /// </summary>
        private readonly bool makeStringVms;

        private readonly ValueDisplayStringViewModel thresholdStr;

        private readonly ValueDisplayStringViewModel ratioStr;

        private readonly ValueDisplayStringViewModel attackStr;

        private readonly ValueDisplayStringViewModel releaseStr;

        /// <summary>
        /// Keeps its default value until Freq first raises MainColourChanged, because the
        /// constructor does not copy the colour at start.
        /// </summary>
        private LedColourType bandColour;

        private readonly IEnumerable<SelectableRealAssignerControlData> selectableVms;

        public DynamicEQBandViewModel(int bandNum = 1, bool makeStringVms = false, bool stringVmsInputTextIncludesUnits = true)
        {
            this.bandNum = bandNum;
            this.makeStringVms = makeStringVms;
            AddChildren(
                isSelected = new LedSwitchAssignerControlViewModel(),
                reset = new LedSwitchAssignerControlViewModel(),
                scListen = new LedSwitchAssignerControlViewModel(),
                eq = new DynamicEQBandEQViewModel(this.makeStringVms, stringVmsInputTextIncludesUnits),
                triggerMode = new EnumAssignerControlViewModel<DynamicEqTriggerMode>(),
                triggerMultiSwitch = new MultiSwitchViewModel(
                    new[]
                    {
                        triggerBelow = new LedSwitchAssignerControlViewModel(),
                        triggerAbove = new LedSwitchAssignerControlViewModel(),
                        triggerAuto = new LedSwitchAssignerControlViewModel()
                    }),
                threshold = new SelectableRealAssignerControlData(),
                ratio = new SelectableRealAssignerControlData(),
                attack = new SelectableRealAssignerControlData(),
                release = new SelectableRealAssignerControlData()
            );

            if (this.makeStringVms)
            {
                AddChildren(
                    thresholdStr = new ValueDisplayStringViewModel(),
                    ratioStr = new ValueDisplayStringViewModel(),
                    attackStr = new ValueDisplayStringViewModel(),
                    releaseStr = new ValueDisplayStringViewModel()
                );

                ThresholdStr.InputTextIncludesUnits = stringVmsInputTextIncludesUnits;
                RatioStr.InputTextIncludesUnits = stringVmsInputTextIncludesUnits;
                AttackStr.InputTextIncludesUnits = stringVmsInputTextIncludesUnits;
                ReleaseStr.InputTextIncludesUnits = stringVmsInputTextIncludesUnits;
            }

            // Concat is lazy, but both sources are fixed arrays, so enumeration always gives eight
            // controls: Threshold, Ratio, Attack, Release, then Freq, StaticGain, GainRange, Q.
            selectableVms = new SelectableRealAssignerControlData[] { Threshold, Ratio, Attack, Release }.Concat(EQ.SelectableVms);

            // Listens to the select LED of all eight controls, the EQ section's included.
            foreach (var vm in SelectableVms) { vm.SelectViewModel.BoolLedStateChanged += OnSelectLedStateChanged; }
            IsSelected.BoolLedStateChanged += OnIsSelectedChanged;
            // Only Freq's colour drives BandColour. Colour changes on the other controls are not
            // observed.
            EQ.Freq.RealValueViewModel.MainColourChanged += OnFreqMainColourChanged;
        }

        public int BandNum => bandNum;

        public event EventHandler BecomesSelected;

        public LedSwitchAssignerControlViewModel IsSelected => isSelected;
        public LedSwitchAssignerControlViewModel Reset => reset;
        public LedSwitchAssignerControlViewModel ScListen => scListen;

        public DynamicEQBandEQViewModel EQ => eq;

        public EnumAssignerControlViewModel<DynamicEqTriggerMode> TriggerMode => triggerMode;
        public LedSwitchAssignerControlViewModel TriggerBelow => triggerBelow;
        public LedSwitchAssignerControlViewModel TriggerAbove => triggerAbove;
        public LedSwitchAssignerControlViewModel TriggerAuto => triggerAuto;
        public MultiSwitchViewModel TriggerMultiSwitch => triggerMultiSwitch;

        public SelectableRealAssignerControlData Threshold => threshold;
        public SelectableRealAssignerControlData Ratio => ratio;
        public SelectableRealAssignerControlData Attack => attack;
        public SelectableRealAssignerControlData Release => release;

        public ValueDisplayStringViewModel ThresholdStr => thresholdStr;
        public ValueDisplayStringViewModel RatioStr => ratioStr;
        public ValueDisplayStringViewModel AttackStr => attackStr;
        public ValueDisplayStringViewModel ReleaseStr => releaseStr;

        public LedColourType BandColour
        {
            get { return bandColour; }
            set { if (bandColour != value) { bandColour = value; OnPropertyChanged(nameof(BandColour)); } }
        }

        private IEnumerable<SelectableRealAssignerControlData> SelectableVms => selectableVms;

        /// <summary>
        /// Copies the colour from Freq's real-value view model when that colour changes.
        /// </summary>
        private void OnFreqMainColourChanged(object sender, EventArgs e)
        {
            BandColour = EQ.Freq.RealValueViewModel.MainColour;
        }

        /// <summary>
        /// Runs on any select LED change, whether the LED turns on or off. If at least one select
        /// LED is lit, IsSelected gets one press and the loop stops, so several lit LEDs still
        /// cause only one press. If none are lit, nothing is sent.
        /// </summary>
        private void OnSelectLedStateChanged(object sender, EventArgs e)
        {
            foreach (var vm in SelectableVms)
            {
                if (vm.SelectViewModel.BoolLedState)
                {
                    IsSelected.SendPress();
                    return;
                }
            }
        }

        private void OnIsSelectedChanged(object sender, EventArgs e)
        {
            // Raises the event only when IsSelected turns on. Turning it off raises nothing.
            if (IsSelected.BoolLedState)
            {
                BecomesSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // All names below go into this extended scope, so the same control names can repeat
            // across bands without clashing.
            AssignerScope scope = assignerScope.Extend("Band" + BandNum.ToString() + ".");
            // Children are loaded with the band's extended scope before the band registers its own
            // controls.
            LoadAllScopedChildren(scope);

            // EQ, IsSelected and the other controls are keys here, but TriggerMultiSwitch is not.
            // The trigger switches are registered one by one instead.
            scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() {
                { IsSelected, "IsSelected" },
                { Reset, "Reset" },
                { ScListen, "ScListen" },
                { TriggerMode, "TriggerMode" },
                { TriggerBelow, "TriggerBelow" },
                { TriggerAbove, "TriggerAbove" },
                { TriggerAuto, "TriggerAuto" },
                { Threshold, "Threshold" },
                { Ratio, "Ratio" },
                { Attack, "Attack" },
                { Release, "Release" },
            });


            // Registered only when the constructor created the string controls, which matches the
            // null-field rule above.
            if (makeStringVms)
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() {
                    { ThresholdStr, "Threshold.Str" },
                    { RatioStr, "Ratio.Str" },
                    { AttackStr, "Attack.Str" },
                    { ReleaseStr, "Release.Str" },
                });
            }
        }
    }
}
