/*
 * Adds four per-band meter view models to the small-screen sub-synth view model for the tablet.
 * LoadInScope runs the base binding first, then binds each band meter to the control of the same
 * name and gives all four the CompressorSmall display type. UpdateBandMeterValues, called by its
 * owner on each refresh, copies every meter's levels into the bindable BandNMeterValue arrays.
 */
using PRIRORA.Effects.ViewModels.Other;
using PRIRORA.MeterSlotsLib;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletSubSynthViewModel : SubSynthSmallScreenViewModel
    {
        /// <summary>
        /// These arrays are null until the first UpdateBandMeterValues call, so bindings see no
        /// levels before then.
        /// </summary>
        private double[] m_band1MeterValue;
        private double[] m_band2MeterValue;
        private double[] m_band3MeterValue;
        private double[] m_band4MeterValue;

        public TabletMeteredSignalFillLevelVm Band1Meter { get; private set; }
        public double[] Band1MeterValue
        {
            get { return m_band1MeterValue; }
            private set { m_band1MeterValue = value; OnPropertyChanged(nameof(Band1MeterValue)); }
        }

        public TabletMeteredSignalFillLevelVm Band2Meter { get; private set; }
        public double[] Band2MeterValue
        {
            get { return m_band2MeterValue; }
            private set { m_band2MeterValue = value; OnPropertyChanged(nameof(Band2MeterValue)); }
        }

        public TabletMeteredSignalFillLevelVm Band3Meter { get; private set; }
        public double[] Band3MeterValue
        {
            get { return m_band3MeterValue; }
            private set { m_band3MeterValue = value; OnPropertyChanged(nameof(Band3MeterValue)); }
        }

        public TabletMeteredSignalFillLevelVm Band4Meter { get; private set; }
        public double[] Band4MeterValue
        {
            get { return m_band4MeterValue; }
            private set { m_band4MeterValue = value; OnPropertyChanged(nameof(Band4MeterValue)); }
        }

        /// <summary>
        /// The meters are built before LoadInScope because they are the keys of the dictionary
        /// passed to BuildAssignerControls, and a dictionary cannot take a null key.
        /// </summary>
        public TabletSubSynthViewModel()
        {
            Band1Meter = new TabletMeteredSignalFillLevelVm();
            Band2Meter = new TabletMeteredSignalFillLevelVm();
            Band3Meter = new TabletMeteredSignalFillLevelVm();
            Band4Meter = new TabletMeteredSignalFillLevelVm();
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Band1Meter, "Band1Meter" },
                { Band2Meter, "Band2Meter" },
                { Band3Meter, "Band3Meter" },
                { Band4Meter, "Band4Meter" }
            });

            // Each string key above must match a control name in the scope. The display type is
            // applied only after binding.
            Band1Meter.SetMeterDisplayType(MeterDisplayType.CompressorSmall);
            Band2Meter.SetMeterDisplayType(MeterDisplayType.CompressorSmall);
            Band3Meter.SetMeterDisplayType(MeterDisplayType.CompressorSmall);
            Band4Meter.SetMeterDisplayType(MeterDisplayType.CompressorSmall);
        }

        public void UpdateBandMeterValues()
        {
            // Each call raises four change notifications, one per band, whether or not the levels
            // changed.
            Band1MeterValue = Band1Meter.GetMeterLevelsAsDoubleArray();
            Band2MeterValue = Band2Meter.GetMeterLevelsAsDoubleArray();
            Band3MeterValue = Band3Meter.GetMeterLevelsAsDoubleArray();
            Band4MeterValue = Band4Meter.GetMeterLevelsAsDoubleArray();
        }
    }
}
