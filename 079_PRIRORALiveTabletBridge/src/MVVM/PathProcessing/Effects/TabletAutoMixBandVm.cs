/*
 * One numbered auto mix band: a title, a weight control and display, in and mute switches and a
 * level meter, all bound to scope names that carry the band number. It also holds a meter level
 * array that is refreshed on demand and announced by property change.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System;
    using System.Collections.Generic;
    using MeterLevelVms;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.UIFramework.Assigner;

    public class TabletAutoMixBandVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public const int MinNumber = 1;
        private readonly int m_number;
        public int Number
        {
            get { return m_number; }
        }

        public LabelDisplayViewModel BandTitle { get; private set; }
        public SelectableRealAssignerControlData Weight { get; private set; }

        public LabelDisplayViewModel WeightDisplay { get; private set; }

        public LedSwitchAssignerControlViewModel In { get; private set; }

        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        public TabletMeteredSignalFillLevelVm BandMeter { get; private set; }

        public TabletAutoMixBandVm(int number)
        {
            // Number is fixed for the object's life and is part of every control name.
            m_number = number;
            AddChildren(
                BandTitle = new LabelDisplayViewModel(),
                Weight = new SelectableRealAssignerControlData(),
                WeightDisplay = new LabelDisplayViewModel(),
                In = new LedSwitchAssignerControlViewModel(),
                Mute = new LedSwitchAssignerControlViewModel(),
                BandMeter = new TabletMeteredSignalFillLevelVm()
                );
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Appends the band number: for band 3, concat("Meter") gives Meter3.
            Func<string, string> concat =
                s => string.Format("{0}{1}", s, Number);
            // The title and the weight display put the number mid-name instead, as in C3Title and
            // Weight3Display for band 3.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {BandTitle, "C"+Number +"Title"},
                {BandMeter, concat("Meter")},
                {Weight, concat("Weight")},
                {WeightDisplay, "Weight" + Number + "Display" },
                {In, concat("In")},
                {Mute, concat("Mute")}
            }
            );
            // The auto gain display type is set after the meter has been built in the scope.
            BandMeter.SetMeterDisplayType(MeterDisplayType.AutoGain);
        }

        
        private double[] m_band1MeterValue;
        public double[] BandMeterValue
        {
            get { return m_band1MeterValue; }
            // Every set raises the change notification, even when the same array is assigned
            // again.
            private set
            {
                m_band1MeterValue = value;
                OnPropertyChanged("BandMeterValue");
            }
        }

        /// <summary>
        /// Pulls a fresh array of levels from the band meter and publishes it through
        /// BandMeterValue.
        /// </summary>
        public void UpdateBandMeterValue()
        {
            BandMeterValue = BandMeter.GetMeterLevelsAsDoubleArray();
        }

    }
}
