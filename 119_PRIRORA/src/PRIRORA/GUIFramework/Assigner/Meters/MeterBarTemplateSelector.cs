/*
 * Chooses the data template for a meter bar item. It picks the DAW template when the item's first
 * meter entry is a DAW meter and the signal template otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Meters;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class MeterBarTemplateSelector : DataTemplateSelector
    {
        public MeterBarTemplateSelector()
        {
        }

        private DataTemplate m_signalMeterTemplate;
        public DataTemplate SignalMeterTemplate
        {
            get { return this.m_signalMeterTemplate; }
            set { this.m_signalMeterTemplate = value; }
        }

        private DataTemplate m_dawSignalMeterTemplate;
        public DataTemplate DawSignalMeterTemplate
        {
            get { return this.m_dawSignalMeterTemplate; }
            set { this.m_dawSignalMeterTemplate = value; }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only entry 0 is checked. An item that is not a SingleMeterBarInfo, has no entries,
            // or meets an unset DAW template falls through to SignalMeterTemplate.
            if (item is MeterFormatConverter.SingleMeterBarInfo barInfo
                && barInfo.MeterEntries.Count > 0
                && barInfo.MeterEntries[0].IsDawMeter()
                && DawSignalMeterTemplate != null)
            {
                return DawSignalMeterTemplate;
            }

            if (SignalMeterTemplate != null)
            {
                return SignalMeterTemplate;
            }

            // Reached only when neither template is set; WPF's base selector returns null here.
            return base.SelectTemplate(item, container);
        }
    }
}
