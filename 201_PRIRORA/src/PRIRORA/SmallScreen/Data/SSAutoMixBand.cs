/*
 * A numbered band view model with six child controls: a title label, a selectable weight, a weight
 * label, In and Mute switches, and a meter. The constructor creates and registers the children.
 * LoadInScope, called with a scope supplied from outside, binds each child to an assigner name
 * that embeds the band number.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System;

namespace PRIRORA.SmallScreen.Data
{
    public class SSAutoMixBand : ContainerViewModel, ILoadsInAssignerScope
    {
        public const int MinNumber = 1;

        private readonly int number;
        private LabelDisplayViewModel bandTitle;
        private SelectableRealAssignerControlData weight;
        private LabelDisplayViewModel weightDisplay;
        private LedSwitchAssignerControlViewModel inSwitch;
        private LedSwitchAssignerControlViewModel mute;
        private MeterViewModel bandMeter;

        public SSAutoMixBand(int number)
        {
            this.number = number;
            // Each assignment runs the private setter and also yields the new instance to
            // AddChildren, so the property and the child list hold the same object.
            this.AddChildren(
                BandTitle = new LabelDisplayViewModel(),
                Weight = new SelectableRealAssignerControlData(),
                WeightDisplay = new LabelDisplayViewModel(),
                In = new LedSwitchAssignerControlViewModel(),
                Mute = new LedSwitchAssignerControlViewModel(),
                BandMeter = new MeterViewModel()
                );
        }

        public int Number
        {
            get { return number; }
        }

        public LabelDisplayViewModel BandTitle
        {
            get { return bandTitle; }
            private set { bandTitle = value; }
        }

        public SelectableRealAssignerControlData Weight
        {
            get { return weight; }
            private set { weight = value; }
        }

        public LabelDisplayViewModel WeightDisplay
        {
            get { return weightDisplay; }
            private set { weightDisplay = value; }
        }

        public LedSwitchAssignerControlViewModel In
        {
            get { return inSwitch; }
            private set { inSwitch = value; }
        }

        public LedSwitchAssignerControlViewModel Mute
        {
            get { return mute; }
            private set { mute = value; }
        }

        public MeterViewModel BandMeter
        {
            get { return bandMeter; }
            private set { bandMeter = value; }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Appends the number to a prefix, e.g. Number 3 gives "Meter3", "Weight3", "In3" and
            // "Mute3".
            Func<string, string> func = name => string.Format("{0}{1}", name, Number);
            // Two names don't go through func: with Number 3 the title becomes "C3Title" and the
            // weight label "Weight3Display". A control repeated as a key would make the dictionary
            // initializer throw.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                {BandTitle, "C" + Number + "Title"},
                {BandMeter, func("Meter")},
                {Weight, func("Weight")},
                {WeightDisplay, "Weight" + Number + "Display"},
                {In, func("In")},
                {Mute, func("Mute")},
            });
        }
    }
}
