/*
 * Holds the view models for one fader panel's controls: switches, bars with matching value labels,
 * two selectable gains and two meters. The constructor creates every control once and registers
 * all of them except the panel-select switch as children. It also keeps the regularity it is
 * given. The panel-select switch is exposed only through SelectableViewControls, under the key
 * "FaderSelected". Load runs the base load, then opens an assigner scope on the stored regularity
 * and binds each child control to a name. Load relies on the controls already existing, and the
 * constructor creates them.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    /// <summary>
    /// Selection behaviour comes from SelectablePanelViewModel; this class only supplies the
    /// controls and their binding names.
    /// </summary>
    public class FaderVm : SelectablePanelViewModel
    {
        public FaderVm(AssignerRegularity regs) : base()
        {
            // The regularity is stored rather than used here because binding happens later in
            // Load, where it becomes the scope's Regularity.
            m_rootRegularity = regs;
            // Each argument both assigns a property and passes the new object to AddChildren, so
            // the property and the child list hold the same instance. In the shown code only this
            // constructor sets these properties, since their setters are private.
            this.AddChildren(
                FaderSipIsolate = new LedSwitchAssignerControlViewModel(),
                FaderSoloInPlace = new LedSwitchAssignerControlViewModel(),
                FaderAfterFadeListen = new LedSwitchAssignerControlViewModel(),
                FaderMute = new LedSwitchAssignerControlViewModel(),
                FaderPreFadeListen = new LedSwitchAssignerControlViewModel(),

            AutomixEnable = new LedSwitchAssignerControlViewModel(),
            AfvEnable = new LedSwitchAssignerControlViewModel(),
            AfvFallBar = new RealAssignerControlViewModel(),
            AfvFallValue = new LabelDisplayViewModel(),
            AfvHoldToEventSwap = new LedSwitchAssignerControlViewModel(),
            AfvHoldBar = new RealAssignerControlViewModel(),
            AfvHoldValue = new LabelDisplayViewModel(),
            AfvEventTimeBar = new RealAssignerControlViewModel(),
            AfvEventTimeValue = new LabelDisplayViewModel(),
            AfvRiseToDelaySwap = new LedSwitchAssignerControlViewModel(),
            AfvRiseBar = new RealAssignerControlViewModel(),
            AfvRiseValue = new LabelDisplayViewModel(),
            AfvDelayBar = new RealAssignerControlViewModel(),
            AfvDelayValue = new LabelDisplayViewModel(),
            AfvOnLevelBar = new RealAssignerControlViewModel(),
            AfvOnLevelValue = new LabelDisplayViewModel(),
            AfvRampStart = new LedSwitchAssignerControlViewModel(),
            AfvOffLevelBar = new RealAssignerControlViewModel(),
            AfvOffLevelValue = new LabelDisplayViewModel(),
            AfvRampEnd = new LedSwitchAssignerControlViewModel(),

            WeightBar = new RealAssignerControlViewModel(),
            WeightValue = new LabelDisplayViewModel(),

            FaderGain = new SelectableRealAssignerControlData(),
            FaderGainValue = new LabelDisplayViewModel(),

            SecondGain = new SelectableRealAssignerControlData(),
            SecondGainValue = new LabelDisplayViewModel(),

            AutomixAutoGainMeter = new MeterViewModel(),
            AutomixGateGainMeter = new MeterViewModel());

            // PanelSelect is created inside this initializer instead of the AddChildren call, so
            // it is reachable by the key "FaderSelected" in SelectableViewControls and is not
            // added as a child here.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>()
            {
                {"FaderSelected", PanelSelect =new LedSwitchAssignerControlViewModel() },

            };
        }

        /// <summary>
        /// Set only by the SelectableViewControls initializer in the constructor, and it is not one
        /// of the entries in the name map used by Load.
        /// </summary>
        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }

        public LedSwitchAssignerControlViewModel FaderSipIsolate { get; private set; }

        public LedSwitchAssignerControlViewModel FaderSoloInPlace { get; private set; }

        public LedSwitchAssignerControlViewModel FaderAfterFadeListen { get; private set; }

        public LedSwitchAssignerControlViewModel FaderMute { get; private set; }

        public LedSwitchAssignerControlViewModel FaderPreFadeListen { get; private set; }

        public LedSwitchAssignerControlViewModel AutomixEnable { get; private set; }
        public LedSwitchAssignerControlViewModel AfvEnable { get; private set; }

        /// <summary>
        /// Most Afv settings come as a bar followed by a label for its value; the two Swap switches
        /// and the two Ramp switches sit between these pairs.
        /// </summary>
        public RealAssignerControlViewModel AfvFallBar { get; private set; }
        public LabelDisplayViewModel AfvFallValue { get; private set; }
        public LedSwitchAssignerControlViewModel AfvHoldToEventSwap { get; private set; }
        public RealAssignerControlViewModel AfvHoldBar { get; private set; }
        public LabelDisplayViewModel AfvHoldValue { get; private set; }
        public RealAssignerControlViewModel AfvEventTimeBar { get; private set; }
        public LabelDisplayViewModel AfvEventTimeValue { get; private set; }
        public LedSwitchAssignerControlViewModel AfvRiseToDelaySwap { get; private set; }
        public RealAssignerControlViewModel AfvRiseBar { get; private set; }
        public LabelDisplayViewModel AfvRiseValue { get; private set; }
        public RealAssignerControlViewModel AfvDelayBar { get; private set; }
        public LabelDisplayViewModel AfvDelayValue { get; private set; }
        public RealAssignerControlViewModel AfvOnLevelBar { get; private set; }
        public LabelDisplayViewModel AfvOnLevelValue { get; private set; }
        public LedSwitchAssignerControlViewModel AfvRampStart { get; private set; }
        public RealAssignerControlViewModel AfvOffLevelBar { get; private set; }
        public LabelDisplayViewModel AfvOffLevelValue { get; private set; }
        public LedSwitchAssignerControlViewModel AfvRampEnd { get; private set; }

        //Weight
        public RealAssignerControlViewModel WeightBar { get; private set; }
        public LabelDisplayViewModel WeightValue { get; private set; }


        /// <summary>
        /// Both gains use SelectableRealAssignerControlData rather than the
        /// RealAssignerControlViewModel type used by the other bars, and each is paired with a
        /// label for its value.
        /// </summary>
        public SelectableRealAssignerControlData FaderGain { get; private set; }
        public LabelDisplayViewModel FaderGainValue { get; private set; }

        public SelectableRealAssignerControlData SecondGain { get; private set; }
        public LabelDisplayViewModel SecondGainValue { get; private set; }

        /// <summary>
        /// Both meters are added as children and bound by name in Load like the other controls.
        /// </summary>
        public MeterViewModel AutomixAutoGainMeter { get; private set; }
        public MeterViewModel AutomixGateGainMeter { get; private set; }

        public override void Load()
        {
            // The base load runs before the scope is opened, so whatever the base class loads is
            // in place before this panel's controls are bound.
            base.Load();

            // The scope is disposed as soon as the controls are built, so any binding that needs
            // the scope has to happen inside this block. Its Regular is 1, in the regularity
            // passed to the constructor.
            using (AssignerScope scope = new AssignerScope() { Regularity = m_rootRegularity, Regular = 1 })
            {
                // The map goes from control to binding name, and each control appears once;
                // listing a control twice would make the dictionary initializer throw. Names equal
                // the property names except for AfvEnable, which is bound as "AudioFollowsVideo",
                // so renaming a property does not change its binding name.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    {FaderSipIsolate, "FaderSipIsolate"},
                    {FaderSoloInPlace, "FaderSoloInPlace"},
                    {FaderAfterFadeListen, "FaderAfterFadeListen"},
                    {FaderMute, "FaderMute"},
                    {FaderPreFadeListen, "FaderPreFadeListen"},
                    {FaderGain, "FaderGain"},
                    {FaderGainValue, "FaderGainValue"},
                    {AutomixEnable, "AutomixEnable"},
                    {WeightBar, "WeightBar"},
                    {WeightValue, "WeightValue"},
                    {AutomixAutoGainMeter, "AutomixAutoGainMeter"},
                    {AutomixGateGainMeter, "AutomixGateGainMeter"},


                    {SecondGain, "SecondGain"},
                    {SecondGainValue, "SecondGainValue"},
                    {AfvFallBar, "AfvFallBar"},
                    {AfvFallValue, "AfvFallValue"},
                    {AfvHoldToEventSwap, "AfvHoldToEventSwap"},
                    {AfvHoldBar, "AfvHoldBar"},
                    {AfvHoldValue, "AfvHoldValue"},
                    {AfvEventTimeBar, "AfvEventTimeBar"},
                    {AfvEventTimeValue, "AfvEventTimeValue"},
                    {AfvRiseToDelaySwap, "AfvRiseToDelaySwap"},
                    {AfvRiseBar, "AfvRiseBar"},
                    {AfvRiseValue, "AfvRiseValue"},
                    {AfvDelayBar, "AfvDelayBar"},
                    {AfvDelayValue, "AfvDelayValue"},
                    {AfvOnLevelBar, "AfvOnLevelBar"},
                    {AfvOnLevelValue, "AfvOnLevelValue"},
                    {AfvRampStart, "AfvRampStart"},
                    {AfvOffLevelBar, "AfvOffLevelBar"},
                    {AfvOffLevelValue, "AfvOffLevelValue"},
                    {AfvRampEnd, "AfvRampEnd"},
                    {AfvEnable, "AudioFollowsVideo"},
                });
            }
        }
    }
}
