/*
 * Adds three tablet meters to the Blitzer dynamics view model: gain reduction, attack modulation
 * and saturation. They are bound after the base controls under Tab-prefixed scope names. Each
 * meter has its own Update method, which reads the meter's levels into an array property and
 * raises that property's change notification; the three share no state with each other.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System.Collections.Generic;
    using PRIRORA.Effects.ViewModels.Dynamics;
    using MeterLevelVms;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.UIFramework.Assigner;

    public class TabletBlitzerViewModel : BlitzerViewModel
    {
        public TabletMeteredCompressionLevel GainReducationMeter { get; private set; }
        public TabletMeteredSignaldBLevel AttackModMeter { get; private set; }
        public TabletMeteredSignalFillLevelVm SaturationMeter { get; private set; }

        public TabletBlitzerViewModel()
            : base(true, true, false, true)
        {
            GainReducationMeter = new TabletMeteredCompressionLevel();
            AttackModMeter = new TabletMeteredSignaldBLevel();
            SaturationMeter = new TabletMeteredSignalFillLevelVm();
        }

        /// <summary>
        /// Only the gain reduction meter gets a display type, CompressorSmall, set after it is
        /// built in the scope; the other two keep the type they start with.
        /// </summary>
        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> 
            {
                   {GainReducationMeter, "TabGainReductionMeter"},
                   {AttackModMeter, "TabAttackModMeter"},
                   {SaturationMeter, "TabSaturationMeter"}
            });
            GainReducationMeter.SetMeterDisplayType(MeterDisplayType.CompressorSmall);
        }

        private double[] m_gainReductionMeterValue;
        public double[] GainReductionMeterValue
        {
            get { return m_gainReductionMeterValue; }
            // Every set raises a change for GainReductionMeterValue, even when the same array is
            // assigned again.
            private set
            {
                m_gainReductionMeterValue = value;
                OnPropertyChanged("GainReductionMeterValue");
            }
        }

        private double[] m_attackModValue;
        public double[] AttackModValue
        {
            get { return m_attackModValue; }
            private set
            {
                m_attackModValue = value;
                OnPropertyChanged("AttackModValue");
            }
        }

        private double[] m_saturationValue;
        public double[] SaturationValue
        {
            get { return m_saturationValue; }
            private set
            {
                m_saturationValue = value;
                OnPropertyChanged("SaturationValue");
            }
        }

        /// <summary>
        /// Each of these three methods replaces its array whole with a new read from the meter,
        /// rather than editing the old array.
        /// </summary>
        public void UpdateGRMeterValues()
        {
            GainReductionMeterValue = GainReducationMeter.GetMeterLevelsAsDoubleArray();
        }

        public void UpdateAttackMeterValues()
        {
            AttackModValue = AttackModMeter.GetMeterLevelsAsDoubleArray();
        }

        public void UpdateSaturation()
        {
            SaturationValue = SaturationMeter.GetMeterLevelsAsDoubleArray();
        }
    }
}
