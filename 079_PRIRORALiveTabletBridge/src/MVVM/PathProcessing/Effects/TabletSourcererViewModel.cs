/*
 * Tablet version of the primary source expander view model. It adds a sidechain level meter and a
 * gain reduction meter, registers them with the assigner scope after the base controls, and then
 * sets their meter display types. UpdateCompMeterValue copies their current levels into two bound
 * array properties.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Effects.ViewModels.Dynamics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletSourcererViewModel :PrimarySourceExpanderViewModel, ILoadsInAssignerScope
    {
        public TabletMeteredPrimarySourceExpanderLevel SidechainLevelMeter { get; private set; } // tabulated

        private double[] m_sidechainLevelMeterValue; public double[] SidechainLevelMeterValue
        {
            get { return m_sidechainLevelMeterValue; }
            private set
            {
                m_sidechainLevelMeterValue = value;
                OnPropertyChanged("SidechainLevelMeterValue");
            }
        }

        /// <summary>
        /// Registered as TabGainReductionMeter and read into GainReductionMeterValue.
        /// </summary>
        public TabletMeteredCompressionLevel GainReducationMeter { get; private set; } // tabulated

        private double[] m_gainReductionMeterValue; public double[] GainReductionMeterValue
        {
            get { return m_gainReductionMeterValue; }
            private set
            {
                m_gainReductionMeterValue = value;
                OnPropertyChanged("GainReductionMeterValue");
            }
        }

        /// <summary>
        /// The base makes all its enum, enum switch and string view models (its four flags, all true).
        /// </summary>
        public TabletSourcererViewModel()
            :base(true, true, true, true)
        {
            SidechainLevelMeter = new TabletMeteredPrimarySourceExpanderLevel();
            GainReducationMeter = new TabletMeteredCompressionLevel();
        }

        /// <summary>
        /// Hides the base method; because the class lists ILoadsInAssignerScope again, interface
        /// calls reach this version. The display types are set only after the meters have been
        /// built in the scope.
        /// </summary>
        public new void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { SidechainLevelMeter, "TabSidechainLevelMeter" },
                { GainReducationMeter, "TabGainReductionMeter" }
            });

            SidechainLevelMeter.SetMeterDisplayType(MeterDisplayType.PrimarySourceExpanderLevel);
            GainReducationMeter.SetMeterDisplayType(MeterDisplayType.PrimarySourceExpanderGainReduction);
        }

        /// <summary>
        /// Polled by the caller; each call replaces both arrays and raises two change notices.
        /// </summary>
        public void UpdateCompMeterValue()
        {
            SidechainLevelMeterValue = SidechainLevelMeter.GetMeterLevelsAsDoubleArray();
            GainReductionMeterValue = GainReducationMeter.GetMeterLevelsAsDoubleArray();
        }
    }
}
