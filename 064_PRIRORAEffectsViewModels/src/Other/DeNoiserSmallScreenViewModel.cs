/*
 * Builds a container of denoiser controls: four attack and release switches, a threshold and six
 * gain sliders each paired with a label display, and six range switches. The constructor creates
 * every control, stores it in its property and adds it as a child in one pass. LoadInScope later
 * hands those same instances to the assigner scope, each keyed by a string. The setters are
 * private and used only in the constructor, so the scope always receives the instances that were
 * added as children.
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Other
{
    /// <summary>
    /// LoadInScope below is this class's implementation of ILoadsInAssignerScope, while AddChildren
    /// comes from the ContainerViewModel base.
    /// </summary>
    public class DeNoiserSmallScreenViewModel :
        ContainerViewModel, ILoadsInAssignerScope
    {
        public DeNoiserSmallScreenViewModel()
        {
            // Each assignment inside the array both sets the property and yields the new instance
            // as an array element, so this list holds the same 24 controls as the dictionary in
            // LoadInScope; adding a control means a new line here, a property and a dictionary
            // entry.
            base.AddChildren(new UIFramework.ViewModel[]
            {
                FastAttack = new LedSwitchAssignerControlViewModel(),
                SlowAttack = new LedSwitchAssignerControlViewModel(),
                FastRelease = new LedSwitchAssignerControlViewModel(),
                SlowRelease = new LedSwitchAssignerControlViewModel(),
                Threshold = new RealAssignerControlViewModel(),
                ThresholdDisplay = new LabelDisplayViewModel(),
                Gain1 = new RealAssignerControlViewModel(),
                Gain1Display = new LabelDisplayViewModel(),
                Gain2 = new RealAssignerControlViewModel(),
                Gain2Display = new LabelDisplayViewModel(),
                Gain3 = new RealAssignerControlViewModel(),
                Gain3Display = new LabelDisplayViewModel(),
                Gain4 = new RealAssignerControlViewModel(),
                Gain4Display = new LabelDisplayViewModel(),
                Gain5 = new RealAssignerControlViewModel(),
                Gain5Display = new LabelDisplayViewModel(),
                Gain6 = new RealAssignerControlViewModel(),
                Gain6Display = new LabelDisplayViewModel(),
                RangeFull = new LedSwitchAssignerControlViewModel(),
                RangeHigh = new LedSwitchAssignerControlViewModel(),
                RangeMidHigh = new LedSwitchAssignerControlViewModel(),
                RangeMid = new LedSwitchAssignerControlViewModel(),
                RangeLowMid = new LedSwitchAssignerControlViewModel(),
                RangeLow = new LedSwitchAssignerControlViewModel()
            });
        }

        /// <summary>
        /// The verbatim string keeps the backslashes literal as path separators; the path is
        /// constant and does not depend on any control state.
        /// </summary>
        public string DeNoiserImage { get { return @"Other\DeNoiser\DeNois-visual-57.png"; } }

        /// <summary>
        /// These ten LED switches cover attack, release and range selection, and each is created
        /// once in the constructor.
        /// </summary>
        public LedSwitchAssignerControlViewModel FastAttack { get; private set; }
        public LedSwitchAssignerControlViewModel SlowAttack { get; private set; }
        public LedSwitchAssignerControlViewModel FastRelease { get; private set; }
        public LedSwitchAssignerControlViewModel SlowRelease { get; private set; }
        public LedSwitchAssignerControlViewModel RangeFull { get; private set; }
        public LedSwitchAssignerControlViewModel RangeHigh { get; private set; }
        public LedSwitchAssignerControlViewModel RangeMidHigh { get; private set; }
        public LedSwitchAssignerControlViewModel RangeMid { get; private set; }
        public LedSwitchAssignerControlViewModel RangeLowMid { get; private set; }
        public LedSwitchAssignerControlViewModel RangeLow { get; private set; }

        /// <summary>
        /// Every real-valued control has its own label display, and the pairs are created and keyed
        /// side by side, so a new gain needs both a control and a display.
        /// </summary>
        public RealAssignerControlViewModel Threshold { get; private set; }
        public LabelDisplayViewModel ThresholdDisplay { get; private set; }
        public RealAssignerControlViewModel Gain1 { get; private set; }
        public LabelDisplayViewModel Gain1Display { get; private set; }
        public RealAssignerControlViewModel Gain2 { get; private set; }
        public LabelDisplayViewModel Gain2Display { get; private set; }
        public RealAssignerControlViewModel Gain3 { get; private set; }
        public LabelDisplayViewModel Gain3Display { get; private set; }
        public RealAssignerControlViewModel Gain4 { get; private set; }
        public LabelDisplayViewModel Gain4Display { get; private set; }
        public RealAssignerControlViewModel Gain5 { get; private set; }
        public LabelDisplayViewModel Gain5Display { get; private set; }
        public RealAssignerControlViewModel Gain6 { get; private set; }
        public LabelDisplayViewModel Gain6Display { get; private set; }

        /// <summary>
        /// By the time this runs the constructor has filled every property, so no dictionary key is
        /// null; a null key would make the initializer throw ArgumentNullException.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Keys are the control instances and values are names matching each property; the
            // initializer calls Add, so listing one instance twice would throw ArgumentException.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { FastAttack, "FastAttack" },
                { SlowAttack, "SlowAttack" },
                { FastRelease, "FastRelease" },
                { SlowRelease, "SlowRelease" },
                { Threshold, "Threshold" },
                { ThresholdDisplay, "ThresholdDisplay" },
                { Gain1, "Gain1" },
                { Gain1Display, "Gain1Display" },
                { Gain2, "Gain2" },
                { Gain2Display, "Gain2Display" },
                { Gain3, "Gain3" },
                { Gain3Display, "Gain3Display" },
                { Gain4, "Gain4" },
                { Gain4Display, "Gain4Display" },
                { Gain5, "Gain5" },
                { Gain5Display, "Gain5Display" },
                { Gain6, "Gain6" },
                { Gain6Display, "Gain6Display" },
                { RangeFull, "RangeFull" },
                { RangeHigh, "RangeHigh" },
                { RangeMidHigh, "RangeMidHigh" },
                { RangeMid, "RangeMid" },
                { RangeLowMid, "RangeLowMid" },
                { RangeLow, "RangeLow" }
            });
        }
    }
}
