/*
 * Adds a compression meter to the bus compressor view model, bound as TabCompressionMeter with the
 * BusComp display type. It also adds a CompMeterValue array, which UpdateCompMeterValue refills
 * from the meter and announces by property change.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System.Collections.Generic;
    using PRIRORA.Effects.ViewModels.Dynamics;
    using MeterLevelVms;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.UIFramework.Assigner;


    public class TabletBusCompViewModel : BusCompViewModel
    {
        public TabletMeteredCompressionLevel CompMeter { get; private set; }

        public TabletBusCompViewModel()
        {
            CompMeter = new TabletMeteredCompressionLevel();
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { CompMeter, "TabCompressionMeter" },
            });
            // The display type is set only after the meter has been built in the scope.
            CompMeter.SetMeterDisplayType(MeterDisplayType.BusComp);
        }

        private double[] m_compMeterValue;
        public double[] CompMeterValue
        {
            get { return m_compMeterValue; }
            // Raises the change on every set, even for the same array.
            private set
            {
                m_compMeterValue = value;
                OnPropertyChanged("CompMeterValue");
            }
        }

        public void UpdateCompMeterValue()
        {
            CompMeterValue = CompMeter.GetMeterLevelsAsDoubleArray();
        }
    }
}
