/*
 * Chooses a summary DataTemplate by the channel view model interface an item implements: input,
 * input pair, output or output pair. The checks run in that order and the first match with a
 * template set wins, so an item that implements several interfaces gets the earliest one.
 */
using System.Windows;
using System.Windows.Controls;

using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    public class FocusDeviceSummaryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate InputChannelTemplate { get; set; }
        public DataTemplate InputChannelPairTemplate { get; set; }
        public DataTemplate OutputChannelTemplate { get; set; }
        public DataTemplate OutputChannelPairTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            // If the matching template property is null, the item falls through to the later
            // checks and finally to the base selector.
            if (item is IInputChannelVm && InputChannelTemplate != null)
            {
                return this.InputChannelTemplate;
            }
            if (item is IInputChannelPairVm && InputChannelPairTemplate != null)
            {
                return this.InputChannelPairTemplate;
            }
            if (item is IOutputChannelVm && OutputChannelTemplate != null)
            {
                return this.OutputChannelTemplate;
            }
            if (item is IOutputChannelPairVm && OutputChannelPairTemplate != null)
            {
                return this.OutputChannelPairTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
