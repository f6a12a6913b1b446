/*
 * A WPF content control holding three bindable values for a meter overview: meter view models, a
 * label array and a selection flag. The CLR properties only wrap GetValue and SetValue on the
 * registered dependency properties, so bindings, styles and the template all share one value
 * store.
 */
using PRIRORA.UIFramework.Assigner;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class AutoMixOverviewMeterControl : ContentControl
    {
        public AutoMixOverviewMeterControl()
        {
        }

        /// <summary>
        /// Defaults to null with no change callback, so assigning a new array notifies bindings but
        /// editing its elements does not.
        /// </summary>
        public static readonly DependencyProperty OverviewMetersProperty = DependencyProperty.Register("OverviewMeters", typeof(MeterViewModel[]), typeof(AutoMixOverviewMeterControl), new PropertyMetadata(null));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(AutoMixOverviewMeterControl), new PropertyMetadata(false));
        /// <summary>
        /// Like OverviewMeters this defaults to null, and nothing here checks its length against
        /// the meter array.
        /// </summary>
        public static readonly DependencyProperty OverviewMeterLabelsProperty = DependencyProperty.Register("OverviewMeterLabels", typeof(string[]), typeof(AutoMixOverviewMeterControl), new PropertyMetadata(null));
        
        public MeterViewModel[] OverviewMeters
        {
            get => (MeterViewModel[])GetValue(OverviewMetersProperty);
            set => SetValue(OverviewMetersProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public string[] OverviewMeterLabels
        {
            get => (string[])GetValue(OverviewMeterLabelsProperty);
            set => SetValue(OverviewMeterLabelsProperty, value);
        }
    }
}
